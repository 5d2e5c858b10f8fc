using Neon.Core;
using Neon.Core.Entities;
using Neon.Core.IO;
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.NeonService
{
    /// <summary>
    /// Carries an entity with a facade, its previous state and the state a snapshot is about to apply.
    /// </summary>
    public sealed class PreEntitySnapshotReceivedSignal : Signal<INetworkedEntity, ISerializable, ISerializable> {}
}
