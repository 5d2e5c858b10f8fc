// Stand-in for Netcode.IO.NET's ClientState (the library is not served by NuGet): the client's connection state.
namespace NetcodeIO.NET
{
    public enum ClientState
    {
        ConnectTokenExpired = -6,
        InvalidConnectToken = -5,
        ConnectionTimedOut = -4,
        ConnectionRequestTimedOut = -2,
        ConnectionDenied = -1,
        Disconnected = 0,
        SendingConnectionRequest = 1,
        Connected = 3
    }
}
