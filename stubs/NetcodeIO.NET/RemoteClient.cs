// Small working replacement for Netcode.IO.NET's RemoteClient (the library is not served by NuGet): a client connected to a Server.
using System;
using System.Net;

namespace NetcodeIO.NET
{
    public sealed class RemoteClient
    {
        private Server _server;

        internal RemoteClient(Server server, ulong clientID, int clientIndex, EndPoint remoteEndpoint, byte[] userData, int timeoutSeconds)
        {
            _server = server;
            ClientID = clientID;
            ClientIndex = clientIndex;
            RemoteEndpoint = remoteEndpoint;
            UserData = userData;
            TimeoutSeconds = timeoutSeconds;
        }

        /// <summary>
        /// The client ID from the connect token.
        /// </summary>
        public ulong ClientID { get; private set; }

        /// <summary>
        /// The server slot the client occupies, 0 to maxSlots - 1.
        /// </summary>
        public int ClientIndex { get; private set; }

        public EndPoint RemoteEndpoint { get; private set; }

        /// <summary>
        /// The 256 bytes of user data from the connect token.
        /// </summary>
        public byte[] UserData { get; private set; }

        internal int TimeoutSeconds { get; private set; }

        internal double LastReceiveTime { get; set; }

        internal double LastSendTime { get; set; }

        internal bool Connected { get; set; }

        /// <summary>
        /// Sends the first payloadSize bytes of payload to the client in one datagram.
        /// </summary>
        public void SendPayload(byte[] payload, int payloadSize)
        {
            if (payload == null) { throw new ArgumentNullException("payload"); }
            if (payloadSize < 0 || payloadSize > payload.Length) { throw new ArgumentOutOfRangeException("payloadSize"); }
            _server.SendPayload(this, payload, payloadSize);
        }
    }
}
