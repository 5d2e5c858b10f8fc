/*
 * Signal with a bool and a float; TouchHUDPackage reads them as a primary flag and a fill value.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Gameplay.HUD
{
	public sealed class UpdateWeaponFillSignal : Signal<bool, float>
	{
	}
}
