using Neon.Core.IO;

namespace Neon.Core.Server
{
    /// <summary>
    /// Handles a message of one type from a client; the reader starts after the type.
    /// </summary>
    public delegate void ServerMessageHandler(IServerClient sender, DataReader reader);
}
