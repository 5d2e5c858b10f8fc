/*
 * Lists four bounty reward kinds; Badge is the zero value.
 */
namespace Source.Game.UI.Menus.BountyBoxOpen
{
    public enum BountyRewardType
    {
        Badge,
        Mod,
        WeaponBlueprint,
        PerkBlueprint
    }
}
