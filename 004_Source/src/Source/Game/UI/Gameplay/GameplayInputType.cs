/*
 * Lists gameplay input actions; None is the zero default.
 */
namespace Source.Game.UI.Gameplay
{
    public enum GameplayInputType
    {
        None,
        SelectPrimary,
        SelectSecondary,
        ActivatePerk,
    }
}
