using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.NeonService
{
    /// <summary>
    /// Has no payload; fired when the game client has connected to a match server.
    /// </summary>
    public sealed class ConnectedToServerSignal : Signal {}
}
