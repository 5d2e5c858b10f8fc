using Neon.Core;
using Neon.Core.Entities;
using Neon.Core.IO;
using Source.Core.WebServices.Data;

namespace NorviRio.Core
{
	/// <summary>
	/// Represents a entity that can fire weapons
	/// </summary>
	public interface IAimingEntity : IMoveableEntity, ILogicalEntity, INetworkedEntity
	{
		/// <summary>
		/// Gets the position to create a projectile from and the angle the projectile should travel
		/// at for a given weapon and the current state/position/etc of this entity
		/// </summary>
		/// <param name = "weapon">The weapon being fired</param>
		/// <param name="angle">The angle the projectile should travel</param>
		/// <returns>The position to create the projectile on</returns>
		Vector2D GetShootPos(Weapon weapon, out float angle);

		/// <summary>
		/// Gets the next shot ID that should be used for client side shot logic
		/// </summary>
		/// <returns>A unique shot ID for this entity</returns>
		byte GetNextShotID();
	}
}
