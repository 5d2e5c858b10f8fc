using Neon.Core.Entities;
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.NeonService
{
    /// <summary>
    /// Carries the entity whose facade is being removed from the registry.
    /// </summary>
    public sealed class EntityFacadeRemovedSignal : Signal<INetworkedEntity> {}
}
