/*
 * Declares a signal type that carries a bool, named for toggling game input.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.InputDevices
{
    public class GameInputToggledSignal : Signal<bool>{}
}
