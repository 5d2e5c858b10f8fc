/*
 * Lists FTUE targets that can be activated, from the player highlight to the bounty box.
 */
namespace Source.Core.FTUE
{
    public enum FTUEActivateeStep
    {
        HighlightPlayer,
        WalkHere,
        FlyHere,
        FuelGauge,
        AmmoCircle,
        PrimaryWeapon,
        SecondaryWeapon,
        Ultimate,
        Enemy,
        BountyBox
    }
}
