/*
 * Kinds of global notification: kill streaks, pickups, and changes in the state of bounties and
 * bombs.
 */
namespace Source.Game.UI.Gameplay.GlobalNotifications
{
    public enum GlobalNotificationType
    {
        KillStreak,
        KillStreakEnded,
        Pickup,
        BountyAvailable,
        BountyCompleted,
        BountyExpired,
        BountyLeft,
        BombPickedUp,
        BombDropped,
        BombScored,
        BombReset
    }
}
