/*
 * Signal raised with the ProjectileFacade of a destroyed projectile.
 */
using SYBEVAN.DependencyInjection.Signals;
using Source.Game.Objects.Projectiles;

namespace Source.Core.ArmajetClientService
{
	public sealed class ProjectileDestroyedSignal : Signal<ProjectileFacade> { }
}
