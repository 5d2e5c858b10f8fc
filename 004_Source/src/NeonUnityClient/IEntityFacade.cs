/*
 * Contract for a client object that fronts a networked entity. It says which entity types it
 * supports, takes the entity, and gets spawn, snapshot and despawn callbacks, with the
 * pre-snapshot call seeing both old and new state.
 */
using System;
using Neon.Core.Entities;
using Neon.Core.IO;

namespace NeonUnityClient
{
    public interface IEntityFacade
    {
        bool SupportsEntityType(Type entityType);
        void SetEntity(INetworkedEntity entity);
        void OnEntitySpawned();
        void OnSnapshotReceived();
        void OnPreSnapshotReceived(ISerializable prevState, ISerializable newState);
        void OnEntityDespawned();
    }
}
