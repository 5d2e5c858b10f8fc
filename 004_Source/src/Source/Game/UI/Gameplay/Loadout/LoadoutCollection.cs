/*
 * Holds the inspector-assigned list of loadout slot views and applies scale, selection, highlight
 * and visibility to all of them together. Selection and highlight are exclusive by index: the
 * matching slot is switched on and every other slot off.
 */
using System.Collections.Generic;
using SYBEVAN;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Loadout
{
    public sealed class LoadoutCollection : SYBEVANBehaviour
    {
        [SerializeField] private List<LoadoutSlotView> _slots;

        public List<LoadoutSlotView> Slots => _slots;

        public void SetElementScale(float scale)
        {
            // Z stays at 1 so only width and height change; e.g. scale 0.8 gives (0.8, 0.8, 1) on
            // every slot.
            var scaleVector = new Vector3(scale, scale, 1f);
            if (_slots != null && _slots.Count > 0)
            {
                for (var i = 0; i < _slots.Count; i++)
                {
                    _slots[i].transform.localScale = scaleVector;
                }
            }
        }

        /// <summary>
        /// An index outside 0..Count-1, such as -1, matches no slot and so clears the selection on
        /// all of them; with three slots and index 1, slot 1 is selected and slots 0 and 2 are
        /// deselected.
        /// </summary>
        public void SetSelected(int index)
        {
            if (_slots != null && _slots.Count > 0)
            {
                for (var i = 0; i < _slots.Count; i++)
                {
                    if (i == index)
                    {
                        _slots[i].SetSelected(true);
                    }
                    else
                    {
                        _slots[i].SetSelected(false);
                    }
                }
            }
        }

        /// <summary>
        /// Same exclusive-by-index rule as SetSelected, applied to the highlight state.
        /// </summary>
        public void SetHighlighted(int index)
        {
            if (_slots != null && _slots.Count > 0)
            {
                for (var i = 0; i < _slots.Count; i++)
                {
                    if (i == index)
                    {
                        _slots[i].SetHighlighted(true);
                    }
                    else
                    {
                        _slots[i].SetHighlighted(false);
                    }
                }
            }
        }

        public void ToggleAllSlots(bool show)
        {
            for (var i = 0; i < _slots.Count; i++)
            {
                _slots[i].ShowLoadoutSlot(show);
            }
        }
    }
}
