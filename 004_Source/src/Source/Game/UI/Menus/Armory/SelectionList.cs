/*
 * Scrollable list of selection entries that opens like an accordion. Add parents an entry under
 * the scroll content and routes its drag events to the ScrollRect. SetSelected toggles one entry
 * and collapses the others, and CenterTo/CenterToItem set the content position so an entry comes
 * into view. The drag handlers maintain the _scrolling flag that SetSelected reads. Centering
 * multiplies by the collapsed child height given to UpdateChildCollpaseSize, so that value must be
 * set first.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using UnityEngine.Events;

namespace Source.Game.UI.Menus.Armory
{
    public sealed class SelectionList : MonoBehaviour
    {
        [SerializeField] private TMP_Text _text;
        [SerializeField] private ScrollRect _scroll;
        [SerializeField] private RectTransform _scrollContent;

        private List<ISelectionEntry> _entries;

        /// <summary>
        /// Built once in Awake so every Add hands entries the same three delegate instances instead
        /// of converting the method groups again.
        /// </summary>
        private Action<PointerEventData> _cacheOnBeginDrag;
        private Action<PointerEventData> _cacheOnDrag;
        private Action<PointerEventData> _cacheOnEndDrag;
        private bool _scrolling;

        private float _childCollapseSize = 0;

        public bool CanScroll 
        {
            get
            {
                return _scroll.vertical;
            }
            set
            {
                _scroll.vertical = value;
            }
        }

        private void Awake()
        {
            _entries = new List<ISelectionEntry>();

            _cacheOnBeginDrag = OnBeginDrag;
            _cacheOnDrag = OnDrag;
            _cacheOnEndDrag = OnEndDrag;
        }

        private void OnDestroy()
        {
            Clear();

            _cacheOnBeginDrag = null;
            _cacheOnDrag = null;
            _cacheOnEndDrag = null;
        }
        
        public void SetLoadoutText(string text)
        {
            _text.text = text;
        }

        public void Add(ISelectionEntry entry)
        {
            entry.RectTransform.SetParent(_scrollContent, false);

            entry.HookScrollDrag(_cacheOnBeginDrag, _cacheOnDrag, _cacheOnEndDrag);

            _entries.Add(entry);
        }

        /// <summary>
        /// Only forgets the entries: their transforms stay under the scroll content, but
        /// SetSelected and Hide no longer reach them.
        /// </summary>
        public void Clear()
        {
            _entries.Clear();
        }

        public void UpdateChildCollpaseSize(float size)
        {
            _childCollapseSize = size;
        }

        public void CenterTo(ISelectionEntry entry, bool forcedOpen = false)
        {
            if (!forcedOpen)
            {
               StartCoroutine(InternalCenterTo(entry, forcedOpen));
            }
            else
            {
                CenterToItem(entry.RectTransform, forcedOpen);
            }
        }

        public void CenterToItem(RectTransform entry, bool forcedOpen = false)
        {
            if (entry == null || _scrollContent == null)
            {
                return;
            }

            int siblingIndex = entry.GetSiblingIndex();

            int index = siblingIndex;

            if (!forcedOpen)
            {
                // With collapse size 100, sibling 5 of 10 children and height 200: not forced
                // gives index 3, so 300 + 100 = 400; forced keeps index 5 for 600; sibling 1
                // clamps to index 0 and gets no half-height offset, so y is 0.
                index = siblingIndex - 2 > 0 ? siblingIndex - 2 : 0;
            }

            var scrollSpace = _childCollapseSize * index;

            // The half-height offset is skipped when the index is 0 and for the last child.
            float lastCollapseOffset = index > 0 && siblingIndex < _scrollContent.childCount - 1 ? entry.rect.height / 2 : 0;

            float yPosition = scrollSpace + lastCollapseOffset;
            _scrollContent.anchoredPosition = new Vector2(_scrollContent.anchoredPosition.x, yPosition);
        }


        private IEnumerator InternalCenterTo(ISelectionEntry entry, bool forcedOpen = false)
        {

            if (entry != null)
            {
                entry.ForceMaximized();
            }

            // Waits one frame so the forced maximize can change the layout before the entry's
            // position is measured.
            yield return null;

            CenterToItem(entry.RectTransform, forcedOpen);
        }

        public void SetSelected(ISelectionEntry selectedEntry)
        {
            // && binds tighter than ||, so this returns for a null entry, or for an entry that
            // reports dragging while the list itself is not scrolling.
            if (selectedEntry == null || selectedEntry.Dragging && !_scrolling)
            {
                return;
            }

            // An open entry just closes; opening one closes every other listed entry that reports
            // maximized.
            if (selectedEntry.IsMaximized)
            {
                selectedEntry.SetMaximized(false);
            }
            else
            {
                selectedEntry.SetMaximized(true);

                for (int i = 0; i < _entries.Count; i++)
                {
                    var entry = _entries[i];
                    if (entry != selectedEntry && entry.IsMaximized)
                    {
                        entry.SetMaximized(false);
                    }
                }
            }
        }

        public void Hide()
        {
            for (int i = 0; i < _entries.Count; i++)
            {
                _entries[i].SetMaximized(false);
            }
        }

        private void OnBeginDrag(PointerEventData eventData)
        {
            _scrolling = true;
            _scroll.OnBeginDrag(eventData);
        }

        private void OnDrag(PointerEventData eventData)
        {
            _scroll.OnDrag(eventData);
        }

        private void OnEndDrag(PointerEventData eventData)
        {
            _scrolling = false;
            _scroll.OnEndDrag(eventData);
        }
    }
}
