/*
 * Parameterless signal type that the gameplay UI signal installer registers with the container.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Gameplay
{
    public sealed class GameplayShowLoadoutSignal : Signal
    {
    }
}
