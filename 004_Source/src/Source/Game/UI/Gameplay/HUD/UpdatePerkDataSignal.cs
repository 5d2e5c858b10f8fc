/*
 * Signal type that carries a Perk value to its registered listeners.
 */
using SYBEVAN.DependencyInjection.Signals;
using Source.Core.WebServices.Data;

namespace Source.Game.UI.Gameplay.HUD
{
	public sealed class UpdatePerkDataSignal : Signal<Perk>
	{
	}
}
