namespace Neon.Core.Server
{
    /// <summary>
    /// Handles a whole message delivered by a client's reliable endpoint.
    /// </summary>
    public delegate void ServerClientMessageHandler(IServerClient sender, byte[] payload, int size);
}
