namespace NorviRio.Core
{
	/// <summary>
	/// Raised on the client when a locally predicted projectile goes away.
	/// </summary>
	public delegate void PredictedProjectileDestroyHandler(ProjectileEntity projectile);
}
