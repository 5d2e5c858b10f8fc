/*
 * Optional real-time server address override. Address and port are kept only when overrideServer
 * is true; otherwise they become empty strings and port 0. As a result, the parameterless
 * constructor yields port 0, not -1.
 */
using System;

namespace Source.Core.Settings
{
    [Serializable]
    public class RealTimeServerSettings
    {
        public RealTimeServerSettings() : this(string.Empty, string.Empty, -1, false)
        {
        }

        public RealTimeServerSettings(string ipv4, string ipv6, int port, bool overrideServer)
        {
            OverrideServer = overrideServer;
            ServerIPv4 = overrideServer ? ipv4 : string.Empty;
            ServerIPV6 = overrideServer ? ipv6 : string.Empty;
            ServerPort = overrideServer ? port : 0;
        }

        public string ServerIPv4 { get; set; }
        public string ServerIPV6 { get; set; }
        public int ServerPort { get; set; }
        public bool OverrideServer { get; set; }
    }
}
