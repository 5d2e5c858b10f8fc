/*
 * Binds PickupVisualService to itself as NonLazy, so the container builds it eagerly instead of
 * waiting for a request.
 */
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using Source.Game.Objects.Pickups;

namespace Source.Core.ArmajetClientService
{
	public class PickupVisualServiceInstaller : MonoInstaller
	{
		public override void InstallBindings(IContainer container)
		{
			container.BindSelf<PickupVisualService>().NonLazy();
		}
	}
}
