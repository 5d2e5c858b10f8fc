/*
 * Lists the menu moments an overlay can target, from end-of-round rewards to unlocking a bounty
 * with currency.
 */
namespace Source.Core.FTUE
{
    public enum FTUEOverlayAffecteeStep
    {
        EndRoundRewards,
        OmniMenuStartDecrypting,
        BountyBoxOpen,
        BlueprintCompletion,
        GoToArmory,
        ArmoryMenu,
        SelectNewWeapon,
        EquipNewWeapon,
        GoToHome,
        OmniMenuUnlockWithCurrency
    }
}
