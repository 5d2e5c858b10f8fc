/*
 * Client-side view of a networked bomb capture point. SetEntity keeps the entity when it is a
 * BombCapturePointEntity. Spawn places the object at the entity's position, and LateUpdate keeps
 * it there each frame, with z left at zero because only x and y are ever written. Before each
 * snapshot the team is compared and the renderer recolored; despawn drops the entity and destroys
 * the object, and Dispose unregisters the facade from the network service.
 */
using System;
using NorviRio.Core;
using NorviRio.Data;
using Neon.Core.IO;
using NeonUnityClient;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.NeonService;
using Source.Core.ArmajetClientService;
using Source.Core.Util;
using UnityEngine;


namespace Source.Game.Objects.Other.Client
{
    public class BombCapturePointFacade : SYBEVANBehaviour, IEntityFacade, IInitialize, IDisposable
    {
        private Vector3 _position;
        private BombCapturePointEntity _entity;
        
        private INeonService _neonService;
        private IArmajetClientService _armajetClientService;
        private CustomColors _customColors;
        
        [SerializeField] private Renderer _renderer;

        [Inject] public INeonService NeonService
        {
            set => _neonService = value;
        }
        
        [Inject] public IArmajetClientService ArmajetClientService
        {
            set => _armajetClientService = value;
        }

        [Inject] public CustomColors CustomColors
        {
            set => _customColors = value;
        }
        
        public void Initialize()
        {
        }

        public void LateUpdate()
        {
            if (_entity != null && _transform != null)
            {
                _position.x = _entity.Position.X;
                _position.y = _entity.Position.Y;

                _transform.position = _position;
            }
        }
        
        public void Dispose()
        {
            if (_entity != null)
            {
                _neonService.UnregisterFacade(_entity);
            }

            _entity = null;
        }

        public void SetEntity(Neon.Core.Entities.INetworkedEntity entity)
        {
            _entity = entity as BombCapturePointEntity;
        }

        public void OnEntitySpawned()
        {
            _position.x = _entity.Position.X;
            _position.y = _entity.Position.Y;

            _transform.position = _position;
        }

        public void OnEntityDespawned()
        {
            _entity = null;
            Destroy(gameObject);
        }

        public void OnPreSnapshotReceived(ISerializable prevState, ISerializable newState)
        {
            var previousData = prevState as BombCapturePointNetState;
            var newData = newState as BombCapturePointNetState;

            // The first snapshot, with no previous state, always colors the point; after that,
            // only a team change does.
            if (prevState == null || previousData.Team != newData.Team)
            {
                UpdateColor((GameTeam)newData.Team);
            }
        }
        
        public void OnSnapshotReceived()
        {
        }
        
        public bool SupportsEntityType(Type entityType)
        {
            // This is an exact type match, so subclasses of the entity type are not accepted.
            return entityType == typeof(BombCapturePointEntity);
        }

        private void UpdateColor(GameTeam team)
        {
            _logger.Log("Changing team to " + team);
            if (_renderer != null)
            {
                // Colors are relative to the viewer: dark grey with no local player,
                // ScoreboardTeam1 when the point's team matches the local player's, and
                // ScoreboardTeam2 for any other team. A local player on Team2 therefore sees a
                // Team2 point in the ScoreboardTeam1 color.
                Color color = _customColors.DarkGrey;
                if (_armajetClientService != null && _armajetClientService.LocalPlayer != null)
                {
                    if (team == _armajetClientService.LocalPlayer.Team)
                    {
                        color = _customColors.ScoreboardTeam1;
                        _logger.Log("Changing to local team");
                    }
                    else
                    {
                        color = _customColors.ScoreboardTeam2;
                        _logger.Log("Changing to remote team");
                    }
                }

                // Renderer.material gives this renderer its own material instance, so other points
                // keep their color.
                _renderer.material.color = color;
            }
        }
    }
}
