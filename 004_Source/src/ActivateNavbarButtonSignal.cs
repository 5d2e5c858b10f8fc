/*
 * Declares a dependency-injection signal whose payload is a single int.
 */
using SYBEVAN.DependencyInjection.Signals;

public class ActivateNavbarButtonSignal : Signal<int>
{
	
}
