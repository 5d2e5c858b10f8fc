/*
 * Turns an award kill type into a readable label with one extension method. Any value the switch
 * does not list, including undefined casts, comes back as "Invalid".
 */
namespace NorviRio.Core
{
    public static class AwardKillTypeExtensions
    {
        public static string GetDisplayString(this AwardKillType killType)
        {
            // The empty starting value is never returned, because every branch of the switch,
            // default included, assigns a label.
            string result = string.Empty;
            switch (killType)
            {
                case AwardKillType.Assist:
                    result = "Assist";
                    break;
                case AwardKillType.Savior:
                    result = "Savior";
                    break;
                case AwardKillType.Avenger:
                    result = "Avenger";
                    break;
                case AwardKillType.Suicide:
                    result = "Suicide";
                    break;
                case AwardKillType.SentryDestroyed:
                    // Kinds with two words get a space, so SentryDestroyed is shown as "Sentry
                    // Destroyed" rather than as the raw enum name.
                    result = "Sentry Destroyed";
                    break;
                case AwardKillType.DroneDestroyed:
                    result = "Drone Destroyed";
                    break;
                case AwardKillType.MedalBonus:
                    result = "Medal Bonus";
                    break;
                default:
                    result = "Invalid";
                    break;
            }
            return result;
        }
    }
}
