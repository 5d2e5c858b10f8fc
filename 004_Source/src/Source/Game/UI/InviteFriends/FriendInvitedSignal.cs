/*
 * Signal carrying the ID of a friend whose game invite succeeded.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.InviteFriends
{
    public sealed class FriendInvitedSignal : Signal<int>
    {

    }
}
