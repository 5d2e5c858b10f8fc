/*
 * Typed signal carrying one bool, with no members of its own.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Menus.Settings
{
	public class AdaptiveControllerSignal : Signal<bool>
	{
	}
}
