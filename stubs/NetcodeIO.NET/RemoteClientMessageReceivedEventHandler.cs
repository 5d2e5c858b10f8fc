// Stand-in for Netcode.IO.NET's event delegate (the library is not served by NuGet): a payload arrived from a client.
namespace NetcodeIO.NET
{
    public delegate void RemoteClientMessageReceivedEventHandler(RemoteClient sender, byte[] payload, int payloadSize);
}
