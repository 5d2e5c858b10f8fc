using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Signals
{
  /// <summary>
  /// Signal for triggering requests to show a players information (such as name, team).
  /// </summary>
  public sealed class ShowPlayerCardSignal : Signal<object>
  {
  }
}
