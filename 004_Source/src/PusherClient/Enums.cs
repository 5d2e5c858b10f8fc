/*
 * Enumerations for channel kinds, connection states and error codes. Each ErrorCodes member has an
 * explicit number, so an integer code can be cast straight to it.
 */
namespace PusherClient
{
    public enum ChannelTypes
    {
        Public,
        Private,
        Presence
    }

    public enum ConnectionState
    {
        Initialized,
        Connecting,
        Connected,
        Unavailable,
        Failed,
        Disconnected,
    }

    public enum ErrorCodes
    {
        /// <summary>
        /// Unkown keeps its spelling here, and its value 0000 is simply zero.
        /// </summary>
        Unkown = 0000,
        MustConnectOverSSL = 4000,
        ApplicationDoesNotExist = 4001,
        ApplicationDisabled = 4003,
        ApplicationOverConnectionQuota = 4004,
        PathNotFound = 4005,
        ClientOverRateLimit = 4301,
        ConnectionFailed = 5000,
        ChannelAuthorizerNotSet = 5001,
        NotConnected = 5002,
        SubscriptionError = 5003
    }
}
