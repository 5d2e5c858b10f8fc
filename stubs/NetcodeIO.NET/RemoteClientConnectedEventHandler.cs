// Stand-in for Netcode.IO.NET's event delegate (the library is not served by NuGet): a client connected to the server.
namespace NetcodeIO.NET
{
    public delegate void RemoteClientConnectedEventHandler(RemoteClient client);
}
