/*
 * Defines a read-only pair of mode name and goal text, and a signal that delivers one such pair.
 */
using SYBEVAN.DependencyInjection.Signals;
using UnityEngine;

namespace Source.Game.UI.Signals
{
  public struct ModeDetails
  {
    private string _modeName;
    private string _goalText;
    /// <summary>
    /// default(ModeDetails) leaves both strings null, since only this constructor sets them.
    /// </summary>
    public ModeDetails(string modeName, string goalText)
    {
      _modeName = modeName;
      _goalText = goalText;
    }

    public string ModeName
    {
      get
      {
        return _modeName;
      }
    }

    public string GoalText
    {
      get
      {
        return _goalText;
      }
    }
  }

  /// <summary>
  /// Signal for a new game's mode name and goal details.
  /// </summary>
  public sealed class SetModeDetailsSignal : Signal<ModeDetails>
  {
  }
}
