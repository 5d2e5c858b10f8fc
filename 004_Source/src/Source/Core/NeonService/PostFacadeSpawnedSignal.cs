using Neon.Core.Entities;
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.NeonService
{
    /// <summary>
    /// Carries the entity whose facade has just been spawned and told of it.
    /// </summary>
    public sealed class PostFacadeSpawnedSignal : Signal<INetworkedEntity> {}
}
