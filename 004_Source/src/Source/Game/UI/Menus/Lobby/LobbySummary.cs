/*
 * Lobby summary panel whose visibility is kept in a flag and applied by turning its GameObject on
 * or off. It also exposes an event that subscribers can listen to for completion.
 */
using Source.Game.UI.Menus;
using UnityEngine;

namespace Source.Game.UI.Menus.Lobby
{
    public sealed class LobbySummary : MonoBehaviour, IDisplayable
    {
        #region Private Fields

        private bool _visible;

        #endregion

        #region Public Properties

        public bool Visible => _visible;

        #endregion

        #region Public Methods

        public delegate void LobbySummaryDoneHandler();

        public event LobbySummaryDoneHandler SummaryDone;

        public void Display(bool show = true)
        {
            // Display() with no argument shows the panel, Display(false) hides it, and Visible
            // reports the last value set here.
            _visible = show;
            gameObject.SetActive(_visible);
        }

        #endregion
    }
}
