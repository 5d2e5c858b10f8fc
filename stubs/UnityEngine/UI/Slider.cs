// Stand-in for Unity's Slider (the engine is not served by any registry): holds its clamped value and invokes onValueChanged when it changes.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		[SerializeField] private float m_MinValue;
		[SerializeField] private float m_MaxValue = 1f;
		[SerializeField] protected float m_Value;
		[SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

		public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

		public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, false); } }

		public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, false); } }

		public virtual float value { get => m_Value; set => Set(value, true); }

		protected virtual void Set(float input, bool sendCallback)
		{
			float newValue = Mathf.Clamp(input, minValue, maxValue);

			if (m_Value == newValue)
			{
				return;
			}

			m_Value = newValue;
			if (sendCallback)
			{
				m_OnValueChanged.Invoke(newValue);
			}
		}
	}
}
