using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Signals
{
  /// <summary>
  /// Signal for updating health.
  /// </summary>
  public class UpdateHealthHUDSignal : Signal<int>
  {
  }
}
