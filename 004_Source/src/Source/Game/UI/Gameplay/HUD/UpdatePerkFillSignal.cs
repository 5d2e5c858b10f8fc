/*
 * Signal type that carries a single float value to its registered listeners.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Gameplay.HUD
{
	public sealed class UpdatePerkFillSignal : Signal<float>
	{
	}
}
