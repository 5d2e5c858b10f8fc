using Neon.Core.IO;
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.NeonService
{
    /// <summary>
    /// Carries the reader state and the reader positioned on the room's join data.
    /// </summary>
    public sealed class JoinedRoomSignal : Signal<DataReader.ReaderState, DataReader> {}
}
