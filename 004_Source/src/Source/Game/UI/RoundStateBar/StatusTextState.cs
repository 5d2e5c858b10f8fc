/*
 * Which status text the round state bar shows: mode, goal or standing.
 */
namespace Source.Game.UI.RoundStateBar
{
    public enum StatusTextState
    {
        Mode,
        Goal,
        ScoreStanding
    }
}
