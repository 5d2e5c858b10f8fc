/*
 * Acts as a clickable area that draws nothing. As a UI Graphic it can still receive pointer
 * raycasts, but OnPopulateMesh clears the mesh so no vertices are rendered. A click raises
 * OnButtonClicked only while Interactable is true; Awake turns it on.
 */
using Source.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Source.Game.UI
{
    public class SpritelessButton : Graphic, IPointerClickHandler
    {
        #region Events

        public event ButtonClickedEvent OnButtonClicked;

        #endregion // Events


        #region Data Members

        private bool _interactable;

        #endregion // Data Members


        #region Properties

        public bool Interactable
        {
            get { return _interactable; }
            set     { _interactable = value; }
        }

        #endregion // Properties


        #region MonoBehaviour Functions

        protected override void Awake()
        {
            base.Awake();

            _interactable = true;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Clearing the event drops every subscriber, so listeners are no longer referenced
            // once this object is destroyed.
            OnButtonClicked = null;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (_interactable)
            {
                OnButtonClicked?.Invoke();
            }
        }


        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }

        #endregion // MonoBehaviour Functions
    }
}
