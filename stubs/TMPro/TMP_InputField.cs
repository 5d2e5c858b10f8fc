// Stand-in for TextMesh Pro's TMP_InputField (not served by any registry): holds its text and invokes its events' listeners.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_InputField : Selectable
	{
		[Serializable]
		public class SubmitEvent : UnityEvent<string>
		{
		}

		[Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		[Serializable]
		public class SelectionEvent : UnityEvent<string>
		{
		}

		[SerializeField] private string m_Text = string.Empty;

		private bool _isFocused;
		private int _caretPosition;

		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

		public SelectionEvent onSelect { get; set; } = new SelectionEvent();

		public SelectionEvent onDeselect { get; set; } = new SelectionEvent();

		public bool shouldHideMobileInput { get; set; }

		public string text
		{
			get => m_Text;
			set
			{
				string newText = value ?? string.Empty;
				if (m_Text == newText)
				{
					return;
				}

				m_Text = newText;
				_caretPosition = Mathf.Min(_caretPosition, m_Text.Length);
				onValueChanged.Invoke(m_Text);
			}
		}

		public void ActivateInputField()
		{
			_isFocused = true;
		}

		/// <summary>
		/// Ends editing: the end-edit listeners get the text when the field had focus.
		/// </summary>
		public void DeactivateInputField(bool clearSelection = false)
		{
			if (!_isFocused)
			{
				return;
			}

			_isFocused = false;
			onEndEdit.Invoke(m_Text);
		}

		/// <summary>
		/// Both flags are ignored and the caret always goes to the start of the whole text, while
		/// TextMesh Pro uses shift to extend the selection.
		/// </summary>
		public void MoveToStartOfLine(bool shift, bool ctrl)
		{
			_caretPosition = 0;
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			onSelect.Invoke(m_Text);
			ActivateInputField();
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			DeactivateInputField();
			onDeselect.Invoke(m_Text);
			base.OnDeselect(eventData);
		}
	}
}
