/*
 * Describes the server surface that rooms and hosts use. It exposes connection events, the client
 * and room lists, message registration and a Begin/End message pair for sending to one client, a
 * list of clients, or with no target given.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Neon.Core.Entities;
using Neon.Core.IO;
using SYBEVAN.Logging;

namespace Neon.Core.Server
{
    /// <summary>
    /// The game server as its rooms and hosts see it.
    /// </summary>
    public interface IGameServer
    {
        /// <summary>
        /// Approval is raised with a ServerClientApproval that handlers settle as pending,
        /// approved, denied or suspended.
        /// </summary>
        event ServerApproveClient OnApproveClient;
        event ServerClientConnected OnClientConnected;
        event ServerClientDisconnected OnClientDisconnected;
        event ServerEndpointTick OnEndpointTick;

        int Port { get; }

        /// <summary>
        /// Read-only views, so callers can enumerate clients and rooms but must go through AddRoom
        /// and RemoveRoom to change them.
        /// </summary>
        ReadOnlyCollection<IServerClient> RemoteClients { get; }

        ReadOnlyCollection<IServerRoom> Rooms { get; }

        EndpointSimulator Simulator { get; }

        bool MonitorTraffic { get; set; }

        EntityTable EntityTable { get; }

        Neon.Debug.IDebugDrawer DebugDrawer { get; set; }

        ISBMLog DebugLogger { get; set; }

        bool EnableVerboseNetcodeLogs { get; set; }

        /// <summary>
        /// The internal Netcode.io server used for connections
        /// </summary>
        NetcodeIO.NET.Server Server { get; }

        void AddMessageListener(ushort messageType, ServerMessageHandler handler);

        void RemoveMessageListener(ushort messageType, ServerMessageHandler handler);

        void DefineMessageName(ushort messageType, string name);

        /// <summary>
        /// The new() constraint means the server constructs the room itself. AddRoom's tickrate and
        /// outputFile mirror IServerRoom.Init, which carries what a constructor cannot.
        /// </summary>
        T AddRoom<T>(int tickrate, ISBMLog logger = null, string outputFile = null) where T : IServerRoom, new();

        void RemoveRoom(IServerRoom room);

        void DrawDebugDisplay();

        void Start();

        void Stop();

        void Suspend();

        /// <summary>
        /// Unlike Suspend, this returns a bool, so a caller can tell whether resuming took effect.
        /// </summary>
        bool Resume();

        /// <summary>
        /// The returned writer is meant to be handed back to one of the EndMessage overloads, which
        /// decide the recipients.
        /// </summary>
        DataWriter BeginMessage(ushort messageType);

        void EndMessage(IServerClient target, DataWriter writer, QoSChannel channel);

        void EndMessage(List<IServerClient> targets, DataWriter writer, QoSChannel channel);

        void EndMessage(DataWriter writer, QoSChannel channel);
    }
}
