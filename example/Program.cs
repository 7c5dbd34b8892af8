// The start: does the hosts' part for the plug-in (BepInEx loads it, the game brings up its
// prefabs, Jotunn raises its event, a player feeds the boiler, Unity steps the physics) and no more.
// Usage: dotnet run --project example -- COAL SECONDS
using System;
using System.Linq;
using Jotunn.Managers;
using SteamBoatMod;
using UnityEngine;

// Coal for the player's bag (default 2) and simulated seconds (default 30); an argument that is
// not a number makes int.Parse throw.
int coal = args.Length > 0 ? int.Parse(args[0]) : 2;
int seconds = args.Length > 1 ? int.Parse(args[1]) : 30;

// The prefabs event is raised only after the plug-in and ZNetScene both exist: ZNetScene's Awake
// adds the Karve that PrefabManager.GetPrefab falls back to, and without it nothing is registered.
GameObject host = new GameObject("BepInEx_Manager");
host.AddComponent<SteamBoatMod.SteamBoatMod>();
new GameObject("_NetScene").AddComponent<ZNetScene>();
PrefabManager.InvokeOnPrefabsRegistered();

// Instantiate sends Awake to each copied behaviour, so the copy's SteamEngine finds its own Ship
// and Rigidbody.
GameObject boat = UnityEngine.Object.Instantiate(PrefabManager.Instance.GetPrefab("SteamBoat"));
GameObject placed = UnityEngine.Object.Instantiate(PrefabManager.Instance.GetPrefab("SteamBoat_Piece"));
Describe(boat);
Describe(placed);
Jotunn.Entities.CustomPiece customPiece = PieceManager.Instance.GetPiece("SteamBoat_Piece");
Piece piece = customPiece.Piece;
Console.WriteLine($"Byggestykke: {piece.m_name} ({piece.m_description}), bord {customPiece.PieceTable}, kategori {piece.m_category}");
Console.WriteLine("  Koster: " + string.Join(", ", piece.m_resources.Select(r => $"{r.m_resItem} {r.m_amount}" + (r.m_recover ? " (gives tilbage)" : ""))));

Humanoid viking = new GameObject("Player").AddComponent<Humanoid>();
viking.GetInventory().AddItem("$item_coal", coal);
Transform boilerPoint = boat.transform.Find("SteamBoilerInteract");
Interactable boiler = boilerPoint.GetComponent<Interactable>();
Hoverable hover = boilerPoint.GetComponent<Hoverable>();
// Presses until Interact refuses: with COAL 2, two presses are taken and the third is refused,
// leaving 2 coal in the engine.
bool taken;
do
{
    taken = boiler.Interact(viking, false, false);
    Console.WriteLine($"Læg kul i: {(taken ? "taget" : "afvist")}, kul i tasken {viking.GetInventory().CountItems("$item_coal")}; {hover.GetHoverText().Replace("\n", " | ")}");
} while (taken);

Ship ship = boat.GetComponent<Ship>();
// From Stop, Forward goes to Slow, then Half, then Full, so this takes three calls.
while (ship.GetSpeedSetting() != Ship.Speed.Full)
    ship.Forward();
Rigidbody body = boat.GetComponent<Rigidbody>();
// At the default 0.02 s step, 30 s gives 1500 steps and a report every 250 steps.
int steps = (int)Math.Round(seconds / Time.fixedDeltaTime);
int report = (int)Math.Round(5f / Time.fixedDeltaTime);
Console.WriteLine($"Fart {ship.GetSpeedSetting()} i {seconds} s:");
for (int step = 1; step <= steps; step++)
{
    // Each Full step burns 0.02 / 10 = 0.002 coal and adds 500 × 0.02 / 1000 = 0.01 to the
    // velocity along +z, so 2 coal last 1000 steps (20 s) and leave a speed of 10.
    boat.SendMessage("FixedUpdate");
    if (step % report == 0 || step == steps)
        Console.WriteLine($"  {step * Time.fixedDeltaTime,5:F1} s: {hover.GetHoverText().Replace("\n", " | ")}, fart {body.velocity}");
}

// The prefabs are read again after shutdown; the tests expect the registered boat and its model to
// remain.
UnityEngine.Object.Destroy(host);
Console.WriteLine("Plug-in lukket ned.");
Describe(PrefabManager.Instance.GetPrefab("SteamBoat"));
Describe(PrefabManager.Instance.GetPrefab("SteamBoat_Piece"));

static void Describe(GameObject boat)
{
    // Only components on the object itself, not on its children.
    string components = string.Join(", ", boat.GetComponentsInChildren<Component>().Where(c => c.gameObject == boat).Select(c => c.GetType().Name));
    Transform boiler = boat.transform.Find("SteamBoilerInteract");
    Transform model = boat.transform.Find("ship").Find("CustomSteamBoatModel");
    Console.WriteLine($"{boat.name}: {components}; sejlkraft {boat.GetComponent<Ship>().m_sailForceFactor}");
    Console.WriteLine($"  Kedelpunkt {boiler.localPosition}, lag {boiler.gameObject.layer}, kasse {boiler.GetComponent<BoxCollider>().size}, {boiler.GetComponent<SteamEngineInteractable>()?.GetHoverName()}");
    Console.WriteLine($"  Model: {(model == null ? "Karve" : $"{model.name} {model.localPosition}, skala {model.localScale.x}, lag {model.gameObject.layer}")}");
}
