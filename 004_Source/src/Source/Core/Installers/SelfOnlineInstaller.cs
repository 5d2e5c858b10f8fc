/*
 * Binds SelfOnlineController as a single, NonLazy instance registered under its own concrete type
 * rather than an interface.
 */
using Source.Game.UI.Menus;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;

namespace Source.Core.Installers {
	public sealed class SelfOnlineInstaller : MonoInstaller {
        public override void InstallBindings(IContainer container) {
			container.Bind<SelfOnlineController>().AsSingle<SelfOnlineController>().NonLazy();
        }	
	}
}
