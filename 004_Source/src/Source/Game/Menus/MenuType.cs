/*
 * Lists menu kinds; None is the zero value, so an unset MenuType reads as None.
 */
namespace Source.Game.Menus
{
    public enum MenuType
    {
        None,
        MessageBox,
        DebugService,
        NavigationBar,
        Chat,
        InGameMenu
    }
}
