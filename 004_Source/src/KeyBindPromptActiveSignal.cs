/*
 * Declares a signal type that carries one bool to its listeners.
 */
using SYBEVAN.DependencyInjection.Signals;

public class KeyBindPromptActiveSignal : Signal<bool>
{
}
