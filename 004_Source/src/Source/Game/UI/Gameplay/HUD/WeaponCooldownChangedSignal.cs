/*
 * Signal with a bool and a float; WeaponChargeController sends 1 for both bool values whenever a
 * pawn is created.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Gameplay.HUD
{
	public sealed class WeaponCooldownChangedSignal : Signal<bool, float>
	{
	}
}
