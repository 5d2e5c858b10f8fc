/*
 * Dedicated signal type carrying two float values, bound separately from other signals.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.InputDevices
{
    public sealed class MouseSensitivityChangedSignal : Signal<float, float>
    {
    }
}
