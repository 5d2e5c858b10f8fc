/*
 * Kinds of local notification, including one kept for debugging.
 */
namespace Source.Core.LocalNotifications
{
    public enum LocalNotificationType
    {
        Debug,
        BountyReady,
        NewDirectiveAvailable,
        ReturnToGame
    }
}
