/*
 * Signal type that carries a string together with a Key.
 */
using SYBEVAN.DependencyInjection.Signals;
using Source.Game.InputDevices;

namespace Source.Game.UI.Menus.Settings
{
    public sealed class KeyBindingChangedSignal : Signal<string, Key> {}
}
