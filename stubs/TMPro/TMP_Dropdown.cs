// Stand-in for TextMesh Pro's TMP_Dropdown (not served by any registry): holds its options and value and invokes onValueChanged when it changes.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			public OptionData(string text)
			{
				this.text = text;
			}

			public string text { get; set; }
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int>
		{
		}

		private readonly List<OptionData> _options = new List<OptionData>();
		private int _value;

		public List<OptionData> options => _options;

		public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

		public int value
		{
			get => _value;
			set
			{
				// With no options this stub sets the value to 0 and may fire onValueChanged, where
				// TextMesh Pro in play mode changes nothing.
				int newValue = _options.Count == 0 ? 0 : Mathf.Clamp(value, 0, _options.Count - 1);
				if (_value == newValue)
				{
					return;
				}

				_value = newValue;
				onValueChanged.Invoke(_value);
			}
		}

		public void AddOptions(List<string> options)
		{
			for (int i = 0; i < options.Count; i++)
			{
				_options.Add(new OptionData(options[i]));
			}
		}
	}
}
