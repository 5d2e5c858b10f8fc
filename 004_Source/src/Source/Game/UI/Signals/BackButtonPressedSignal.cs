/*
 * Declares a signal type that carries no payload to listeners.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Signals
{
  public sealed class BackButtonPressedSignal : Signal
  {
  }
}
