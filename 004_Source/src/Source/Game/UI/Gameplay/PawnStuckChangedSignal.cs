/*
 * Declares a signal whose listeners receive a ProjectileFacade, an int and a bool.
 */
using SYBEVAN.DependencyInjection.Signals;
using Source.Game.Objects.Projectiles;

namespace Source.Game.UI.Gameplay
{
    public sealed class PawnStuckChangedSignal : Signal<ProjectileFacade, int, bool>
    {

    }


}
