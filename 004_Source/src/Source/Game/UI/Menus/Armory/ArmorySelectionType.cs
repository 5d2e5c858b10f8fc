/*
 * Lists armory selection kinds: two weapon slots, a perk and a pilot.
 */
namespace Source.Game.UI.Menus.Armory
{
    public enum ArmorySelectionType
    {
        PrimaryWeapon,
        SecondaryWeapon,
        Perk,
        Pilot
    }
}
