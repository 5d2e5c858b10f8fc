using SYBEVAN.DependencyInjection.Signals;
using Source.Game.UI.Menus;

namespace Source.Game.UI.Signals
{
  /// <summary>
  /// The payload is transition, screen, animate flag and an untyped extra argument. The overloads
  /// default animate to false and the extra argument to null.
  /// </summary>
  public sealed class RequestActiveMenuSignal : Signal<ScreenTransitionType,
      ScreenId, bool, object>
  {
    /// <summary>
    /// Invoke the signal with the given data.
    /// </summary>
    /// <param name="transitionType">The type of transition to use to get to the screen.</param>
    /// <param name="screenID">The ID of the screen to show.</param>
    public void Fire(ScreenTransitionType transitionType, ScreenId screenID)
    {
      Fire(transitionType, screenID, false, null);
    }

    /// <summary>
    /// Invoke the signal with the given data.
    /// </summary>
    /// <param name="transitionType">The type of transition to use to get to the screen.</param>
    /// <param name="screenID">The ID of the screen to show.</param>
    /// <param name="animate">If the transition should be animated.</param>
    public void Fire(ScreenTransitionType transitionType, ScreenId screenID, bool animate)
    {
      Fire(transitionType, screenID, animate, null);
    }
  }
}
