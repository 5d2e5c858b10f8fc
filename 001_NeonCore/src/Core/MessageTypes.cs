namespace Neon.Core
{
    /// <summary>
    /// Message types the netcode engine itself sends; game messages start above these.
    /// </summary>
    public enum MessageTypes : ushort
    {
        /// <summary>Server to client: the client was approved; carries its client ID.</summary>
        ClientApproved = 0,
        /// <summary>Server to client: joined a room; carries the room time and a full snapshot.</summary>
        ClientJoinedRoom = 1,
        /// <summary>Server to client: left the room.</summary>
        ClientLeftRoom = 2,
        /// <summary>Server to client: a world snapshot.</summary>
        Snapshot = 3,
        /// <summary>Client to server: acknowledges the newest snapshot received.</summary>
        SnapshotAck = 4,
        /// <summary>Both ways: the server clock, answered by the client with the same value and its own.</summary>
        Ping = 6,
        /// <summary>Server to client: the client's own ping time, sent back.</summary>
        PingResponse = 7,
    }
}
