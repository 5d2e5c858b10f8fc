/*
 * Scroll list of lobby navigation buttons built on the generic selection scroll view, with a pass
 * that refreshes each button's display.
 */
using Source.Core.UI;

namespace Source.Game.UI.Menus.Lobby
{
    public sealed class LobbyScrollView : SelectionScrollView<LobbyNavigationButton>
    {

        #region Private Methods

        internal void UpdateButtonInteractivity()
        {
            var length = _selectables.Count;
            for (var i = 0; i < length; i++)
            {
                var button = _selectables[i];
                button.ShowButton();
                // After ShowButton, any button that is not active and enabled is deselected, so
                // the selection does not stay on a hidden button.
                if (!button.isActiveAndEnabled)
                {
                    button.Deselect();
                }

            }
        }

        #endregion
    }
}
