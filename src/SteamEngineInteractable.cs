using UnityEngine;

namespace SteamBoatMod
{
    /// <summary>
    /// The boiler point in front of the boiler: it shows the coal in the boat's SteamEngine and
    /// takes coal from the player's inventory into it.
    /// </summary>
    public class SteamEngineInteractable : MonoBehaviour, Hoverable, Interactable
    {
        // Valheim's name for coal in an inventory.
        private const string CoalItemName = "$item_coal";

        // Looked up on each use, so every copy of the boat feeds the engine on its own root.
        private SteamEngine Engine => transform.parent.GetComponent<SteamEngine>();

        public string GetHoverName()
        {
            return "Dampkedel";
        }

        public string GetHoverText()
        {
            return $"{GetHoverName()}\nKul: {Engine.m_coal:0.#}\n[E] Læg kul i";
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            // A held key would empty the whole stack into the boiler, so only a press counts.
            if (hold)
                return false;

            Inventory inventory = user.GetInventory();
            if (inventory.CountItems(CoalItemName) <= 0)
                return false;

            inventory.RemoveItem(CoalItemName, 1);
            Engine.m_coal += 1f;
            return true;
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            // The boiler is fed through Interact.
            return false;
        }
    }
}
