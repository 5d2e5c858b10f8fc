using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.NeonService
{
    /// <summary>
    /// Has no payload; fired when creating or joining a match fails before connecting.
    /// </summary>
    public sealed class ConnectingToGameFailedSignal : Signal {}
}
