/*
 * Registers in the dependency container the scene's reachability verifier instance as a singleton,
 * the reload and paused signals bound to themselves, and a single MouseCursor, so that
 * ApplicationService can receive them by injection.
 */
using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.DependencyInjection.Containers;
using Source.Game.UI;
using UnityEngine;
using SYBEVAN.DependencyInjection;

namespace Source.Core.Connectivity
{
	public sealed class ApplicationStateInstaller : MonoInstaller
	{
		[SerializeField] private InternetReachabilityVerifier _verifier;

		public override void InstallBindings( IContainer container )
		{
			container.Bind<InternetReachabilityVerifier>().AsSingle( _verifier );
			container.BindSelf<ApplicationReloadSignal>();
			container.BindSelf<ApplicationPausedSignal>();
			container.Bind<MouseCursor>().AsSingle<MouseCursor>();
		}
	}
}
