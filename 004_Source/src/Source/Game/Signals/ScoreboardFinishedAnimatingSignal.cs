/*
 * Declares a signal type that carries no payload to listeners.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.Signals
{
  public sealed class ScoreboardFinishedAnimatingSignal : Signal
  {
  }
}
