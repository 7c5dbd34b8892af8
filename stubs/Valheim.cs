// Stand-in for Valheim, the game: the ship, piece, player and inventory types that the plug-in
// and its boiler use, the interfaces for what a player hovers over and uses, and ZNetScene with a
// Karve that has the parts the plug-in reads.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Ship : MonoBehaviour
{
    public enum Speed
    {
        Stop,
        Back,
        Slow,
        Half,
        Full
    }

    public float m_sailForceFactor = 0.05f;
    private Speed m_speed = Speed.Stop;

    public Speed GetSpeedSetting() => m_speed;

    /// <summary>The helm's step up: Back, Stop, Slow, Half, Full.</summary>
    public void Forward()
    {
        if (m_speed == Speed.Back)
            m_speed = Speed.Stop;
        else if (m_speed == Speed.Stop)
            m_speed = Speed.Slow;
        else if (m_speed != Speed.Full)
            m_speed++;
    }
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public string m_resItem;
        public int m_amount;
        public bool m_recover;
    }

    public string m_name = "";
    public string m_description = "";
    public string m_category = "Misc";
    public Requirement[] m_resources = new Requirement[0];
}

public class ZNetView : MonoBehaviour
{
}

public class WearNTear : MonoBehaviour
{
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
    }
}

public class Inventory
{
    private readonly Dictionary<string, int> m_items = new Dictionary<string, int>();

    public int CountItems(string name) => m_items.TryGetValue(name, out int count) ? count : 0;

    public void AddItem(string name, int stack) => m_items[name] = CountItems(name) + stack;

    public void RemoveItem(string name, int amount) => m_items[name] = System.Math.Max(0, CountItems(name) - amount);
}

public class Humanoid : MonoBehaviour
{
    private readonly Inventory m_inventory = new Inventory();

    public Inventory GetInventory() => m_inventory;
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public class ZNetScene : MonoBehaviour
{
    public List<GameObject> m_prefabs = new List<GameObject>();

    public static ZNetScene instance { get; private set; }

    private void Awake()
    {
        instance = this;
        m_prefabs.Add(CreateKarve());
    }

    public GameObject GetPrefab(string name) => m_prefabs.FirstOrDefault(p => p.name == name);

    /// <summary>The game's Karve as far as the plug-in reads it: a sailing ship on the vehicle layer.</summary>
    private static GameObject CreateKarve()
    {
        GameObject karve = new GameObject("Karve") { layer = 28 };
        karve.AddComponent<ZNetView>();
        karve.AddComponent<Ship>();
        karve.AddComponent<Rigidbody>().mass = 1000f;
        karve.AddComponent<WearNTear>();
        karve.AddComponent<BoxCollider>();
        GameObject ship = new GameObject("ship");
        ship.transform.SetParent(karve.transform);
        foreach (string part in new[] { "hull", "ladder", "sail", "rope" })
        {
            GameObject child = new GameObject(part);
            child.transform.SetParent(ship.transform);
            child.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Custom/Piece")) { name = "karve_" + part };
        }
        return karve;
    }
}
