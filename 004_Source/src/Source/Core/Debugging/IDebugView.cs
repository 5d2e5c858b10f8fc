/*
 * Internal contract for the debug view: register named menu items, show or hide one menu, toggle
 * access and raise a quit event.
 */
using Source.Game.UI;

namespace Source.Core.Debugging
{
    internal interface IDebugView : IDisplayable
    {
        bool Accessible { get; set; }
        event UIPressedButtonHandler QuitButtonPressed;
        void AddMenuItem(string name, DebugMenuItem item);
        void ShowMenu(IDebugMenu menu);
        void HideMenu();
    }
}
