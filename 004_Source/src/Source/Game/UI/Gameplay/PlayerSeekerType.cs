/*
 * Invalid is -1, and Num equals 2, the count of real types.
 */
namespace Source.Game.UI.Gameplay
{
    public enum PlayerSeekerType
    {
        Invalid = -1,
        XPCoin = 0,
        BountyIndicator = 1,
        Num,
    }
}
