/*
 * Keeps a group of SelectionButtons in which one pressed button shows as selected. Awake
 * subscribes to ButtonPressed on every listed button, and AddElement subscribes each button added
 * later. A press, or SetSelection by index, goes through HandleButtonSelected, which selects that
 * button, deselects every other listed element and then raises Selected. OnDestroy unsubscribes
 * the listed buttons.
 */
using System.Collections.Generic;
using SYBEVAN;
using Source.Game.UI;
using UnityEngine;

namespace Source.Core.UI
{
	public abstract class SelectionScrollView<T> : SYBEVANBehaviour
	where T : SelectionButton
	{
		#region Member Variables

		/// <summary>
		/// Serialized, and appended to by AddElement. Indices into it are what SetSelection and
		/// GetElementIndex use.
		/// </summary>
		[SerializeField] protected List<T> _selectables;
		[SerializeField] private RectTransform _content;

		/// <summary>
		/// The most recently pressed element. It is null if the pressed button is not a T.
		/// </summary>
		private T _selected;

		public event UIElementHandler<T> Selected;

		#endregion

		#region MonoBehaviour Functions

		protected override void Awake()
		{
			base.Awake();

			if (_selectables != null && _selectables.Count > 0)
			{
				for (int i = 0; i < _selectables.Count; i++)
				{
					T button = _selectables[i];

					if (button != null)
					{
						button.ButtonPressed += OnButtonPointerDown;
					}
					else
					{
						Debug.LogErrorFormat("Invalid element found at Index: {0} GameObject: {1}", i, name);
					}
				}
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (_selectables != null && _selectables.Count > 0)
			{
				for (int i = 0; i < _selectables.Count; i++)
				{
					T button = _selectables[i];

					if (button != null)
					{
						button.ButtonPressed -= OnButtonPointerDown;
					}
				}
			}
		}

		#endregion

		#region Internal Functions

		/// <summary>
		/// Default behaviour calls Select or Deselect. Subclasses can override this to add effects
		/// to either state.
		/// </summary>
		protected virtual void UpdateSelection(T button, bool enabled = true)
		{
			if (enabled)
			{
				button.Select();
			}
			else
			{
				button.Deselect();
			}
		}

		/// <summary>
		/// The Selected delegate is read into a local before any Select or Deselect runs. The
		/// callbacks invoked at the end are therefore the ones subscribed when handling began.
		/// </summary>
		protected void HandleButtonSelected(SelectionButton selectedButton)
		{
			UIElementHandler<T> onSelectedCallback = Selected;

			_selected = selectedButton as T;
			// The new selection is applied before the others are deselected. The loop skips the
			// selected element, so its look is not undone.
			UpdateSelection(_selected);

			if (_selectables != null && _selectables.Count > 0)
			{
				for (int i = 0; i < _selectables.Count; i++)
				{
					T element = _selectables[i];

					if (element != _selected)
					{
						UpdateSelection(element, false);
					}
				}
			}

			if (onSelectedCallback != null)
			{
				onSelectedCallback(_selected);
			}
		}

		#endregion

		#region Public Functions

		/// <summary>
		/// A null list or an index outside 0..Count-1 is ignored. A valid index follows the same
		/// path as a real press, so Selected is raised.
		/// </summary>
		public void SetSelection(int index)
		{
			if (_selectables != null && index >= 0 && index < _selectables.Count)
			{
				T element = _selectables[index];
				OnButtonPointerDown(element);
			}
		}

		/// <summary>
		/// Linear search by equality; returns the first match, or -1 if the button is absent or the
		/// list is empty.
		/// </summary>
		public int GetElementIndex(T button)
		{
			int index = -1;

			if (_selectables != null && _selectables.Count > 0)
			{
				for (int i = 0; i < _selectables.Count; i++)
				{
					if (_selectables[i] == button)
					{
						index = i;
						break;
					}
				}
			}

			return index;
		}

		/// <summary>
		/// SetParent with worldPositionStays false keeps the button's local values instead of
		/// preserving its world placement. The scale is then forced to one. If _selectables is
		/// null, the button is still parented and subscribed but not tracked, so it is never
		/// deselected, found by index or unsubscribed in OnDestroy.
		/// </summary>
		public void AddElement(T button)
		{
			if (button != null)
			{
				Transform buttonTransform = button.transform;
				buttonTransform.SetParent(_content, false);
				button.ButtonPressed += OnButtonPointerDown;
				buttonTransform.localScale = Vector3.one;

				if (_selectables != null)
				{
					_selectables.Add(button);
				}
			}
		}
		#endregion

		#region Event Handlers

		private void OnButtonPointerDown(SelectionButton button)
		{
			HandleButtonSelected(button);
		}

		#endregion

	}
}
