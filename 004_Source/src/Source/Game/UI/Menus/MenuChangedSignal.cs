/*
 * Signal whose payload is a MenuChangeData value.
 */
using SYBEVAN.DependencyInjection.Signals;
using UnityEngine;

namespace Source.Game.UI.Menus
{
    public sealed class MenuChangedSignal : Signal<MenuChangeData>
    {
        
    }
}
