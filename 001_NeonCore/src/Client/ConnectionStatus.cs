namespace Neon.Core.Client
{
    /// <summary>
    /// Where a GameClient's connection stands; the failure values say why a connection ended.
    /// </summary>
    public enum ConnectionStatus
    {
        Disconnected,
        /// <summary>Connecting, or connected and waiting for the server's approval.</summary>
        Connecting,
        /// <summary>Approved by the server.</summary>
        Connected,
        ConnectionDenied,
        ConnectionTimedOut,
        InvalidConnectToken,
        ConnectTokenExpired
    }
}
