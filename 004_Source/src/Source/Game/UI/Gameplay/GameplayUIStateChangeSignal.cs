/*
 * Signal carrying a GameplayUIState value; the installer binds it and passes it to DelayInject.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Gameplay
{
    public sealed class GameplayUIStateChangeSignal : Signal<GameplayUIState>
    {
    }
}
