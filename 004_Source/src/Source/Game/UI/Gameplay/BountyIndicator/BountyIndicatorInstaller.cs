/*
 * Binds one shared BountyIndicatorFactory, built from the serialized PlayerSeeker prefab with an
 * initial size of 1.
 */
using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.DependencyInjection.Containers;
using UnityEngine;

namespace Source.Game.UI.Gameplay.BountyIndicator
{
	public sealed class BountyIndicatorInstaller : MonoInstaller
	{
		private const int PoolSize = 1;

		[SerializeField] private PlayerSeeker _bountyIndicatorPrefab;

		public override void InstallBindings(IContainer container) =>
			container.Bind<BountyIndicatorFactory>()
				.AsSingle<BountyIndicatorFactory>()
				.WithArguments(_bountyIndicatorPrefab, PoolSize);
	}
}
