using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.NeonService
{
    /// <summary>
    /// Has no payload; fired when the client leaves its room.
    /// </summary>
    public sealed class LeftRoomSignal : Signal {}
}
