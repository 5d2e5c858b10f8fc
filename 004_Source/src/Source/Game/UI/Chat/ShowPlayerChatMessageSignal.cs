/*
 * Defines a distinct bool-carrying signal type, so subscribers can tell it apart from others.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Chat {
    public sealed class ShowPlayerChatMessageSignal : Signal<bool> { }
}
