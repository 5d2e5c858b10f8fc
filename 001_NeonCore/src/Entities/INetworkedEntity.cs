using Neon.Core.IO;
using Neon.Core.Server;

namespace Neon.Core.Entities
{
    /// <summary>
    /// An entity that rooms spawn and send to clients in snapshots.
    /// </summary>
    public interface INetworkedEntity
    {
        /// <summary>
        /// Index of the entity's template in the entity table.
        /// </summary>
        uint SpawnID { get; set; }

        string GUID { get; set; }

        /// <summary>
        /// 0 while the entity is not spawned.
        /// </summary>
        NetworkEntityID NetworkID { get; set; }

        string Name { get; set; }

        bool SilenceDestruction { get; }

        SequenceNumber LastReceivedSnapshot { get; set; }

        INetworkedEntity Clone();

        ISerializable GetState(IServerClient targetClient, bool isInitialState);

        ISerializable CreateState();

        void SetState(ISerializable state, double timestamp);

        void OnSpawn();

        void OnDespawn();

        void OnSilentDespawn();

        bool IsRelevantTo(IServerClient client);

        int GetUpdatePriority(IServerClient client);
    }
}
