// Small working replacement for Netcode.IO.NET's connect token (the library is not served by NuGet): a token signed with the server's private key.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;

namespace NetcodeIO.NET
{
    /// <summary>
    /// Layout: protocol ID, create and expire times (Unix seconds; expire ulong.MaxValue = never),
    /// sequence, client ID, timeout seconds, server endpoints, 256 bytes of user data, then an
    /// HMAC-SHA256 of all of that keyed with the private key.
    /// </summary>
    internal sealed class ConnectToken
    {
        public const int USER_DATA_BYTES = 256;
        public const int MAC_BYTES = 32;

        public ulong ProtocolID;
        public ulong CreateTimestamp;
        public ulong ExpireTimestamp;
        public ulong Sequence;
        public ulong ClientID;
        public int TimeoutSeconds;
        public IPEndPoint[] ServerEndpoints;
        public byte[] UserData;

        /// <summary>
        /// The signed part of the token as read, and its signature.
        /// </summary>
        private byte[] _body;
        private byte[] _mac;

        public static ulong Now()
        {
            return (ulong)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        public byte[] Write(byte[] privateKey)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(ProtocolID);
                writer.Write(CreateTimestamp);
                writer.Write(ExpireTimestamp);
                writer.Write(Sequence);
                writer.Write(ClientID);
                writer.Write(TimeoutSeconds);
                writer.Write(ServerEndpoints.Length);
                for (int i = 0; i < ServerEndpoints.Length; i++)
                {
                    byte[] address = ServerEndpoints[i].Address.GetAddressBytes();
                    writer.Write((byte)address.Length);
                    writer.Write(address);
                    writer.Write((ushort)ServerEndpoints[i].Port);
                }

                byte[] userData = new byte[USER_DATA_BYTES];
                if (UserData != null)
                    Buffer.BlockCopy(UserData, 0, userData, 0, Math.Min(UserData.Length, USER_DATA_BYTES));
                writer.Write(userData);
                writer.Flush();

                byte[] body = stream.ToArray();
                writer.Write(Sign(body, privateKey));
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads a token without checking it; null when the bytes are not a token.
        /// </summary>
        public static ConnectToken Read(byte[] data, int offset, int length)
        {
            try
            {
                using (var stream = new MemoryStream(data, offset, length))
                using (var reader = new BinaryReader(stream))
                {
                    var token = new ConnectToken();
                    token.ProtocolID = reader.ReadUInt64();
                    token.CreateTimestamp = reader.ReadUInt64();
                    token.ExpireTimestamp = reader.ReadUInt64();
                    token.Sequence = reader.ReadUInt64();
                    token.ClientID = reader.ReadUInt64();
                    token.TimeoutSeconds = reader.ReadInt32();
                    int count = reader.ReadInt32();
                    if (count < 0 || count > 32) { return null; }
                    token.ServerEndpoints = new IPEndPoint[count];
                    for (int i = 0; i < count; i++)
                    {
                        int addressLength = reader.ReadByte();
                        if (addressLength != 4 && addressLength != 16) { return null; }
                        var address = new IPAddress(reader.ReadBytes(addressLength));
                        token.ServerEndpoints[i] = new IPEndPoint(address, reader.ReadUInt16());
                    }
                    token.UserData = reader.ReadBytes(USER_DATA_BYTES);
                    if (token.UserData.Length != USER_DATA_BYTES) { return null; }

                    int bodyLength = (int)stream.Position;
                    token._mac = reader.ReadBytes(MAC_BYTES);
                    if (token._mac.Length != MAC_BYTES || stream.Position != length) { return null; }
                    token._body = new byte[bodyLength];
                    Buffer.BlockCopy(data, offset, token._body, 0, bodyLength);
                    return token;
                }
            }
            catch (EndOfStreamException)
            {
                return null;
            }
        }

        /// <summary>
        /// True when the token was signed with privateKey.
        /// </summary>
        public bool IsSignedWith(byte[] privateKey)
        {
            return CryptographicOperations.FixedTimeEquals(Sign(_body, privateKey), _mac);
        }

        public bool IsExpired(ulong now)
        {
            return ExpireTimestamp != ulong.MaxValue && now >= ExpireTimestamp;
        }

        private static byte[] Sign(byte[] body, byte[] privateKey)
        {
            using (var hmac = new HMACSHA256(privateKey))
                return hmac.ComputeHash(body);
        }
    }
}
