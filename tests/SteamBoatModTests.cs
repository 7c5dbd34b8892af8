using System;
using System.IO;
using System.Linq;
using Jotunn.Managers;
using SteamBoatMod;
using UnityEngine;
using Xunit;
using Plugin = SteamBoatMod.SteamBoatMod;

// The hosts' stand-ins hold static state, as the hosts do, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SteamBoatModTests
{
    private readonly StringWriter m_log = new StringWriter();

    public SteamBoatModTests()
    {
        // Redirects Console so the logger's lines, written as "[Level  :source]" with the level
        // padded to seven characters, can be searched by the log asserts.
        Console.SetOut(m_log);
        // Without this, a previous test's plug-in would still be subscribed and its prefabs still
        // registered.
        PrefabManager.Reset();
    }

    // As the example: the game's ZNetScene, BepInEx loading the plug-in, then Jotunn's event.
    private GameObject Start(bool withKarve = true)
    {
        // Each call makes a fresh ZNetScene whose Awake replaces ZNetScene.instance and adds the
        // Karve.
        new GameObject("_NetScene").AddComponent<ZNetScene>();
        if (!withKarve)
            ZNetScene.instance.m_prefabs.Clear();
        GameObject host = new GameObject("BepInEx_Manager");
        host.AddComponent<Plugin>();
        PrefabManager.InvokeOnPrefabsRegistered();
        return host;
    }

    private static GameObject Prefab(string name) => PrefabManager.Instance.GetPrefab(name);

    /// <summary>
    /// The bundle's model sits under the boat's "ship" child; for the unedited Karve this returns
    /// null.
    /// </summary>
    private static Transform Model(GameObject boat) => boat.transform.Find("ship").Find("CustomSteamBoatModel");

    [Fact]
    public void Load_TakesTheModelFromTheBundle()
    {
        Start();

        Transform hull = Model(Prefab("SteamBoat")).Find("Hull");
        Assert.Equal("SteamBoatHull", hull.GetComponent<MeshRenderer>().sharedMaterial.name);
    }

    [Fact]
    public void Event_RegistersTheSpawnPrefabWithoutPiece()
    {
        Start();

        GameObject boat = Prefab("SteamBoat");
        Assert.Equal("SteamBoat", boat.name);
        Assert.Null(boat.GetComponent<Piece>());
        Assert.NotNull(boat.GetComponent<Ship>());
    }

    [Fact]
    public void Event_AddsTheHammerPieceWithItsCost()
    {
        Start();

        Jotunn.Entities.CustomPiece custom = PieceManager.Instance.GetPiece("SteamBoat_Piece");
        Assert.Equal("Hammer", custom.PieceTable);
        Assert.Equal("Dampbåd", custom.Piece.m_name);
        Assert.Equal("Misc", custom.Piece.m_category);
        Assert.Equal(
            new[] { "FineWood 30 True", "BronzeNails 80 True", "DeerHide 10 True", "Resin 20 True" },
            custom.Piece.m_resources.Select(r => $"{r.m_resItem} {r.m_amount} {r.m_recover}"));
    }

    [Fact]
    public void SetupBoat_GivesBothClonesZeroSailAnEngineAndABoilerPoint()
    {
        Start();

        foreach (GameObject boat in new[] { Prefab("SteamBoat"), Prefab("SteamBoat_Piece") })
        {
            Assert.Equal(0f, boat.GetComponent<Ship>().m_sailForceFactor);
            Assert.NotNull(boat.GetComponent<SteamEngine>());
            Transform point = boat.transform.Find("SteamBoilerInteract");
            // Assert.Equal falls back to the struct's default Equals here, so the three floats are
            // compared exactly.
            Assert.Equal(new Vector3(0f, 1.1f, -1.2f), point.localPosition);
            Assert.Equal(boat.layer, point.gameObject.layer);
            BoxCollider box = point.GetComponent<BoxCollider>();
            Assert.Equal(new Vector3(1.2f, 1.2f, 1.2f), box.size);
            Assert.False(box.isTrigger);
            Assert.NotNull(point.GetComponent<SteamEngineInteractable>());
        }
        // The source Karve keeps its sail force, so only the clones were edited.
        Assert.Equal(0.05f, Prefab("Karve").GetComponent<Ship>().m_sailForceFactor);
    }

    [Fact]
    public void ReplaceBoatModel_HidesKarveButTheLadderAndDropsSailAndRope()
    {
        Start();

        GameObject boat = Prefab("SteamBoat_Piece");
        Transform ship = boat.transform.Find("ship");
        Assert.False(ship.Find("hull").GetComponent<MeshRenderer>().enabled);
        Assert.True(ship.Find("ladder").GetComponent<MeshRenderer>().enabled);
        Assert.True(ship.Find("ladder").gameObject.activeSelf);
        Assert.False(ship.Find("sail").gameObject.activeSelf);
        Assert.False(ship.Find("rope").gameObject.activeSelf);
        Transform model = Model(boat);
        Assert.Equal(new Vector3(0f, -0.3f, 0f), model.localPosition);
        Assert.Equal(Vector3.one * 5.75f, model.localScale);
        Assert.Equal(boat.layer, model.Find("Hull").gameObject.layer);
        Assert.True(Prefab("Karve").transform.Find("ship").Find("sail").gameObject.activeSelf);
    }

    [Fact]
    public void FixMaterials_MovesTheModelOntoKarvesShaderInWhite()
    {
        Start();

        Shader karveShader = Prefab("Karve").transform.Find("ship").Find("hull").GetComponent<MeshRenderer>().sharedMaterial.shader;
        foreach (GameObject boat in new[] { Prefab("SteamBoat"), Prefab("SteamBoat_Piece") })
        {
            Material material = Model(boat).Find("Hull").GetComponent<MeshRenderer>().sharedMaterial;
            Assert.Same(karveShader, material.shader);
            Assert.Equal(Color.white, material.color);
        }
    }

    [Fact]
    public void SecondEvent_SkipsBothClonesWithAWarning()
    {
        Start();
        GameObject boat = Prefab("SteamBoat");

        // A second raise must keep the first registration: the same instance, with one warning for
        // each clone.
        PrefabManager.InvokeOnPrefabsRegistered();

        Assert.Same(boat, Prefab("SteamBoat"));
        Assert.Contains("Spawn-prefab 'SteamBoat' eksisterer allerede", m_log.ToString());
        Assert.Contains("Hammer-piece 'SteamBoat_Piece' eksisterer allerede", m_log.ToString());
    }

    [Fact]
    public void GameWithoutKarve_RegistersNothingAndLogsAnError()
    {
        Start(withKarve: false);

        Assert.Null(Prefab("SteamBoat"));
        Assert.Null(PieceManager.Instance.GetPiece("SteamBoat_Piece"));
        Assert.Contains("[Error  :Steam Boat Mod] [SteamBoatMod] Kunne ikke finde source prefab: Karve", m_log.ToString());
    }

    [Fact]
    public void Destroy_StopsListeningAndKeepsTheLoadedModel()
    {
        GameObject host = Start();

        // Destroy sends OnDestroy; a plug-in still subscribed would log the warnings of the test
        // above on this second raise.
        UnityEngine.Object.Destroy(host);
        PrefabManager.InvokeOnPrefabsRegistered();

        Assert.DoesNotContain("eksisterer allerede", m_log.ToString());
        // The model stays on the prefab after shutdown.
        Assert.NotNull(Model(Prefab("SteamBoat")).Find("Hull"));
    }

    // A boat spawned from the registered prefab, its ship set to the given speed.
    private GameObject Spawn(Ship.Speed speed, float coal)
    {
        // Start runs on each call, so a second Spawn in one test raises the event again and reuses
        // the prefabs already registered.
        Start();
        // Instantiate wakes the copy's SteamEngine, which then finds the copy's own Ship and
        // Rigidbody.
        GameObject boat = UnityEngine.Object.Instantiate(Prefab("SteamBoat"));
        Ship ship = boat.GetComponent<Ship>();
        while (ship.GetSpeedSetting() != speed)
            ship.Forward();
        boat.GetComponent<SteamEngine>().m_coal = coal;
        return boat;
    }

    private static float Run(GameObject boat, int steps)
    {
        for (int i = 0; i < steps; i++)
            boat.SendMessage("FixedUpdate");
        // Forward is +z on the unrotated boat, so z carries the whole speed.
        return boat.GetComponent<Rigidbody>().velocity.z;
    }

    [Fact]
    public void Engine_AtFullPushesForwardWhileItBurnsCoal_HalfAtHalfTheRate()
    {
        GameObject full = Spawn(Ship.Speed.Full, 2f);
        float fullSpeed = Run(full, 50);
        GameObject half = Spawn(Ship.Speed.Half, 2f);
        float halfSpeed = Run(half, 50);

        Assert.True(fullSpeed > 0f);
        // At Full each 0.02 s step burns 0.02 / 10 = 0.002 coal, so 50 steps burn 0.1; Half burns
        // 0.001 a step and pushes 250 rather than 500, giving 1.95 coal and half the speed.
        Assert.Equal(1.9f, full.GetComponent<SteamEngine>().m_coal, 4);
        Assert.Equal(fullSpeed / 2f, halfSpeed, 4);
        Assert.Equal(1.95f, half.GetComponent<SteamEngine>().m_coal, 4);
    }

    [Fact]
    public void Engine_DoesNothingAtStopOrSlow()
    {
        foreach (Ship.Speed speed in new[] { Ship.Speed.Stop, Ship.Speed.Slow })
        {
            GameObject boat = Spawn(speed, 1f);

            // Stop and Slow return before any force or burn, so the speed stays exactly 0 and the
            // coal untouched.
            Assert.Equal(0f, Run(boat, 50));
            Assert.Equal(1f, boat.GetComponent<SteamEngine>().m_coal);
        }
    }

    [Fact]
    public void Engine_StopsPushingOnceTheCoalIsGone()
    {
        GameObject boat = Spawn(Ship.Speed.Full, 0.1f);

        // 0.1 coal lasts 0.1 / 0.002 = 50 Full steps; 60 steps make sure it is gone, and the next
        // 50 must add nothing.
        float speedWhenEmpty = Run(boat, 60);
        Assert.Equal(0f, boat.GetComponent<SteamEngine>().m_coal);
        Assert.Equal(speedWhenEmpty, Run(boat, 50));
        // Expected speed is coal × seconds per coal × force / mass = 0.1 × 10 × 500 / 1000 = 0.5.
        Assert.Equal(0.1f * 10f * 500f / 1000f, speedWhenEmpty, 4);
    }

    private static Humanoid Viking(int coal)
    {
        Humanoid viking = new GameObject("Player").AddComponent<Humanoid>();
        viking.GetInventory().AddItem("$item_coal", coal);
        return viking;
    }

    private static SteamEngineInteractable BoilerOf(GameObject boat) =>
        boat.transform.Find("SteamBoilerInteract").GetComponent<SteamEngineInteractable>();

    [Fact]
    public void Boiler_TakesOneCoalFromTheInventoryAndShowsTheCount()
    {
        GameObject boat = Spawn(Ship.Speed.Stop, 0f);
        Humanoid viking = Viking(3);

        Assert.True(BoilerOf(boat).Interact(viking, false, false));
        Assert.True(BoilerOf(boat).Interact(viking, false, false));

        Assert.Equal(1, viking.GetInventory().CountItems("$item_coal"));
        Assert.Equal(2f, boat.GetComponent<SteamEngine>().m_coal);
        // The "0.#" format prints 2 as "2", and newlines separate the name, the count and the
        // prompt.
        Assert.Equal("Dampkedel\nKul: 2\n[E] Læg kul i", BoilerOf(boat).GetHoverText());
    }

    [Fact]
    public void Boiler_RefusesWithoutCoalOnAHeldKeyOrThroughUseItem()
    {
        GameObject boat = Spawn(Ship.Speed.Stop, 0f);
        Humanoid stocked = Viking(1);

        // A player with no coal, a held key and UseItem must each be refused.
        Assert.False(BoilerOf(boat).Interact(Viking(0), false, false));
        Assert.False(BoilerOf(boat).Interact(stocked, true, false));
        Assert.False(BoilerOf(boat).UseItem(stocked, null));

        // Refusals take nothing from the bag and add nothing to the engine.
        Assert.Equal(1, stocked.GetInventory().CountItems("$item_coal"));
        Assert.Equal(0f, boat.GetComponent<SteamEngine>().m_coal);
    }
}
