namespace NorviRio.Core
{
	/// <summary>
	/// Why a projectile exploded.
	/// </summary>
	public enum ProjectileExplodeCause : byte
	{
		Expired = 0,
		HitStaticGeo = 1,
		HitDamageable = 2,
		StickyExploded = 3,
		Despawn = 4,
	}
}
