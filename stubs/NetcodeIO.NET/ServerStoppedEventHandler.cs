// Stand-in for Netcode.IO.NET's event delegate (the library is not served by NuGet): the server stopped, by Stop or by a socket failure.
namespace NetcodeIO.NET
{
    public delegate void ServerStoppedEventHandler(bool userTriggered);
}
