/*
 * Binds GrayLogLogger as the single ICoreLogger and UnityLogger as the single, NonLazy ISBMLog, so
 * classes resolved from the container log through them.
 */
using UnityEngine;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.Logging;

namespace Source.Core.Installers {
	public sealed class LoggerInstaller : MonoInstaller {
		[SerializeField] private LogLevel _defaultLogLevel;
		
		public override void InstallBindings(IContainer container) {
			container.Bind<ICoreLogger>().AsSingle<GrayLogLogger>();
			container.Bind<ISBMLog>().AsSingle<UnityLogger>().NonLazy();
		}
	}
}
