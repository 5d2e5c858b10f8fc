/*
 * Registers five menu and input signal types with BindSelf. It then binds StartScreenContext as a
 * single instance and SceneLoader as the single, NonLazy ISceneLoader.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using Source.Core.Scenes;
using Source.Game.InputDevices;
using Source.Game.UI;
using Source.Game.UI.Menus;
using Source.Game.UI.Signals;

namespace Source.Core.Installers {
	public sealed class SceneLoaderInstaller : MonoInstaller {
		public override void InstallBindings(IContainer container) {
			container.BindSelf<MenuChangedSignal>();
			container.BindSelf<GameplayStartRequestedSignal>();
			container.BindSelf<RequestActiveMenuSignal>();
			container.BindSelf<BackButtonPressedSignal>();
			container.BindSelf<KeyBindPromptActiveSignal>();
			
			container.Bind<StartScreenContext>().AsSingle<StartScreenContext>();
			container.Bind<ISceneLoader>().AsSingle<SceneLoader>().NonLazy();
		}
	}
}
