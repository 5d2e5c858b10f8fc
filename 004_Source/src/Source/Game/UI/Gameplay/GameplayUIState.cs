/*
 * Lists gameplay UI states numbered from 0, with None first and RoundOver last at 8.
 */
namespace Source.Game.UI.Gameplay
{
    public enum GameplayUIState
    {
        None,
        Intro,
        Ghosted,
        Spawned,
        SelectLoadout,
        Dead,
        Pending,
        Spectating,
        RoundOver
    }
}
