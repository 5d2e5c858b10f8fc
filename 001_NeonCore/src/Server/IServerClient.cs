using System.Net;
using Neon.Core.Entities;
using Neon.Core.Snapshot;

namespace Neon.Core.Server
{
    /// <summary>
    /// A client connected to the game server, as the server and its rooms see it.
    /// </summary>
    public interface IServerClient
    {
        /// <summary>
        /// Raised for each message the reliable endpoint delivers from this client.
        /// </summary>
        event ServerClientMessageHandler OnMessageReceived;

        bool Approved { get; set; }

        /// <summary>
        /// The user data carried in the client's connect token.
        /// </summary>
        byte[] UserData { get; }

        IServerRoom Room { get; set; }

        SequenceNumber LastAckedSnapshotSequence { get; set; }

        WorldSnapshot LastAckedSnapshot { get; }

        uint ClientID { get; set; }

        EndPoint ClientEndpoint { get; }

        EndpointSimulator EndpointSim { get; set; }

        float RTT { get; set; }

        int CongestionControlLevel { get; set; }

        double TimeSinceLastSnapshot { get; set; }

        float PacketLoss { get; }

        void SendPayload(byte[] payload, int size, QoSChannel channel);

        void ReceivePacket(byte[] payload, int size, EndpointSimulator sim);

        void UpdateEndpoint();

        void Disconnect(string reason = null);

        void AddSnapshot(WorldSnapshot snapshot);

        void PushEntityOntoQueue(INetworkedEntity entity, bool startsAtTop);

        void RemoveEntityFromQueue(INetworkedEntity entity);

        void UpdateQueue();

        bool DequeueEntity(out INetworkedEntity entity);
    }
}
