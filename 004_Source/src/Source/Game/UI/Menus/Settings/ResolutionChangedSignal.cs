/*
 * Signal that carries a ResolutionData and a bool and adds no members of its own.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Menus.Settings
{
  public sealed class ResolutionChangedSignal : Signal<ResolutionData, bool>
  {
  }
}
