/*
 * Shared holder for the friend IDs to invite to a custom room and whether that invite succeeded.
 */
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;
using Source.Game.UI;

namespace Source.Game.UI.InviteFriends
{
    public sealed class CustomGameContext
    {
        public int[] FriendsToInvite
        {
            get; set;
        }

        public bool Invited
        {
            get; set;
        }
    }
}
