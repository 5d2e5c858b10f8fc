// Stand-in for Unity's Dropdown (the engine is not served by any registry): holds its options and value and invokes onValueChanged when it changes.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Dropdown : Selectable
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
				int newValue = _options.Count == 0 ? 0 : Mathf.Clamp(value, 0, _options.Count - 1);
				if (_value == newValue)
				{
					return;
				}

				_value = newValue;
				onValueChanged.Invoke(_value);
			}
		}

		public void AddOptions(List<OptionData> options)
		{
			_options.AddRange(options);
		}
	}
}
