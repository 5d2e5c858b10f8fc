using System;

namespace Source.Game.UI.InGameMenu
{
    /// <summary>
    /// The in-match menu's controller; it works through the signals and views it is given.
    /// </summary>
    public interface IInGameMenuController : IDisposable
    {
    }
}
