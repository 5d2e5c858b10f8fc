/*
 * Controls a local listening service. It can be started with defaults, with a playlist override,
 * or with explicit IPv4 and IPv6 addresses and a port, and it can be stopped. It also hands out
 * connect tokens as byte arrays, and ListenAddress, ListenPort and IsRunning report its state.
 */
using Source.Core.NeonService;
using Source.Core.WebServices.Data;

namespace Source.Core.ArmajetClientService
{
    public interface IArmajetLoopbackService
    {
    	string ListenAddress { get; }
        int ListenPort { get; }
        string ClientIP { get; set; }
        bool IsRunning { get; }

        void Start();
        void Start(Playlist playlistOverride, bool forceOfflineMode = false);
        void Start(string addressv4, string addressv6, int port);
        void Stop();
        /// <summary>
        /// roomID defaults to -1 when the caller gives none.
        /// </summary>
        byte[] GetConnectToken(bool offline, int roomID = -1);
        /// <summary>
        /// timeout defaults to 10 and roomID to -1 when omitted.
        /// </summary>
        byte[] GetConnectToken(string addressv4, string addressv6, int port, int timeout = 10, int roomID = -1);
        byte[] GetConnectToken(string addressV4, string addressV6, int port, CustomGameParameters customGameParams, int timeout = 10);
    }
}
