/*
 * Signal with a bool and a float; WeaponChargeController sends the primary flag and a 0–1 charge.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Gameplay.HUD
{
	public sealed class WeaponChargeChangedSignal : Signal<bool, float>
	{
	}
}
