namespace Neon.Core.Server
{
    /// <summary>
    /// Raised after each tick of the server's endpoints.
    /// </summary>
    public delegate void ServerEndpointTick();
}
