/*
 * Signal raised with the ProjectileEntity of a predicted projectile that has spawned.
 */
using SYBEVAN.DependencyInjection.Signals;
using NorviRio.Core;

namespace Source.Core.ArmajetClientService
{
	public sealed class PredictedProjectileSpawnedSignal : Signal<ProjectileEntity>
	{
		public PredictedProjectileSpawnedSignal() : base() { }
	}
}
