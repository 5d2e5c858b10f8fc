/*
 * Declares a signal that carries an OmniNav value to its listeners.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.OmniMenu
{
    public class NavSelectedSignal : Signal<OmniNav>
    {
    }
}
