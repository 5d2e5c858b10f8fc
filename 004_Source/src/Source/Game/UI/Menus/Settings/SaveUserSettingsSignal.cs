/*
 * Parameterless signal that SettingsScrollView fires whenever it is disabled.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Menus.Settings
{
  public sealed class SaveUserSettingsSignal : Signal
  {
  }
}
