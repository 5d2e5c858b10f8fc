/*
 * Declares a disposable, displayable chat controller with open and close events and a settable
 * AllowChat flag.
 */
using System;

namespace Source.Game.UI.Chat
{
    public interface IChatMenuController : IDisplayable, IDisposable
    {
        event UIPressedButtonHandler MenuOpened;
        event UIPressedButtonHandler MenuClosed;
        bool AllowChat { get; set; }
    }
}
