using Source.Core.WebServices.Data;

namespace Source.Game.UI.Menus.Armory
{
    /// <summary>
    /// What the armory is choosing for: the slot type, the item picked, the loadout it goes into,
    /// and the weapon the mod screen edits. The armory screens share one instance.
    /// </summary>
    public sealed class ArmoryContext
    {
        public ArmorySelectionType SelectionType { get; set; }

        public int SelectionID { get; set; }

        public LoadoutData Loadout { get; set; }

        public int WeaponID { get; set; }
    }
}
