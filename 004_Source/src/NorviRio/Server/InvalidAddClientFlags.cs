using System;

namespace NorviRio.Server
{
    /// <summary>
    /// Why a room cannot take a client; None when it can.
    /// </summary>
    [Flags]
    public enum InvalidAddClientFlags
    {
        None = 0,
        RoomFull = 1,
        MarkedForDelete = 2,
        Destroyed = 4,
        Private = 8,
        AlreadyInRoom = 16
    }
}
