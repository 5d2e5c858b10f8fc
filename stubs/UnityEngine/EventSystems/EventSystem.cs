// Stand-in for Unity's EventSystem (the engine is not served by any registry): keeps the selection and asks the enabled raycasters.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		private static readonly List<EventSystem> Systems = new List<EventSystem>();

		private GameObject _currentSelected;

		public static EventSystem current
		{
			get => Systems.Count > 0 ? Systems[0] : null;
			set
			{
				if (value != null)
				{
					Systems.Remove(value);
					Systems.Insert(0, value);
				}
			}
		}

		public GameObject currentSelectedGameObject => _currentSelected;

		public void SetSelectedGameObject(GameObject selected)
		{
			if (_currentSelected == selected)
			{
				return;
			}

			var data = new BaseEventData(this);
			if (_currentSelected != null)
			{
				foreach (IDeselectHandler handler in _currentSelected.GetComponents<IDeselectHandler>())
				{
					handler.OnDeselect(data);
				}
			}

			_currentSelected = selected;

			if (_currentSelected != null)
			{
				foreach (ISelectHandler handler in _currentSelected.GetComponents<ISelectHandler>())
				{
					handler.OnSelect(data);
				}
			}
		}

		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			var raycasters = new List<BaseRaycaster>(BaseRaycaster.Active);
			for (int i = 0; i < raycasters.Count; i++)
			{
				BaseRaycaster raycaster = raycasters[i];
				if (raycaster != null && raycaster.IsActive())
				{
					raycaster.Raycast(eventData, raycastResults);
				}
			}

			// Unity's raycast comparer also weighs camera depth, sorting layer, sorting order and
			// distance, but this stub orders hits only by depth, highest first, and then by index.
			raycastResults.Sort((a, b) => b.depth != a.depth ? b.depth.CompareTo(a.depth) : a.index.CompareTo(b.index));
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			Systems.Add(this);
		}

		protected override void OnDisable()
		{
			Systems.Remove(this);
			base.OnDisable();
		}
	}
}
