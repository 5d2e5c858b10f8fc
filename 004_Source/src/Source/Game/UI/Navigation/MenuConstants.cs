/*
 * Fixed button indices for the menu: scoreboard is 0, invite-friend is 1 and settings is 2.
 */
namespace Source.Game.UI.Navigation
{
    public static class MenuConstants
    {
        public const int SettingsButtonIndex = 2;
        public const int InviteFriendButtonIndex = 1;
        public const int ScoreboardButtonIndex = 0;
    }
}
