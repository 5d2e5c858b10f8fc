// Small working replacement for Netcode.IO.NET's packet kinds (the library is not served by NuGet): first byte of every datagram.
namespace NetcodeIO.NET
{
    internal enum PacketType : byte
    {
        ConnectionRequest = 0,
        ConnectionAccepted = 1,
        ConnectionDenied = 2,
        Payload = 3,
        Disconnect = 4,
        KeepAlive = 5
    }
}
