using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Signals
{
  /// <summary>
  /// Signal for updating the remaining game time.
  /// </summary>
  public sealed class SetRoundClockSignal : Signal<string>
  {
  }
}
