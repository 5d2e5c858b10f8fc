// Stand-in for Netcode.IO.NET's event delegate (the library is not served by NuGet): a client left the server.
namespace NetcodeIO.NET
{
    public delegate void RemoteClientDisconnectedEventHandler(RemoteClient client);
}
