/*
 * Declares a sealed, empty signal type whose payload is one bool value.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Chat {
    public sealed class HideChatMenuSignal : Signal<bool> { }
}
