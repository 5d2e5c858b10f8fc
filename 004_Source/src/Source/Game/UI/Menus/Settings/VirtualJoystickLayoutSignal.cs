/*
 * Declares a signal type that carries a bool for joystick layout.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Menus.Settings
{
    public class VirtualJoystickLayoutSignal : Signal<bool>
    {

    }
}
