/*
 * Binds the storage and cache services: Pathing, PlayerCache as IPlayerCache, StorageService as
 * IStorageService with two folder paths, and RemoteCache. It then registers AlertService and four
 * update signal types with BindSelf.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.IO;
using Source.Game.Installers;
using SYBEVAN.WebServices;
using Source.Core.Caches;
using Source.Core.StorageServices;
using UnityEngine;
using SYBEVAN.Logging;
using Source.Core.WebServices;

namespace Source.Core.Installers {
	public sealed class StorageInstaller : MonoInstaller {
		public override void InstallBindings(IContainer container) {
			// The player cache writes inventory updates through the paths this resolves.
			container.Bind<Pathing>().AsSingle<Pathing>();
			container.Bind<IPlayerCache>().AsSingle<PlayerCache>();
			// The root folder comes from FilePaths and the second path is Unity's data folder,
			// passed to the constructor in that order.
			container.Bind<IStorageService>().AsSingle<StorageService>()
				.WithArguments(FilePaths.GetGameRootFolder(), Application.dataPath);
			container.Bind<RemoteCache>().AsSingle<RemoteCache>();
			container.BindSelf<CurrencyUpdatedSignal>();
			container.BindSelf<WeaponUnlockedSignal>();
			container.BindSelf<PerkUnlockedSignal>();
			container.BindSelf<AlertService>();
			container.BindSelf<NameChangedSignal>();
		}
	}
}
