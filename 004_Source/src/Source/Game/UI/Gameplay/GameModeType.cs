/*
 * Game modes with explicit values 1 to 6; Invalid is 0, the default.
 */
namespace Source.Game.UI.Gameplay
{
    public enum GameModeType
    {
        Invalid = 0,
        Deathmatch = 1,
        TeamDeathmatch = 2,
        CaptureTheNuke = 3,
        Duel = 4,
        FTUE = 5,
        FuelFrenzy = 6,
    }
}
