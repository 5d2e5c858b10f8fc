/*
 * A pooled entry in the debug menu. It shows a label and turns a pointer-down on its button into a
 * MenuItemPressed event that carries the item itself. Whoever spawns it calls Configure to set the
 * label and parent it, and subscribers decide what a press does. The button subscription is made
 * in Awake and removed in OnDestroy.
 */
using SYBEVAN.DependencyInjection.Factories;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Core.Debugging
{
    public sealed class DebugMenuItem : MonoPoolable
    {
        public delegate void DebugMenuItemHandler(DebugMenuItem item);

        /// <summary>
        /// Raised with this item on every pointer-down of the button; with no subscribers the press
        /// does nothing.
        /// </summary>
        public event DebugMenuItemHandler MenuItemPressed;

        private string _title;

        public string Name
        {
            get
            {
                return _title;
            }
        }

        [SerializeField]
        private PressedButton _button;

        [SerializeField]
        private TextMeshProUGUI _name;

        protected override void Awake()
        {
            base.Awake();

            if (_button != null)
            {
                _button.PointerDown += OnButtonClicked;
            }
            else
            {
                this.LogError("Button reference not set on GameObject: {0}", this.name);
            }

            if(_name == null)
            {
                this.LogError("Name reference not set on GameObject: {0}", this.name);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_button != null)
            {
                _button.PointerDown -= OnButtonClicked;
            }
        }

        /// <summary>
        /// The title is stored even when the label reference is missing, so Name, which the view's
        /// search filter reads, still matches.
        /// </summary>
        internal void UpdateName(string name)
        {
            if (_name != null)
            {
                _name.text = name;
            }

            _title = name;
        }

        internal void Configure(string name, Transform parent)
        {
            Transform transform = _transform;

            UpdateName(name);

            if (transform != null)
            {
                // Passing false keeps the item's local position, rotation and scale, so it lays
                // out relative to the new parent rather than keeping its world placement.
                transform.SetParent(parent, false);
            }
        }

        private void OnButtonClicked()
        {
            MenuItemPressed?.Invoke(this);
        }
    }
}
