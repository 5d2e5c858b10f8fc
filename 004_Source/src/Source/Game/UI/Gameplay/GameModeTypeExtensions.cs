/*
 * Maps a game mode's Key string to the GameModeType enum and groups the two deathmatch variants;
 * GameModeUIController uses this mapping to choose which mode UI to build.
 */
using Source.Core.WebServices.Data;

namespace Source.Game.UI.Gameplay
{
    public static class GameModeTypeExtensions
    {
        public static GameModeType ToGameModeType(this GameMode gameMode)
        {
            if (gameMode == null)
            {
                return GameModeType.Invalid;
            }

            // Matching is exact and case-sensitive: "tdm" or " TDM" falls to the default case and
            // returns Invalid.
            switch (gameMode.Key)
            {
                case "DM": return GameModeType.Deathmatch;
                case "TDM": return GameModeType.TeamDeathmatch;
                case "FF": return GameModeType.FuelFrenzy;
                case "CTN": return GameModeType.CaptureTheNuke;
                case "DUEL": return GameModeType.Duel;
                case "FTUE": return GameModeType.FTUE;
                default: return GameModeType.Invalid;
            }
        }

        public static bool IsDeathmatch(this GameModeType type)
        {
            // CaptureTheNuke, Duel and FTUE return false here, even though GameModeUIController
            // sets them up like team deathmatch.
            return type == GameModeType.Deathmatch || type == GameModeType.TeamDeathmatch;
        }
    }
}
