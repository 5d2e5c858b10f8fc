using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.NeonService
{
    /// <summary>
    /// Carries the game mode ID and map ID of the match being connected to.
    /// </summary>
    public sealed class ConnectingToGameSignal : Signal<int, int> {}
}
