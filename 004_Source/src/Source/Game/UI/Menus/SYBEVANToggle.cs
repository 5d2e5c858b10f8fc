/*
 * Tab toggle that shows or hides a linked panel and drives an Animator "Selected" bool. Awake
 * applies the inspector's starting selection and subscribes to the button; OnDestroy unsubscribes.
 * A press doesn't change the selection itself: it raises TabButtonPressed with this toggle, and
 * listeners then call SetSelected, Select or Deselect.
 */
using SYBEVAN;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus
{
    public sealed class SYBEVANToggle : SYBEVANBehaviour
    {
        [SerializeField] private PressedButton _button;
        [SerializeField] private GameObject _panel;
        [SerializeField] private bool _isSelected;
        [SerializeField] private Animator _animator;

        public event TabButtonPressedHandler TabButtonPressed;
        public bool IsSelected => _isSelected;
        public PressedButton Button => _button;

        /// <summary>
        /// Parameter hash worked out once per instance, so SetBool doesn't have to look the name up
        /// each call.
        /// </summary>
        private readonly int SelectedParam = Animator.StringToHash("Selected");

        protected override void Awake()
        {
            base.Awake();
            if (_button != null)
            {
                _button.ButtonPressed += OnTabButtonPressed;
            }
            else
            {
                LogError("Button reference not set! GameObject: {0}", gameObject.name);
            }

            // Runs the inspector value through Select or Deselect so the panel, animator and
            // button match from the start.
            if (_isSelected)
            {
                Select();
            }
            else
            {
                Deselect();
            }
        }

        private void OnEnable()
        {
            // Reapplies the stored selection to the animator each time the object is enabled.
            _animator.SetBool(SelectedParam, IsSelected);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_button != null)
            {
                _button.ButtonPressed -= OnTabButtonPressed;
            }
        }

        public void SetSelected(bool selected)
        {
            if (selected)
            {
                Select();
            }
            else
            {
                Deselect();
            }
        }

        public void Select()
        {
            _isSelected = true;
            _animator.SetBool(SelectedParam, true);

            if (_panel != null)
            {
                _panel.gameObject.SetActive(true);
            }

            // The selected tab's button ignores the pointer and has its state cleared; Deselect
            // turns pointer handling back on.
            _button.IgnorePointer = true;
            _button.ClearState();
        }

        public void Deselect()
        {
            _animator.SetBool(SelectedParam, false);
            _isSelected = false;
            _button.IgnorePointer = false;

            if (_panel != null)
            {
                _panel.gameObject.SetActive(false);
            }
        }

        private void OnTabButtonPressed(PressedButton button)
        {
            // Passes the toggle, not the button, so a listener knows which tab was pressed.
            TabButtonPressed?.Invoke(this);
        }

        public delegate void TabButtonPressedHandler(SYBEVANToggle button);
    }
}
