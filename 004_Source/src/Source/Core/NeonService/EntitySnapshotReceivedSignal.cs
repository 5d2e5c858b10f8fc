using Neon.Core.Entities;
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.NeonService
{
    /// <summary>
    /// Carries an entity with a facade after a snapshot updated it.
    /// </summary>
    public sealed class EntitySnapshotReceivedSignal : Signal<INetworkedEntity> {}
}
