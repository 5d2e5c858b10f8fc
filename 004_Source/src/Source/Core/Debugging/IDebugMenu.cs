/*
 * Contract for a displayable debug menu with a name, a popup flag and a Configure step that
 * receives the panel and canvas parents.
 */
using Source.Game.UI;
using UnityEngine;

namespace Source.Core.Debugging
{
    public interface IDebugMenu : IDisplayable
    {
        string MenuItemName { get; }
        bool Popup { get; }
        void Configure(Transform panelParent, Transform canvasParent);
    }
}
