/*
 * Adds a steam-driven boat by cloning the Karve prefab twice: once as a spawnable prefab and once
 * as a hammer build piece. Awake loads an asset bundle embedded in this assembly and keeps its
 * boat model in m_customBoatPrefab, then subscribes to Jotunn's prefab-registration event, where
 * both clones are made. When that model loaded, each clone gets it layered over the hidden Karve
 * visuals; otherwise the clone keeps the Karve look. SetupBoat then zeroes sail force and adds a
 * SteamEngine and a boiler interaction point. FixMaterials moves the custom model onto the shader
 * found on the Karve and carries its textures and colour across.
 */
using BepInEx;
using System;
using System.IO;
using System.Reflection;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace SteamBoatMod
{
    /// <summary>
    /// BepInDependency makes BepInEx load Jotunn first, so PrefabManager and PieceManager are
    /// available by the time Awake runs.
    /// </summary>
    [BepInPlugin("com.example.steamboat", "Steam Boat Mod", "1.0.0")]
    [BepInDependency(Jotunn.Main.ModGuid)]
    public class SteamBoatMod : BaseUnityPlugin
    {
        /// <summary>
        /// Name under which the spawnable clone is registered. It equals CustomBoatPrefabName, but
        /// that constant names the asset inside the bundle, so the two are looked up in different
        /// places.
        /// </summary>
        private const string SpawnPrefabName = "SteamBoat";
        /// <summary>
        /// Name of the second clone, which carries a Piece component and is offered on the hammer.
        /// </summary>
        private const string PiecePrefabName = "SteamBoat_Piece";
        /// <summary>
        /// Vanilla prefab that both clones copy; if it is not registered when the event fires,
        /// neither clone is made.
        /// </summary>
        private const string SourcePrefabName = "Karve";
        /// <summary>
        /// Resource name handed to AssetUtils together with this assembly, so the bundle must be
        /// embedded in the plugin's own DLL.
        /// </summary>
        private const string AssetBundleName = "steamboat";
        private const string CustomBoatPrefabName = "SteamBoat";

        /// <summary>
        /// Kept for the plugin's lifetime so OnDestroy can unload it; stays null when loading
        /// failed.
        /// </summary>
        private AssetBundle m_assetBundle;
        /// <summary>
        /// Boat model from the bundle. A null value selects the Karve fallback in both Register
        /// methods, and the prefab itself is only ever copied, by ReplaceBoatModel, under each
        /// clone.
        /// </summary>
        private GameObject m_customBoatPrefab;

        private void Awake()
        {
            // The bundle is loaded before subscribing, so when the handler runs,
            // m_customBoatPrefab already shows whether the custom model is available.
            LoadAssetBundle();
            // Cloning has to wait for this event because CreateClonedPrefab finds the Karve by
            // name among the registered prefabs.
            PrefabManager.OnPrefabsRegistered += RegisterSteamBoatPrefab;
        }

        private void OnDestroy()
        {
            // Unsubscribing keeps the event from calling into a destroyed plugin.
            PrefabManager.OnPrefabsRegistered -= RegisterSteamBoatPrefab;

            if (m_assetBundle != null)
            {
                // false unloads the bundle data but leaves assets already loaded from it,
                // including the boat prefab and its copies, in memory.
                m_assetBundle.Unload(false);
            }
        }

        private void LoadAssetBundle()
        {
            // Every failure path here (a null bundle, a missing asset or an exception) only logs
            // and leaves m_customBoatPrefab null, which makes registration fall back to the Karve
            // model instead of stopping the plugin.
            try
            {
                Logger.LogInfo("[SteamBoatMod] Forsøger at indlæse AssetBundle...");

                m_assetBundle = AssetUtils.LoadAssetBundleFromResources(
                    AssetBundleName,
                    Assembly.GetExecutingAssembly()
                );

                if (m_assetBundle == null)
                {
                    Logger.LogError("[SteamBoatMod] Kunne ikke indlæse AssetBundle: " + AssetBundleName);
                    Logger.LogWarning("[SteamBoatMod] Moddet vil bruge Karve model som fallback.");
                    return;
                }

                Logger.LogInfo("[SteamBoatMod] AssetBundle indlæst succesfuldt!");
                Logger.LogInfo("[SteamBoatMod] Henter prefab: " + CustomBoatPrefabName);

                m_customBoatPrefab = m_assetBundle.LoadAsset<GameObject>(CustomBoatPrefabName);

                if (m_customBoatPrefab == null)
                {
                    Logger.LogError("[SteamBoatMod] Kunne ikke finde prefab i AssetBundle: " + CustomBoatPrefabName);

                    // List all assets in bundle
                    string[] assetNames = m_assetBundle.GetAllAssetNames();
                    // Listing the bundle's asset names shows what CustomBoatPrefabName would have
                    // to match when the lookup fails.
                    Logger.LogInfo("[SteamBoatMod] Assets i bundle (" + assetNames.Length + "):");
                    foreach (string name in assetNames)
                    {
                        Logger.LogInfo("  - " + name);
                    }

                    Logger.LogWarning("[SteamBoatMod] Moddet vil bruge Karve model som fallback.");
                    return;
                }

                Logger.LogInfo("[SteamBoatMod] Custom båd model indlæst fra AssetBundle: " + CustomBoatPrefabName);
            }
            catch (Exception ex)
            {
                Logger.LogError("[SteamBoatMod] Fejl ved indlæsning af AssetBundle: " + ex);
                Logger.LogWarning("[SteamBoatMod] Moddet vil bruge Karve model som fallback.");
            }
        }

        private void RegisterSteamBoatPrefab()
        {
            // Both steps share one try, so an exception while registering the spawn prefab also
            // skips the hammer piece.
            try
            {
                Logger.LogInfo("[SteamBoatMod] Registrering starter...");
                Logger.LogInfo("[SteamBoatMod] AssetBundle loaded: " + (m_assetBundle != null));
                Logger.LogInfo("[SteamBoatMod] Custom prefab loaded: " + (m_customBoatPrefab != null));

                // Both clones copy the Karve, so checking it once here avoids two failing clone
                // attempts.
                if (PrefabManager.Instance.GetPrefab(SourcePrefabName) == null)
                {
                    Logger.LogError("[SteamBoatMod] Kunne ikke finde source prefab: " + SourcePrefabName);
                    return;
                }

                Logger.LogInfo("[SteamBoatMod] Karve prefab fundet, registrerer spawn prefab...");
                // Spawn prefab first, then piece. Each checks its own name first, so a repeated
                // event leaves earlier registrations untouched.
                RegisterSpawnPrefab();

                Logger.LogInfo("[SteamBoatMod] Registrerer hammer piece...");
                RegisterHammerPiece();

                Logger.LogInfo("[SteamBoatMod] Dampbåd registreret færdig.");
            }
            catch (Exception ex)
            {
                Logger.LogError($"[SteamBoatMod] Fejl under registrering: {ex}");
            }
        }

        private void RegisterSpawnPrefab()
        {
            // If the name is already registered, nothing is cloned, which makes a second call
            // harmless.
            if (PrefabManager.Instance.GetPrefab(SpawnPrefabName) != null)
            {
                Logger.LogWarning($"[SteamBoatMod] Spawn-prefab '{SpawnPrefabName}' eksisterer allerede. Springer over.");
                return;
            }

            // The clone starts with all of the Karve's components and children; everything below
            // alters this copy before it is registered.
            GameObject steamBoatSpawn =
                PrefabManager.Instance.CreateClonedPrefab(
                    SpawnPrefabName,
                    SourcePrefabName
                );

            if (steamBoatSpawn == null)
            {
                Logger.LogError("[SteamBoatMod] Kunne ikke oprette spawn-prefab.");
                return;
            }

            Logger.LogInfo($"[SteamBoatMod] Spawn-prefab klonet fra {SourcePrefabName}: {SpawnPrefabName}");

            // Kopier custom model hvis tilgængelig
            if (m_customBoatPrefab != null)
            {
                // Visual swap happens before SetupBoat, so the interact point is added to a boat
                // whose visuals are already in place.
                ReplaceBoatModel(steamBoatSpawn, m_customBoatPrefab);
            }
            else
            {
                Logger.LogWarning("[SteamBoatMod] Custom model ikke tilgængelig, bruger Karve model.");
            }

            // false means the spawn prefab gets no Piece component; VerifyBoatComponents reports
            // that as expected for the spawn version.
            SetupBoat(steamBoatSpawn, false);
            // Diagnostic only; registration continues whatever it logs.
            VerifyBoatComponents(steamBoatSpawn);

            // After this, the clone can be looked up by SpawnPrefabName like any other registered
            // prefab.
            PrefabManager.Instance.AddPrefab(
                new CustomPrefab(
                    steamBoatSpawn,
                    true
                )
            );

            Logger.LogInfo($"[SteamBoatMod] Spawn-prefab registreret: {SpawnPrefabName}");
        }

        private void RegisterHammerPiece()
        {
            // Same guard as the spawn prefab: an existing registration under this name makes the
            // call a no-op.
            if (PrefabManager.Instance.GetPrefab(PiecePrefabName) != null)
            {
                Logger.LogWarning($"[SteamBoatMod] Hammer-piece '{PiecePrefabName}' eksisterer allerede. Springer over.");
                return;
            }

            GameObject steamBoatPiece =
                PrefabManager.Instance.CreateClonedPrefab(
                    PiecePrefabName,
                    SourcePrefabName
                );

            if (steamBoatPiece == null)
            {
                Logger.LogError("[SteamBoatMod] Kunne ikke oprette hammer-piece prefab.");
                return;
            }

            Logger.LogInfo($"[SteamBoatMod] Hammer-piece klonet fra {SourcePrefabName}: {PiecePrefabName}");

            // Kopier custom model hvis tilgængelig
            if (m_customBoatPrefab != null)
            {
                ReplaceBoatModel(steamBoatPiece, m_customBoatPrefab);
            }
            else
            {
                Logger.LogWarning("[SteamBoatMod] Custom model ikke tilgængelig, bruger Karve model.");
            }

            // true adds a Piece component to this clone if the Karve copy has none.
            SetupBoat(steamBoatPiece, true);

            // Puts the boat in the hammer's Misc category. The four requirements are spent when
            // building, and with Recover set they are returned when the piece is removed.
            PieceConfig pieceConfig = new PieceConfig
            {
                Name = "Dampbåd",
                Description = "En kuldrevet dampbåd, der sejler uafhængigt af vinden.",
                PieceTable = "Hammer",
                Category = "Misc",
                Requirements = new[]
                {
                    new RequirementConfig
                    {
                        Item = "FineWood",
                        Amount = 30,
                        Recover = true
                    },
                    new RequirementConfig
                    {
                        Item = "BronzeNails",
                        Amount = 80,
                        Recover = true
                    },
                    new RequirementConfig
                    {
                        Item = "DeerHide",
                        Amount = 10,
                        Recover = true
                    },
                    new RequirementConfig
                    {
                        Item = "Resin",
                        Amount = 20,
                        Recover = true
                    }
                }
            };

            // Runs after SetupBoat, so it reports the Piece and SteamEngine that were just added.
            VerifyBoatComponents(steamBoatPiece);

            PieceManager.Instance.AddPiece(
                new CustomPiece(
                    steamBoatPiece,
                    true,
                    pieceConfig
                )
            );

            Logger.LogInfo($"[SteamBoatMod] Hammer-piece registreret: {PiecePrefabName}");
        }

        private void SetupBoat(GameObject boat, bool asPiece)
        {
            // A null boat is ignored, so callers need no check of their own.
            if (boat == null)
                return;

            Ship ship = boat.GetComponent<Ship>();

            if (ship != null)
            {
                // A sail force factor of zero means wind adds no push through the Ship component,
                // whatever sail state the boat is in.
                ship.m_sailForceFactor = 0f;
            }

            if (asPiece)
            {
                // Only the piece clone gets a Piece, and the check avoids adding a second one when
                // the copy already has it.
                if (boat.GetComponent<Piece>() == null)
                {
                    boat.AddComponent<Piece>();
                }
            }

            // Added to both clones, and only when missing, so a prefab never ends up with two
            // engines.
            if (boat.GetComponent<SteamEngine>() == null)
            {
                boat.AddComponent<SteamEngine>();
            }

            // Opret virtual Interact-point foran dampkedlen
            CreateSteamBoilerInteractPoint(boat);
        }

        private void CreateSteamBoilerInteractPoint(GameObject boat)
        {
            // Transform.Find on the child name keeps a repeated call from adding a second interact
            // point.
            if (boat.transform.Find("SteamBoilerInteract") != null)
                return;

            GameObject interactObj = new GameObject("SteamBoilerInteract");
            interactObj.transform.SetParent(boat.transform);
            // Offset is local to the boat root: 1.1 units up and 1.2 units along local -Z from the
            // boat's origin.
            interactObj.transform.localPosition = new Vector3(0f, 1.1f, -1.2f);
            interactObj.transform.localRotation = Quaternion.identity;
            interactObj.transform.localScale = Vector3.one;
            // Copies the boat's layer so the point is handled on the same layer as the hull.
            interactObj.layer = boat.layer;

            BoxCollider collider = interactObj.AddComponent<BoxCollider>();
            collider.size = new Vector3(1.2f, 1.2f, 1.2f);
            collider.center = Vector3.zero;
            // A solid 1.2-unit cube centred on the point, rather than a trigger, gives the
            // interact component a body that can be hit.
            collider.isTrigger = false;

            // The interactable sits on this child, not on the boat root, so it is reached only
            // through this collider.
            interactObj.AddComponent<SteamEngineInteractable>();
        }

        private void ReplaceBoatModel(GameObject boat, GameObject customModel)
        {
            // Tilføj custom model som child i stedet for at erstatte
            Logger.LogInfo("[SteamBoatMod] ========== REPLACEBOATMODEL START ==========");
            Logger.LogInfo("[SteamBoatMod] Tilføjer custom visuals til båd...");

            // Find "ship" parent hvor alle Karve visuals ligger
            Transform karveShipParent = boat.transform.Find("ship");

            if (karveShipParent == null)
            {
                Logger.LogWarning("[SteamBoatMod] Kunne ikke finde 'ship' parent.");
                karveShipParent = boat.transform;
            }

            // Debug: Log struktur FØR vi gør noget
            Logger.LogInfo("[SteamBoatMod] === Karve struktur FØR modifikation ===");
            // Diagnostic dump of the hierarchy before anything is hidden, for comparison with the
            // later dump.
            LogHierarchy(karveShipParent, 0);

            // KRITISK: Find Valheim's originale shader fra Karve materialerne FØRST
            Shader valheimShader = GetValheimShaderFromKarve(karveShipParent);

            // Find og skjul Karve's reference renderere (men bevar ladder/stige)
            MeshRenderer[] renderers = karveShipParent.GetComponentsInChildren<MeshRenderer>();
            Logger.LogInfo($"[SteamBoatMod] Fandt {renderers.Length} MeshRenderers i Karve");

            foreach (MeshRenderer renderer in renderers)
            {
                string objectName = renderer.gameObject.name.ToLower();
                string objectPath = GetGameObjectPath(renderer.gameObject);

                // Bevar ladder/stige meshes
                if (objectName.Contains("ladder") || objectName.Contains("stige"))
                {
                    Logger.LogInfo($"[SteamBoatMod] BEHOLDER: {renderer.gameObject.name} (Path: {objectPath})");
                    continue;
                }

                // Skjul alt andet
                renderer.enabled = false;
                Logger.LogInfo($"[SteamBoatMod] SKJULER: {renderer.gameObject.name} (Path: {objectPath})");
            }

            // Deaktivér specifikke GameObjects med uønskede navne (sejl, torv, rep/rigging)
            Transform[] allTransforms = karveShipParent.GetComponentsInChildren<Transform>();
            Logger.LogInfo($"[SteamBoatMod] Tjekker {allTransforms.Length} transforms for uønskede objekter");

            foreach (Transform t in allTransforms)
            {
                string nameLower = t.name.ToLower();
                bool shouldDeactivate = false;
                string reason = "";

                // Tjek for sejl
                if (nameLower.Contains("sail") || nameLower.Contains("sejl") ||
                    nameLower.Contains("cloth"))
                {
                    shouldDeactivate = true;
                    reason = "sejl";
                }
                // Tjek for torv
                else if (nameLower.Contains("turf") || nameLower.Contains("torv") ||
                         nameLower.Contains("torf"))
                {
                    shouldDeactivate = true;
                    reason = "torv";
                }
                // Tjek for rep/rigging (men IKKE ladder/stige!)
                else if ((nameLower.Contains("rope") || nameLower.Contains("reb") ||
                         nameLower.Contains("rigging") || nameLower.Contains("line")) &&
                         !nameLower.Contains("ladder") && !nameLower.Contains("stige"))
                {
                    shouldDeactivate = true;
                    reason = "reb/rigging";
                }

                if (shouldDeactivate)
                {
                    // An inactive parent hides its whole subtree, whatever later iterations do or
                    // skip for its children.
                    t.gameObject.SetActive(false);
                    Logger.LogInfo($"[SteamBoatMod] DEAKTIVERER GameObject ({reason}): {t.name}");
                }
            }

            // Instantiate custom model som child af ship parent
            Logger.LogInfo("[SteamBoatMod] Tilføjer custom model...");
            // Instantiating with a parent puts the copy under the ship transform; the bundle
            // prefab itself stays unchanged for the next clone.
            GameObject customVisuals = UnityEngine.Object.Instantiate(customModel, karveShipParent);

            // Positionér og skalér custom model som child af ship
            customVisuals.transform.localPosition = new Vector3(0, -0.3f, 0);
            customVisuals.transform.localRotation = Quaternion.identity;

            float scale = 5.75f;
            customVisuals.transform.localScale = Vector3.one * scale;
            Logger.LogInfo($"[SteamBoatMod] Custom model scale sat til: {scale}");

            customVisuals.name = "CustomSteamBoatModel";

            // Debug: Log struktur EFTER tilføjelse
            Logger.LogInfo("[SteamBoatMod] === Custom model struktur ===");
            LogHierarchy(customVisuals.transform, 0);

            // Sæt alle child layers til boat layer
            SetLayerRecursive(customVisuals, boat.layer);

            // KRITISK: Tilføj Valheim shader til custom model MED Karve's shader
            FixMaterials(customVisuals, valheimShader);

            Logger.LogInfo("[SteamBoatMod] ========== REPLACEBOATMODEL SLUT ==========");
        }

        /// <summary>
        /// Returns the shader of the first renderer, on an active object in hierarchy order, whose
        /// shared material has a shader. A null result makes FixMaterials leave every custom
        /// material on its own shader.
        /// </summary>
        private Shader GetValheimShaderFromKarve(Transform karveShip)
        {
            Logger.LogInfo("[SteamBoatMod] Søger efter Valheim shader i Karve...");

            // Find første renderer med material
            MeshRenderer[] renderers = karveShip.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer renderer in renderers)
            {
                if (renderer.sharedMaterial != null && renderer.sharedMaterial.shader != null)
                {
                    Shader shader = renderer.sharedMaterial.shader;
                    Logger.LogInfo($"[SteamBoatMod] Fundet Valheim shader: {shader.name} (fra {renderer.gameObject.name})");
                    return shader;
                }
            }

            Logger.LogWarning("[SteamBoatMod] Kunne ikke finde shader i Karve! Bruger fallback.");
            return null;
        }

        private string GetGameObjectPath(GameObject obj)
        {
            // Walks parent links up to the scene root, prepending each name; "hull" under "ship"
            // under "SteamBoat" becomes "SteamBoat/ship/hull".
            string path = obj.name;
            Transform parent = obj.transform.parent;
            while (parent != null)
            {
                path = parent.name + "/" + path;
                parent = parent.parent;
            }
            return path;
        }

        private void LogHierarchy(Transform parent, int indent)
        {
            // Two spaces per level, so depth 2 is indented by four spaces.
            string indentStr = new string(' ', indent * 2);
            Logger.LogInfo($"{indentStr}- {parent.name}");

            // Log MeshRenderer status og materials
            MeshRenderer renderer = parent.GetComponent<MeshRenderer>();
            if (renderer != null)
            {
                Logger.LogInfo($"{indentStr}  [MeshRenderer: {renderer.enabled}]");
                if (renderer.sharedMaterial != null)
                {
                    Logger.LogInfo($"{indentStr}  [Material: {renderer.sharedMaterial.name}, Shader: {renderer.sharedMaterial.shader.name}]");
                }
            }

            // Enumerating a Transform yields its direct children, so the recursion walks the tree
            // depth-first in child order.
            foreach (Transform child in parent)
            {
                LogHierarchy(child, indent + 1);
            }
        }

        private void SetLayerRecursive(GameObject obj, int layer)
        {
            obj.layer = layer;

            // Transform enumeration includes inactive children, so deactivated parts get the layer
            // as well.
            foreach (Transform child in obj.transform)
            {
                SetLayerRecursive(child.gameObject, layer);
            }
        }

        private void FixMaterials(GameObject obj, Shader valheimShader)
        {
            // true includes renderers on inactive objects, so nothing in the model keeps its old
            // shader.
            MeshRenderer[] renderers = obj.GetComponentsInChildren<MeshRenderer>(true);

            Logger.LogInfo($"[SteamBoatMod] ========== FIXMATERIALS START ==========");
            Logger.LogInfo($"[SteamBoatMod] Fixer materialer for {renderers.Length} renderers...");
            Logger.LogInfo($"[SteamBoatMod] Valheim shader: {(valheimShader != null ? valheimShader.name : "INGEN!")}");

            foreach (MeshRenderer renderer in renderers)
            {
                if (renderer == null || renderer.materials == null)
                    continue;

                Logger.LogInfo($"[SteamBoatMod] Renderer: {renderer.gameObject.name}");

                // Reading renderer.materials gives per-renderer material instances, so the edits
                // below leave the bundle's shared materials alone. The array is written back only
                // if a shader was swapped.
                Material[] materials = renderer.materials;
                bool materialChanged = false;

                for (int i = 0; i < materials.Length; i++)
                {
                    Material mat = materials[i];

                    if (mat == null)
                    {
                        Logger.LogWarning($"  Material [{i}] er null!");
                        continue;
                    }

                    Logger.LogInfo($"  Material [{i}]: {mat.name}");
                    Logger.LogInfo($"    Original Shader: {mat.shader.name}");

                    // Log alle tekstur properties FØR vi gør noget
                    string[] textureProps = new string[] { "_MainTex", "_BaseMap", "_BaseColorMap", "_BumpMap", "_NormalMap", "_MetallicGlossMap" };
                    Logger.LogInfo($"    Teksturer i original material:");
                    foreach (string prop in textureProps)
                    {
                        if (mat.HasProperty(prop))
                        {
                            Texture tex = mat.GetTexture(prop);
                            Logger.LogInfo($"      {prop}: {(tex != null ? tex.name : "null")}");
                        }
                    }

                    // Gem ALLE texturer før vi skifter shader
                    Texture mainTex = mat.GetTexture("_BaseMap") ?? mat.GetTexture("_MainTex") ?? mat.GetTexture("_BaseColorMap");
                    Texture normalMap = mat.GetTexture("_BumpMap") ?? mat.GetTexture("_NormalMap");
                    Texture metallicMap = mat.GetTexture("_MetallicGlossMap");

                    // Gem original base color
                    Color originalColor = mat.HasProperty("_BaseColor")
                        ? mat.GetColor("_BaseColor")
                        : mat.color;

                    Logger.LogInfo($"    Gemt farve: R={originalColor.r:F2} G={originalColor.g:F2} B={originalColor.b:F2} A={originalColor.a:F2}");

                    // Skift til Valheim shader hvis tilgængelig
                    if (valheimShader != null)
                    {
                        // Only the shader changes here; the material keeps its name and its other
                        // properties.
                        mat.shader = valheimShader;
                        Logger.LogInfo($"    ✓ Bruger Valheim shader: {valheimShader.name}");

                        // Genindsæt teksturer med korrekte property names
                        if (mainTex != null)
                        {
                            // Valheim bruger _MainTex
                            mat.SetTexture("_MainTex", mainTex);
                            Logger.LogInfo($"    ✓ MainTex genindsat: {mainTex.name}");
                        }
                        else
                        {
                            Logger.LogWarning($"    ✗ INGEN MainTex fundet!");
                            // With no main texture, the colour is set to white here, and the
                            // colour branch below sets white again.
                            mat.color = Color.white; // Fallback hvid
                        }

                        if (normalMap != null)
                        {
                            mat.SetTexture("_BumpMap", normalMap);
                            Logger.LogInfo($"    ✓ Normal map genindsat: {normalMap.name}");
                        }

                        // _Metallic is set to 0.5 only when a metallic map was found and the new
                        // shader has that property.
                        if (metallicMap != null)
                        {
                            mat.SetTexture("_MetallicGlossMap", metallicMap);
                            if (mat.HasProperty("_Metallic"))
                            {
                                mat.SetFloat("_Metallic", 0.5f);
                            }
                            Logger.LogInfo($"    ✓ Metallic map genindsat: {metallicMap.name}");
                        }

                        // Sæt farve - brug gemt farve eller hvid
                        if (originalColor == Color.magenta || (originalColor.r > 0.9f && originalColor.g < 0.1f && originalColor.b > 0.9f))
                        {
                            Logger.LogWarning($"    ! PINK farve detekteret! Retter til hvid.");
                            mat.color = Color.white;
                        }
                        else if (mainTex == null)
                        {
                            Logger.LogInfo($"    Sætter farve til hvid (ingen textur)");
                            mat.color = Color.white; // Fallback hvid
                        }
                        else
                        {
                            mat.color = originalColor;
                            Logger.LogInfo($"    Farve genindsat: R={originalColor.r:F2} G={originalColor.g:F2} B={originalColor.b:F2}");
                        }

                        // Overfør shader properties
                        if (mat.HasProperty("_Glossiness"))
                        {
                            mat.SetFloat("_Glossiness", 0.3f);
                        }

                        // One swapped material is enough to mark the whole renderer for
                        // write-back.
                        materialChanged = true;
                    }
                    else
                    {
                        // Without a shader, nothing on this material changes, and the renderer is
                        // not written back.
                        Logger.LogError($"    ✗ INGEN Valheim shader tilgængelig! Materialet vil være pink.");
                    }
                }

                if (materialChanged)
                {
                    // Assigning the array back applies the edited instances to the renderer.
                    renderer.materials = materials;
                }
            }

            Logger.LogInfo($"[SteamBoatMod] ========== FIXMATERIALS SLUT ==========");
        }

        /// <summary>
        /// Only logs whether the components the boat relies on are present; it changes nothing and
        /// never stops registration.
        /// </summary>
        private void VerifyBoatComponents(GameObject boat)
        {
            Logger.LogInfo($"[SteamBoatMod] Verificerer komponenter på {boat.name}:");

            ZNetView netView = boat.GetComponent<ZNetView>();
            Logger.LogInfo($"  - ZNetView: {(netView != null ? "✓" : "✗ MANGLER!")}");

            Ship ship = boat.GetComponent<Ship>();
            Logger.LogInfo($"  - Ship: {(ship != null ? "✓" : "✗ MANGLER!")}");

            Rigidbody rb = boat.GetComponent<Rigidbody>();
            Logger.LogInfo($"  - Rigidbody: {(rb != null ? "✓" : "✗ MANGLER!")}");

            WearNTear wnt = boat.GetComponent<WearNTear>();
            Logger.LogInfo($"  - WearNTear: {(wnt != null ? "✓" : "✗ MANGLER!")}");

            Piece piece = boat.GetComponent<Piece>();
            Logger.LogInfo($"  - Piece: {(piece != null ? "Ja" : "Nej (normal for spawn)")}");

            SteamEngine engine = boat.GetComponent<SteamEngine>();
            Logger.LogInfo($"  - SteamEngine: {(engine != null ? "✓" : "✗ MANGLER!")}");

            // Colliders on deactivated objects are not counted, so sails or ropes switched off by
            // ReplaceBoatModel drop out of this number.
            Collider[] colliders = boat.GetComponentsInChildren<Collider>();
            Logger.LogInfo($"  - Colliders: {colliders.Length} fundet");
        }
    }
}
