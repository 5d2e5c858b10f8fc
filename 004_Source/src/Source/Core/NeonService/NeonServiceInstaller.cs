/*
 * Registers the networking layer in the container. It binds a shared projectile depot and pool,
 * then one binding for each connection, room, entity and loopback signal. Next come the optional
 * NeonSettings asset from the inspector, and finally the GameClient and the INeonService
 * implementation.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Factories;
using SYBEVAN.DependencyInjection.Installers;
using Source.Game.Objects.Projectiles;
using Source.Game.Signals;
using Source.Game.UI.Gameplay;
using UnityEngine;

namespace Source.Core.NeonService
{
	public class NeonServiceInstaller : MonoInstaller
	{
		/// <summary>
		/// The asset is assigned in the inspector and may be left empty, which is handled below.
		/// </summary>
		[SerializeField]
		private NeonSettings _neonSettings;
		[SerializeField]
		private int _defaultProjectilePoolSize;

		public override void InstallBindings(IContainer container)
		{
			// The depot interface resolves to a single MonoDepot, and the inspector pool size is
			// passed as its constructor argument.
			container.Bind<IMonoDepot<ProjectileFacade, ProjectileFactory>>().AsSingle<MonoDepot<ProjectileFacade, ProjectileFactory>>().WithArguments(_defaultProjectilePoolSize);
			// ProjectilePool is bound as a single instance of itself.
			container.Bind<ProjectilePool>().AsSingle<ProjectilePool>();

			// Each signal is bound to its own type, so anything injecting, for example,
			// DisconnectedSignal gets it from this container.
			container.BindSelf<PawnStuckChangedSignal>();
			container.BindSelf<ConnectedToServerSignal>();
			container.BindSelf<ConnectionFailedSignal>();
			container.BindSelf<DisconnectedSignal>();
			container.BindSelf<ReconnectingSignal>();
			container.BindSelf<ReconnectedSignal>();
			container.BindSelf<JoinedRoomSignal>();
			container.BindSelf<LeftRoomSignal>();
			container.BindSelf<EntitySpawnedSignal>();
			container.BindSelf<EntityDespawnedSignal>();
			container.BindSelf<EntityFacadeRemovedSignal>();
			container.BindSelf<PostFacadeSpawnedSignal>();
			container.BindSelf<PostEntitySpawnedSignal>();
			container.BindSelf<PreEntitySnapshotReceivedSignal>();
			container.BindSelf<EntitySnapshotReceivedSignal>();
			container.BindSelf<ToggleNetworkMonitorSignal>();
			container.BindSelf<ConnectingToGameFailedSignal>();
			container.BindSelf<ConnectingToGameSignal>();
			container.BindSelf<LoopbackServerShutdownSignal>();

			// When the field is left empty, no NeonSettings binding is made here.
			if (_neonSettings != null)
			{
				container.Bind<NeonSettings>().AsSingle<NeonSettings>(_neonSettings);
			}

			// GameClient is bound as a single instance built with the constructor argument false.
			container.Bind<Neon.Core.Client.GameClient>().AsSingle<Neon.Core.Client.GameClient>().WithArguments(false);
			// INeonService resolves to a single NeonService.
			container.Bind<INeonService>().AsSingle<NeonService>();
		}
	}
}
