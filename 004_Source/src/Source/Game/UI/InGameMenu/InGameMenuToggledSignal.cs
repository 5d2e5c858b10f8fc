/*
 * Bool signal: true when an in-game menu opens, false when it closes.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.InGameMenu
{
    public sealed class InGameMenuToggledSignal : Signal<bool>
    {
    }
}
