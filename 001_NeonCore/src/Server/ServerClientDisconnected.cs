namespace Neon.Core.Server
{
    /// <summary>
    /// Raised when an approved client disconnects.
    /// </summary>
    public delegate void ServerClientDisconnected(IServerClient client);
}
