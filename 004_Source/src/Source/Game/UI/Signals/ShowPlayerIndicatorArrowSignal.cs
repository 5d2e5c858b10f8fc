using SYBEVAN.DependencyInjection.Signals;
using UnityEngine;

namespace Source.Game.UI.Signals
{
    /// <summary>
    /// Signal for at the top of the screen showing indicator arrow.
    /// </summary>
    public sealed class ShowPlayerIndicatorArrowSignal : Signal<Transform>
  {
  }
}
