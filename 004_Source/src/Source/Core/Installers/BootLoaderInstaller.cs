/*
 * Binds BootLoader as the single, NonLazy IBootLoader, and binds the BootView and VideoPlayer
 * assigned in the inspector as instances that other bound classes can receive.
 */
using UnityEngine;
using UnityEngine.Video;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using Source.Core.Boot;

namespace Source.Core.Installers {
    public sealed class BootLoaderInstaller : MonoInstaller {
		[SerializeField] private BootView _view = null;
		[SerializeField] private VideoPlayer _introVideo = null;

		public override void InstallBindings(IContainer container) {
			container.Bind<IBootLoader>().AsSingle<BootLoader>().NonLazy();

			container.Bind<BootView>().AsSingle<BootView>(_view);
			container.Bind<VideoPlayer>().AsSingle(_introVideo);
		}
	}
}
