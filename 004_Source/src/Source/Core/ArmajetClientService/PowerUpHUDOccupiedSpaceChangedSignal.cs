/*
 * Signal raised with a single float value for the power-up HUD.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	public sealed class PowerUpHUDOccupiedSpaceChangedSignal : Signal<float>
	{
		public PowerUpHUDOccupiedSpaceChangedSignal() : base() { }
	}
}
