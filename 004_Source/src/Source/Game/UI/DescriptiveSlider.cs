/*
 * Wraps a Unity Slider with a value label. It re-raises value changes as ValueChanged and raises
 * SliderReleased when the pointer lifts. Every change, whether from dragging or from the Value
 * setter, goes through OnValueChanged, which updates the label's text and opacity before notifying
 * listeners.
 */
using SYBEVAN;
using SYBEVAN.Utility;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Source.Game.UI
{
    public sealed class DescriptiveSlider : SYBEVANBehaviour, IPointerUpHandler
    {
        public delegate void SliderChangeHandler(float value);

        public event SliderChangeHandler ValueChanged;
        public event Action SliderReleased;

        [SerializeField]
        private Slider _slider;
        [SerializeField]
        private TMPro.TextMeshProUGUI _valueText;

        public float Value
        {
            get => _slider.value; 
            set
            {
                _slider.value = value;
                // Called directly so the label and ValueChanged update even when the assigned
                // value matches the current one; in that case the slider raises no change event.
                OnValueChanged(value);
            }
        }

        protected override void Awake()
        {
            base.Awake();

            if (_slider != null)
            {
                _slider.onValueChanged.AddListener(OnValueChanged);
            }
            else
            {
                // Missing references are logged rather than thrown, and Awake continues.
                LogError($"{nameof(_slider)} is not set in the inspector! GameObject: {name}");
            }

            if (_valueText == null)
            {
                LogError($"{nameof(_valueText)} is not set in the inspector! GameObject: {name}");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_slider != null)
            {
                _slider.onValueChanged.RemoveListener(OnValueChanged);
            }
        }

        private void OnValueChanged(float value)
        {
            // The value is truncated toward zero before the lookup; for example, 3.7 shows the
            // string for 3.
            _valueText.text = LUTUtility.GetIntStringFromLUT((int)value);
            // Zero or a negative value draws the label at half opacity, so 0 gives 0.5 and 1 gives
            // full opacity.
            _valueText.alpha = value <= 0 ? 0.5f : 1;
            ValueChanged?.Invoke(value);
        }

        /// <summary>
        /// Unity's OnPointerUp. Invokes SliderReleased.
        /// </summary>
        /// <param name="eventData"></param>
        public void OnPointerUp(PointerEventData eventData)
        {
            SliderReleased?.Invoke();
        }

        internal void SetMinMax(int min, float max)
        {
            _slider.minValue = min;
            _slider.maxValue = max;
        }
    }
}
