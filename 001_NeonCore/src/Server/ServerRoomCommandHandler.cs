using System.Collections.Generic;

namespace Neon.Core.Server
{
    /// <summary>
    /// Handles a room command; gets the arguments after the command name.
    /// </summary>
    public delegate void ServerRoomCommandHandler(List<string> args);
}
