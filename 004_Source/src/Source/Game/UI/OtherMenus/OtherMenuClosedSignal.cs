using System;
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.OtherMenus
{
    /// <summary>
    /// Carries the type of the menu OtherMenuSystem has just closed.
    /// </summary>
    public class OtherMenuClosedSignal : Signal<Type>
    {
    }
}
