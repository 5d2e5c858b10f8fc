/*
 * Signal carrying a NavigationEventType, such as the GameBack event the navigation bar fires.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Navigation
{
    public sealed class NavigationBarSignal : Signal<NavigationEventType> { }
}
