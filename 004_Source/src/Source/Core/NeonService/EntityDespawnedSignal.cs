using Neon.Core.Entities;
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.NeonService
{
    /// <summary>
    /// Carries an entity the server despawned, with or without a facade.
    /// </summary>
    public sealed class EntityDespawnedSignal : Signal<INetworkedEntity> {}
}
