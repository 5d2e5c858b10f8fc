namespace NorviRio.Core
{
	/// <summary>
	/// Bit masks of collision groups. A collider in group n is tested when bit n of the mask is set.
	/// </summary>
	public static class CollisionGroupMask
	{
		public const int All = -1;

		/// <summary>
		/// Geometry that blocks movement but lets projectiles through (group 16).
		/// </summary>
		public const int Projectile = 1 << 16;
	}
}
