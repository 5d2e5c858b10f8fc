// Stand-in for Netcode.IO.NET's event delegate (the library is not served by NuGet): a payload arrived from the server.
namespace NetcodeIO.NET
{
    public delegate void ClientMessageReceivedHandler(byte[] payload, int payloadSize);
}
