/*
 * Signal that carries a GameplayInputType value to its subscribers.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Gameplay
{
    public sealed class GameplayInputSignal : Signal<GameplayInputType>
    {
    }
}
