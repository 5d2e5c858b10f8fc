using NorviRio.Core;
using Source.Game.Objects.Pawns.Client;
using UnityEngine;

namespace Source.Core.Util
{
    /// <summary>
    /// Formatting and colour helpers the screens share.
    /// </summary>
    public static class UIUtilities
    {
        /// <summary>
        /// A duration in seconds in its two largest units, for example "2d 5h", "3h 10m", "4m 05s"
        /// or "9s". Negative durations show as "0s".
        /// </summary>
        public static string ToDisplayTime(this int seconds)
        {
            if (seconds < 0)
            {
                seconds = 0;
            }

            int days = seconds / 86400;
            int hours = (seconds % 86400) / 3600;
            int minutes = (seconds % 3600) / 60;
            int secs = seconds % 60;

            if (days > 0)
            {
                return $"{days}d {hours}h";
            }

            if (hours > 0)
            {
                return $"{hours}h {minutes}m";
            }

            if (minutes > 0)
            {
                return $"{minutes}m {secs:D2}s";
            }

            return $"{secs}s";
        }

        /// <summary>
        /// The alias text colour of a player as the local player sees it: their own, a team mate's
        /// or an enemy's.
        /// </summary>
        public static Color GetPlayerTextColor(PawnFacade localPlayer, CustomColors customColors, BasePlayerController player)
        {
            if (player.IsOwner)
            {
                return customColors.LocalPlayerAlias.Text;
            }

            bool friendly = localPlayer != null && player.CompareTeam(localPlayer.Team);
            return friendly ? customColors.FriendlyAlias.Text : customColors.EnemyAlias.Text;
        }
    }
}
