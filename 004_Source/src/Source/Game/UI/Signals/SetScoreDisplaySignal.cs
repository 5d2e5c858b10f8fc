using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Signals
{
  /// <summary>
  /// Signal for updating the displayed game team scores.
  /// </summary>
  public sealed class SetScoreDisplaySignal : Signal<int, int>
  {
  }
}
