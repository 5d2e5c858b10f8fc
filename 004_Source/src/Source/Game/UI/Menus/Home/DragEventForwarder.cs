/*
 * Catches begin, drag and end drag events on this object and passes each one unchanged to the
 * assigned MenuView. With no view assigned, the events are dropped.
 */
using SYBEVAN;
using UnityEngine;
using UnityEngine.EventSystems;
using Source.Core.UI;

namespace Source.Game.UI.Menus.Home
{
    /// <summary>
    /// An invisible graphic is required so that UI raycasts can hit this object and deliver drag
    /// events.
    /// </summary>
    [RequireComponent(typeof(EmptyGraphic))]
    public sealed class DragEventForwarder : SYBEVANBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField]
        private MenuView _menuView = null;

        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
        {
            if (_menuView != null)
            {
                _menuView.OnBeginDrag(eventData);
            }
        }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            if (_menuView != null)
            {
                _menuView.OnDrag(eventData);
            }
        }

        void IEndDragHandler.OnEndDrag(PointerEventData eventData)
        {
            if (_menuView != null)
            {
                _menuView.OnEndDrag(eventData);
            }
        }
    }
}
