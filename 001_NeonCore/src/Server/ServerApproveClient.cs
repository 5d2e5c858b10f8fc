namespace Neon.Core.Server
{
    /// <summary>
    /// Lets a handler approve, deny or suspend a connecting client.
    /// </summary>
    public delegate void ServerApproveClient(ServerClientApproval approval);
}
