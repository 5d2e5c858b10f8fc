/*
 * Delegate type for callbacks that take one AddFriendEntry and return nothing.
 */
namespace Source.Game.UI.OmniMenu
{
    public delegate void AddFriendPressedHandler(AddFriendEntry entry);
}
