/*
 * Lists five settings tabs; Gameplay is the zero value.
 */
namespace Source.Game.UI.Menus.Settings
{
    public enum SettingTabType
    {
        Gameplay,
        Controls,
        Audio,
        Stream,
        Account
    }
}
