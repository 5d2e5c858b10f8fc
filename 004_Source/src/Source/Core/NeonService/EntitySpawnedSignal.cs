using Neon.Core.Entities;
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.NeonService
{
    /// <summary>
    /// Carries an entity the server spawned, after its facade (if any) was made.
    /// </summary>
    public sealed class EntitySpawnedSignal : Signal<INetworkedEntity> {}
}
