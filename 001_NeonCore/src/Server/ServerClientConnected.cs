namespace Neon.Core.Server
{
    /// <summary>
    /// Raised when a client has been approved and registered.
    /// </summary>
    public delegate void ServerClientConnected(IServerClient client);
}
