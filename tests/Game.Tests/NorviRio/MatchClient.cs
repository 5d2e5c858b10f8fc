/*
 * Stands in for a connected client inside a MatchRoom. It carries an ID, starts approved, and does
 * nothing on send, snapshot and queue calls, so the room's own log of sent messages is the only
 * record. Disconnect leaves the room through RemoveClient, which clears Room.
 */
using System.Net;
using Neon.Core;
using Neon.Core.Entities;
using Neon.Core.Server;
using Neon.Core.Snapshot;

namespace Game.Tests.NorviRio
{
    /// <summary>
    /// A client connected to a MatchRoom. The room records what it is sent, so the client itself
    /// carries only its identity.
    /// </summary>
    internal sealed class MatchClient : IServerClient
    {
        public MatchClient(uint clientID)
        {
            ClientID = clientID;
            Approved = true;
        }

#pragma warning disable 67
        public event ServerClientMessageHandler OnMessageReceived;
#pragma warning restore 67
        public bool Approved { get; set; }
        public byte[] UserData { get { return null; } }
        public IServerRoom Room { get; set; }
        public SequenceNumber LastAckedSnapshotSequence { get; set; }
        public WorldSnapshot LastAckedSnapshot { get { return null; } }
        public uint ClientID { get; set; }
        /// <summary>
        /// Each read returns a new loopback endpoint on port 0.
        /// </summary>
        public EndPoint ClientEndpoint { get { return new IPEndPoint(IPAddress.Loopback, 0); } }
        public EndpointSimulator EndpointSim { get; set; }
        public float RTT { get; set; }
        public int CongestionControlLevel { get; set; }
        public double TimeSinceLastSnapshot { get; set; }
        public float PacketLoss { get { return 0f; } }

        public void SendPayload(byte[] payload, int size, QoSChannel channel) { }
        public void ReceivePacket(byte[] payload, int size, EndpointSimulator sim) { }
        public void UpdateEndpoint() { }
        /// <summary>
        /// Room stays null until a room's AddClient sets it and becomes null again after
        /// RemoveClient, so a second Disconnect does nothing.
        /// </summary>
        public void Disconnect(string reason = null) { Room?.RemoveClient(this); }
        public void AddSnapshot(WorldSnapshot snapshot) { }
        public void PushEntityOntoQueue(INetworkedEntity entity, bool startsAtTop) { }
        public void RemoveEntityFromQueue(INetworkedEntity entity) { }
        public void UpdateQueue() { }

        /// <summary>
        /// Always reports an empty queue, so a caller draining it stops at once.
        /// </summary>
        public bool DequeueEntity(out INetworkedEntity entity)
        {
            entity = null;
            return false;
        }
    }
}
