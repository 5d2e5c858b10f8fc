using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Menus
{
    /// <summary>
    /// Tells the navigation to toggle active based on whether the boolean passed is true or
    /// false.
    /// </summary>
    public sealed class NavigationToggleSignal : Signal<bool>
    {
    }
}
