namespace NorviRio.Core
{
	/// <summary>
	/// Represents a structure for something that sits between
	/// some entity and a projectile that the entity is firing.  This "ammo source"
	/// is responsible for telling the spawner whether or not the entity has ammo
	/// left to fire a projectile.
	/// </summary>
	public interface IAmmoSource
	{
		/// <summary>
		/// Whether or not the entity has ammo left to fire
		/// </summary>
		/// <returns>True when the entity has ammo to fire</returns>
		bool HasAmmo();

		/// <summary>
		/// Should be called one time when a projectile is ready to be fired.
		/// </summary>
		void ConsumeAmmo();
	}
}
