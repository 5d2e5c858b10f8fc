using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when the local player's pawn ammo changes.
	/// </summary>
	public sealed class PawnAmmoChangedSignal : Signal<bool, float>
	{
		// bool magAmmoOnly, float newAmmo
		public PawnAmmoChangedSignal() : base() { }
	}
}
