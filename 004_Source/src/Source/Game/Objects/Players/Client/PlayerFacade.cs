using System;
using NorviRio.Core;
using Neon.Core.Entities;
using Neon.Core.IO;
using NeonUnityClient;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.NeonService;

namespace Source.Game.Objects.Players.Client
{
    /// <summary>
    /// Client side of a networked player controller: the player behind a pawn, with its team and
    /// ready state as the server last sent them.
    /// </summary>
    public class PlayerFacade : SYBEVANBehaviour, IEntityFacade
    {
        [Inject] public INeonService NeonService { get; set; }

        private BasePlayerController _entity;

        public GameTeam Team => _entity != null ? _entity.Team : GameTeam.None;
        public bool IsOwner => _entity != null && _entity.IsOwner;
        public bool IsReady => _entity != null && _entity.IsReady;

        #region IEntityFacade
        public bool SupportsEntityType(Type entityType)
        {
            return typeof(BasePlayerController).IsAssignableFrom(entityType);
        }

        public void SetEntity(INetworkedEntity entity)
        {
            _entity = entity as BasePlayerController;
        }

        public void OnEntitySpawned()
        {
        }

        public void OnSnapshotReceived()
        {
        }

        public void OnPreSnapshotReceived(ISerializable prevState, ISerializable newState)
        {
        }

        public void OnEntityDespawned()
        {
            _entity = null;
            Destroy(gameObject);
        }
        #endregion

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Destroyed while still bound: the service must stop sending it snapshots.
            if (_entity != null && NeonService != null)
            {
                NeonService.UnregisterFacade(_entity);
            }

            _entity = null;
        }
    }
}
