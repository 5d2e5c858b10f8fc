// Stand-in for Netcode.IO.NET's event delegate (the library is not served by NuGet): the client's state changed.
namespace NetcodeIO.NET
{
    public delegate void ClientStateChangedHandler(ClientState state);
}
