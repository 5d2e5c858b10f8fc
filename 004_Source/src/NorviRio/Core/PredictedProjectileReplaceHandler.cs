namespace NorviRio.Core
{
	/// <summary>
	/// Raised on the client when the server's projectile takes the place of the predicted one.
	/// </summary>
	public delegate void PredictedProjectileReplaceHandler(ProjectileEntity oldProjectile, ProjectileEntity newProjectile);
}
