/*
 * Binds ICoroutine as a single instance to the CoroutineStarter reference assigned in the
 * Inspector.
 */
using SYBEVAN.DependencyInjection.Containers;
using UnityEngine;

namespace SYBEVAN.DependencyInjection.Installers
{
	public sealed class CoroutineInstaller : MonoInstaller
	{
		[SerializeField]
		private CoroutineStarter _starter;

		public override void InstallBindings(IContainer container)
		{
			container.Bind<ICoroutine>().AsSingle(_starter);
		}
	}
}
