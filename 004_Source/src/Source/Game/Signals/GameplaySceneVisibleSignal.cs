/*
 * Declares a payload-free dependency-injection signal, sealed so it cannot be subclassed.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.Signals
{
    public sealed class GameplaySceneVisibleSignal : Signal
    {
    }
}
