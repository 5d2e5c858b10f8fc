using Neon.Core.Entities;
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.NeonService
{
    /// <summary>
    /// Carries a spawned entity once the client has finished setting it up.
    /// </summary>
    public sealed class PostEntitySpawnedSignal : Signal<INetworkedEntity> {}
}
