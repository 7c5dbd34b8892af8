// Stand-in for Jotunn, the Valheim modding library: the prefab and piece managers with the event
// that tells mods the game's prefabs are in, their configs and entities, and bundle loading.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Configs
{
    public class PieceConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string PieceTable { get; set; }
        public string Category { get; set; }
        public RequirementConfig[] Requirements { get; set; } = new RequirementConfig[0];
    }

    public class RequirementConfig
    {
        public string Item { get; set; }
        public int Amount { get; set; }
        public bool Recover { get; set; }
    }
}

namespace Jotunn.Entities
{
    public class CustomPrefab
    {
        public CustomPrefab(GameObject prefab, bool fixReference)
        {
            Prefab = prefab;
        }

        public GameObject Prefab { get; }
    }

    public class CustomPiece
    {
        public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig pieceConfig)
        {
            PiecePrefab = piecePrefab;
            Config = pieceConfig;
        }

        public GameObject PiecePrefab { get; }
        public Piece Piece => PiecePrefab.GetComponent<Piece>();
        public string PieceTable => Config.PieceTable;
        internal PieceConfig Config { get; }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        private readonly Dictionary<string, GameObject> m_prefabs = new Dictionary<string, GameObject>();

        public static PrefabManager Instance { get; private set; } = new PrefabManager();

        public static event Action OnPrefabsRegistered;

        /// <summary>The host's call once the game's prefabs are in, as Jotunn raises the event.</summary>
        public static void InvokeOnPrefabsRegistered() => OnPrefabsRegistered?.Invoke();

        /// <summary>A fresh start for a test: new managers and no listener left from another test.</summary>
        public static void Reset()
        {
            Instance = new PrefabManager();
            PieceManager.Instance = new PieceManager();
            OnPrefabsRegistered = null;
        }

        /// <summary>Its own prefabs first, then the game's.</summary>
        public GameObject GetPrefab(string name) =>
            m_prefabs.TryGetValue(name, out GameObject prefab) ? prefab : ZNetScene.instance?.GetPrefab(name);

        public GameObject CreateClonedPrefab(string name, string baseName)
        {
            GameObject basePrefab = GetPrefab(baseName);
            if (basePrefab == null)
                return null;
            GameObject clone = UnityEngine.Object.Instantiate(basePrefab);
            clone.name = name;
            return clone;
        }

        public void AddPrefab(CustomPrefab customPrefab) => m_prefabs[customPrefab.Prefab.name] = customPrefab.Prefab;
    }

    public class PieceManager
    {
        private readonly List<CustomPiece> m_pieces = new List<CustomPiece>();

        public static PieceManager Instance { get; internal set; } = new PieceManager();

        /// <summary>
        /// Files the piece under its config's table and fills its Piece from the config. As in
        /// Jotunn, the piece's prefab is then known to PrefabManager.GetPrefab too.
        /// </summary>
        public void AddPiece(CustomPiece customPiece)
        {
            PieceConfig config = customPiece.Config;
            Piece piece = customPiece.Piece;
            piece.m_name = config.Name;
            piece.m_description = config.Description;
            piece.m_category = config.Category;
            piece.m_resources = config.Requirements
                .Select(r => new Piece.Requirement { m_resItem = r.Item, m_amount = r.Amount, m_recover = r.Recover })
                .ToArray();
            m_pieces.Add(customPiece);
            PrefabManager.Instance.AddPrefab(new CustomPrefab(customPiece.PiecePrefab, false));
        }

        public CustomPiece GetPiece(string name) => m_pieces.FirstOrDefault(p => p.PiecePrefab.name == name);
    }
}

namespace Jotunn.Utils
{
    public static class AssetUtils
    {
        /// <summary>The assembly's resource whose name ends in the bundle's name; null where there is none.</summary>
        public static AssetBundle LoadAssetBundleFromResources(string bundleName, Assembly resourceAssembly)
        {
            string resourceName = resourceAssembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(bundleName));
            return resourceName == null ? null : AssetBundle.LoadFromStream(resourceAssembly.GetManifestResourceStream(resourceName));
        }
    }
}
