using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.CozyBar
{
    /// <summary>
    /// Carries no payload; listeners only learn that the bar was pressed.
    /// </summary>
    public sealed class CozyBarPressedSignal : Signal { }
}
