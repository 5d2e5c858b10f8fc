/*
 * Declares an armory selection entry that also takes Unity drag events through the three
 * EventSystems drag handler interfaces. HookScrollDrag takes three PointerEventData callbacks that
 * match begin drag, drag and end drag.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Source.Game.UI.Menus.Armory
{
    public interface ISelectionEntry : 
        IDragHandler, 
        IBeginDragHandler, 
        IEndDragHandler
    {
        RectTransform RectTransform { get; }
        bool IsMaximized { get; }
        bool Dragging { get; }
		
        void SetMaximized(bool maximized);
		void ForceMaximized();
		void HookScrollDrag(Action<PointerEventData> cacheOnBeginDrag, Action<PointerEventData> cacheOnDrag, Action<PointerEventData> cacheOnEndDrag);
    }
}
