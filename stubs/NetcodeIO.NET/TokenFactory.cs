// Small working replacement for Netcode.IO.NET's TokenFactory (the library is not served by NuGet): makes connect tokens signed with the private key.
using System;
using System.Net;

namespace NetcodeIO.NET
{
    public sealed class TokenFactory
    {
        private ulong _protocolID;
        private byte[] _privateKey;

        public TokenFactory(ulong protocolID, byte[] privateKey)
        {
            if (privateKey == null) { throw new ArgumentNullException("privateKey"); }
            _protocolID = protocolID;
            _privateKey = (byte[])privateKey.Clone();
        }

        /// <summary>
        /// A token for clientID to connect to one of addressList. A negative expirySeconds makes a
        /// token that never expires; serverTimeout is how many seconds of silence end the
        /// connection. userData (at most 256 bytes) reaches the server's RemoteClient.UserData.
        /// </summary>
        public byte[] GenerateConnectToken(IPEndPoint[] addressList, int expirySeconds, int serverTimeout, ulong sequence, ulong clientID, byte[] userData)
        {
            if (addressList == null || addressList.Length == 0) { throw new ArgumentException("At least one server address is needed", "addressList"); }
            if (userData != null && userData.Length > ConnectToken.USER_DATA_BYTES) { throw new ArgumentOutOfRangeException("userData", "User data is limited to 256 bytes"); }

            ulong now = ConnectToken.Now();
            var token = new ConnectToken
            {
                ProtocolID = _protocolID,
                CreateTimestamp = now,
                ExpireTimestamp = expirySeconds < 0 ? ulong.MaxValue : now + (ulong)expirySeconds,
                Sequence = sequence,
                ClientID = clientID,
                TimeoutSeconds = serverTimeout,
                ServerEndpoints = addressList,
                UserData = userData
            };
            return token.Write(_privateKey);
        }
    }
}
