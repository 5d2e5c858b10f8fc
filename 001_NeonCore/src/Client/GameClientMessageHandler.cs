using Neon.Core.IO;

namespace Neon.Core.Client
{
    /// <summary>
    /// Handles a message of one type from the server; the reader starts after the type.
    /// </summary>
    public delegate void GameClientMessageHandler(DataReader reader);
}
