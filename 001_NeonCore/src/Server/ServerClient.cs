/*
 * Wraps one netcode.io remote client in a ReliableEndpoint. Outgoing payloads enter through
 * SendPayload, and the endpoint hands finished packets to TransmitPacket. Incoming packets enter
 * through ReceivePacket, either directly or through the simulator queue, and whole messages come
 * back out as OnMessageReceived. UpdateEndpoint must be called regularly, or simulated packets and
 * endpoint upkeep stall. The client also keeps a snapshot buffer and a priority queue of entities
 * waiting to be updated.
 */
using Neon.Core;
using Neon.Core.Entities;
using Neon.Core.IO;
using Neon.Core.Snapshot;
using NetcodeIO.NET;
using ReliableNetcode;
using System;
using Neon.Core.Utils;
using System.Net;
using Neon.Debug;

namespace Neon.Core.Server
{
    public sealed class ServerClient : IServerClient
    {
        private struct EntityDestruction
        {
            public NetworkEntityID EntityID;
            public SequenceNumber SnapshotSequence;
        }

        private SnapshotBuffer _snapshotBuffer;

        private BubblingPriorityQueue<INetworkedEntity> _entityUpdateQueue;

        public event ServerClientMessageHandler OnMessageReceived;

        public bool Approved { get; set; }

        public byte[] UserData
        {
            get
            {
                if (RemoteClient == null) { throw new NullReferenceException("Internal client is null!"); }
                return RemoteClient.UserData;
            }
        }
        public IServerRoom Room { get; set; }

        public SequenceNumber LastAckedSnapshotSequence { get; set; }

        /// <summary>
        /// Looked up in the snapshot buffer on every read, rather than stored.
        /// </summary>
        public WorldSnapshot LastAckedSnapshot { get { return _snapshotBuffer.FindBySequence(LastAckedSnapshotSequence); } }
        public uint ClientID { get; set; }

        public EndPoint ClientEndpoint
        {
            get
            {
                return RemoteClient.RemoteEndpoint;
            }
        }

        internal NetcodeIO.NET.RemoteClient RemoteClient { get; set; }

        internal ReliableEndpoint ReliableEndpoint { get; set; }

        internal NetcodeIO.NET.Server Server { get; set; }

        public EndpointSimulator EndpointSim { get; set; }

        public float RTT { get; set; }

        public int CongestionControlLevel { get; set; }

        public double TimeSinceLastSnapshot { get; set; }

        public float PacketLoss { get { return ReliableEndpoint.PacketLoss; } }

        public ServerClient(RemoteClient remoteClient, NetcodeIO.NET.Server server)
        {
            RemoteClient = remoteClient;
            Server = server;

            _snapshotBuffer = new SnapshotBuffer(64);
            _entityUpdateQueue = new BubblingPriorityQueue<INetworkedEntity>();

            ReliableEndpoint = new ReliableEndpoint();
            // The endpoint's raw packets go to the remote client. Delivered messages raise
            // OnMessageReceived, which GameServer only subscribes to after approval, so messages
            // arriving earlier reach no handler.
            ReliableEndpoint.TransmitCallback = TransmitPacket;
            ReliableEndpoint.ReceiveCallback = ReceiveMessage;
        }

        public void SendPayload(byte[] payload, int size, QoSChannel channel)
        {
            if (payload == null) { throw new ArgumentNullException("payload"); }
            // Size must be between 1 and payload.Length: a 10-byte payload with size 12, or size
            // 0, throws.
            if (payload.Length < size) { throw new ArgumentOutOfRangeException("payload"); }
            if (size <= 0) { throw new ArgumentOutOfRangeException("size"); }
            if (RemoteClient == null) { throw new NullReferenceException("Internal client is null!"); }

            // Cast through byte, so QoSChannel values must line up numerically with QosType
            // values.
            ReliableEndpoint.SendMessage(payload, size, (QosType)(byte)channel);
        }
        
        public void ReceivePacket(byte[] payload, int size, EndpointSimulator sim)
        {
            // GameServer enables the simulator on connect, so its packets normally take the queued
            // branch and only reach the endpoint when UpdateEndpoint pumps the queue.
            if ((sim == null) || (sim.Enabled == false))
            {
                ReliableEndpoint.ReceivePacket(payload, size);
            }
            else
            {
                sim.EnqueueMessage(ReliableEndpoint, payload, size);
            }
        }


        
        public void UpdateEndpoint()
        {
            // GameServer calls this only for clients outside a room; a room is left to tick its
            // own clients.
            ReliableEndpoint.Update();

            if (EndpointSim != null)
                EndpointSim.PumpMessageQueue();
        }

        public void Disconnect(string reason = null)
        {
            Server.Disconnect(RemoteClient, reason);
        }

        
        public void AddSnapshot(WorldSnapshot snapshot)
        {
            _snapshotBuffer.AddSnapshot(snapshot);
        }
        
        public void PushEntityOntoQueue(INetworkedEntity entity, bool startsAtTop)
        {
            if (startsAtTop)
            {
                // Forced to priority 0 with the flag set, skipping the entity's own priority
                // check.
                _entityUpdateQueue.Enqueue(entity, 0, true);
                return;
            }

            // For example, a priority of 5 enqueues the entity at 5, while -1 leaves it out of the
            // queue entirely.
            int priority = entity.GetUpdatePriority(this);
            if (priority == -1) { return; } //Not interested in updating it
            _entityUpdateQueue.Enqueue(entity, priority, false);
        }

        public void RemoveEntityFromQueue(INetworkedEntity entity)
        {
            _entityUpdateQueue.Remove(entity);
        }

        public void UpdateQueue()
        {
            _entityUpdateQueue.UpdateQueue();
        }

        public bool DequeueEntity(out INetworkedEntity entity)
        {
            return _entityUpdateQueue.Dequeue(out entity);
        }

        private void TransmitPacket(byte[] payload, int size)
        {
            RemoteClient.SendPayload(payload, size);
        }

        private void ReceiveMessage(byte[] payload, int size)
        {
            OnMessageReceived?.Invoke(this, payload, size);
        }
    }
}
