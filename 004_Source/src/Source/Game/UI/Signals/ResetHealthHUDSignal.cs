using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Signals
{
  /// <summary>
  /// Signal for resetting the health HUD.
  /// </summary>
  public sealed class ResetHealthHUDSignal : Signal
  {
  }
}
