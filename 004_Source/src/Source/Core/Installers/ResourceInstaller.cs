/*
 * Sets up the resource-loading services. It loads ResourceSettings from the Resources folder once,
 * binds that instance directly and also passes it to AssetBundleService as a constructor argument,
 * so both use the same settings object. The atlas loader comes from the inspector, and
 * VisualDataService is marked NonLazy.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using Source.Core.AssetBundleServices;
using Source.Core.ResourceServices;
using Source.Game.Data;
using Source.Game.Settings;
using UnityEngine;

namespace Source.Core.Installers {
	public sealed class ResourceInstaller : MonoInstaller {
		[SerializeField] private AtlasLoader _atlasLoader = null;

		private static readonly string ResourceSettingsPath = "Settings/ResourceSettings";

		public override void InstallBindings(IContainer container) {
			// Resources.Load returns null when no asset exists at this path, and that null is then
			// bound and passed on as is.
			var resourceSettings = Resources.Load<ResourceSettings>(ResourceSettingsPath);

			container.Bind<IResourceService>().AsSingle<ResourceService>();
			container.Bind<IAtlasLoader>().AsSingle<AtlasLoader>(_atlasLoader);
			container.Bind<ResourceCache>().AsSingle<ResourceCache>();
			container.Bind<ResourceSettings>().AsSingle<ResourceSettings>(resourceSettings);
			container.Bind<IAssetBundleService>().AsSingle<AssetBundleService>().WithArguments(resourceSettings);
			container.Bind<IVisualDataService>().AsSingle<VisualDataService>().NonLazy();
		}
	}
}
