/*
 * A signal type whose payload is a single bool value.
 */
using SYBEVAN.DependencyInjection.Signals;

public class ActivateScoreboardSignal : Signal<bool>
{
}
