using Source.Core.WebServices.Data;

namespace NorviRio.Core
{
	/// <summary>
	/// A fired shot in flight.
	/// </summary>
	public interface IProjectile
	{
		Vector2D Velocity { get; }
		Weapon WeaponInfo { get; }
		bool Exploded { get; }
	}
}
