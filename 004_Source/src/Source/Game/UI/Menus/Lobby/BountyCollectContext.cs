/*
 * Carries one HasBountyToAward flag, which is false unless the code that builds it sets it.
 */
namespace Source.Game.UI.Menus.Lobby
{
    public sealed class BountyCollectContext
    {
        public bool HasBountyToAward;

        public BountyCollectContext()
        {

        }
    }
}
