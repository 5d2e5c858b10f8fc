using Source.Core.ArmajetClientService;
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.Objects.Pawns.Client
{
    /// <summary>
    /// Pawn Animator Enabled Signal.
    /// </summary>
    public sealed class PawnAnimatorEnabledSignal : Signal
    {
        
    }
}
