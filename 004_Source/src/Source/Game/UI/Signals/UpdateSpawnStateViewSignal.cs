using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Signals
{
    /// <summary>
    /// Signal for triggering the spawn-state vfx.
    /// </summary>
    public sealed class UpdateSpawnStateViewSignal : Signal<bool>
    {
    }
}
