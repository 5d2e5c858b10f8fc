/*
 * Keeps a set of inspector-assigned toggles acting as one single-choice group, and stores the
 * chosen position in _toggleIndex, where -1 means nothing is chosen. Awake subscribes to each
 * toggle's TabButtonPressed. A press then goes to OnTogglePressed, which finds the pressed
 * toggle's position, selects it through SetToggle and raises TogglePressed with the stored index.
 * Select lets other code drive the same state, and -1 clears every toggle through DeselectAll.
 */
using UnityEngine;

namespace Source.Game.UI.Menus
{
    public sealed class SYBEVANToggleGroup : SYBEVAN.SYBEVANBehaviour
    {
        public delegate void TogglePressedHandler(int tabIndex);
        public event TogglePressedHandler TogglePressed;
        /// <summary>
        /// Position of the selected toggle, or -1 after DeselectAll.
        /// </summary>
        public int Index { get { return _toggleIndex; } }
        private int _toggleIndex;

        [SerializeField]
        private SYBEVANToggle[] _toggles;

        protected override void Awake()
        {
            base.Awake();
            for (int i = 0; i < _toggles.Length; i++)
            {
                _toggles[i].TabButtonPressed += OnTogglePressed;
            }
        }

        public void Select(int index)
        {
            if (index == -1)
            {
                DeselectAll();
            }
            else
            {
                _toggleIndex = index;
                SetToggle(index);
            }

        }

        public void DeselectAll()
        {
            _toggleIndex = -1;
            for (int i = 0; i < _toggles.Length; i++)
            {
                _toggles[i].Deselect();
            }
        }

        /// <summary>
        /// Selects the toggle at index and deselects every other one. For an index outside
        /// 0..Length-1 it changes no toggle and only logs an error. For example, with three toggles
        /// index 1 selects toggle 1 and deselects toggles 0 and 2.
        /// </summary>
        private void SetToggle(int index)
        {
            if (index >= 0 && index < _toggles.Length)
            {
                _toggleIndex = index;
                SYBEVANToggle tab = _toggles[index];
                tab.Select();

                // Update all other toggles state
                for (int i = 0; i < _toggles.Length; i++)
                {
                    if (i != index)
                    {
                        _toggles[i].Deselect();
                    }
                }
                return;
            }

            LogError("Index is out of range: " + index);
        }

        private void OnTogglePressed(SYBEVANToggle button)
        {
            int index = -1;
            for (int i = 0; i < _toggles.Length; i++)
            {
                // Matches by reference, and the loop stops at the first match.
                if (_toggles[i] == button)
                {
                    index = i;
                    break;
                }
            }

            SetToggle(index);
            // Raised after SetToggle, so listeners reading Index see the updated value.
            TogglePressed?.Invoke(_toggleIndex);
        }
    }
}
