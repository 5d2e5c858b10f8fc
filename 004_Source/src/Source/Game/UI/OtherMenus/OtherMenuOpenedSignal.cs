using System;
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.OtherMenus
{
    /// <summary>
    /// Carries the type of the menu OtherMenuSystem has just opened.
    /// </summary>
    public class OtherMenuOpenedSignal : Signal<Type>
    {
    }
}
