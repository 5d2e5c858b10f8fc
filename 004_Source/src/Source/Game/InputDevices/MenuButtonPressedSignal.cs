/*
 * Dedicated signal type with one bool payload, bound separately from other signals.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.InputDevices
{
    public sealed class MenuButtonPressedSignal : Signal<bool>
    {
    }
}
