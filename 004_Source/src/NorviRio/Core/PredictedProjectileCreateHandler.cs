namespace NorviRio.Core
{
	/// <summary>
	/// Raised on the client when a locally predicted projectile is created; alreadyExists is true
	/// when the server's copy arrived first.
	/// </summary>
	public delegate void PredictedProjectileCreateHandler(ProjectileEntity projectile, bool alreadyExists);
}
