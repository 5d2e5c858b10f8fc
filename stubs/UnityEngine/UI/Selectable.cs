// Stand-in for Unity's Selectable (the engine is not served by any registry): holds its interactable state and follows pointer and selection events.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		public enum Transition
		{
			None,
			ColorTint,
			SpriteSwap,
			Animation
		}

		protected enum SelectionState
		{
			Normal,
			Highlighted,
			Pressed,
			Selected,
			Disabled
		}

		[SerializeField] private Transition m_Transition = Transition.ColorTint;
		[SerializeField] private Graphic m_TargetGraphic;
		[SerializeField] private bool m_Interactable = true;
		[SerializeField] private SpriteState m_SpriteState;
		[SerializeField] private AnimationTriggers m_AnimationTriggers = new AnimationTriggers();

		private bool _isPointerInside;
		private bool _isPointerDown;
		private bool _hasSelection;

		public Transition transition { get => m_Transition; set => m_Transition = value; }

		public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }

		public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }

		public SpriteState spriteState { get => m_SpriteState; set => m_SpriteState = value; }

		public AnimationTriggers animationTriggers { get => m_AnimationTriggers; set => m_AnimationTriggers = value; }

		public bool interactable
		{
			get => m_Interactable;
			set
			{
				m_Interactable = value;
				DoStateTransition(currentSelectionState, false);
			}
		}

		protected SelectionState currentSelectionState
		{
			get
			{
				if (!IsInteractable())
				{
					return SelectionState.Disabled;
				}

				if (_isPointerDown)
				{
					return SelectionState.Pressed;
				}

				if (_hasSelection)
				{
					return SelectionState.Selected;
				}

				return _isPointerInside ? SelectionState.Highlighted : SelectionState.Normal;
			}
		}

		/// <summary>
		/// Only the interactable flag is read here. Unity's Selectable also returns false when an
		/// enclosing CanvasGroup does not allow interaction.
		/// </summary>
		public virtual bool IsInteractable()
		{
			return m_Interactable;
		}

		public virtual void Select()
		{
			if (EventSystem.current != null)
			{
				EventSystem.current.SetSelectedGameObject(gameObject);
			}
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			_isPointerDown = true;
			DoStateTransition(currentSelectionState, false);
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
			_isPointerDown = false;
			DoStateTransition(currentSelectionState, false);
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			_isPointerInside = true;
			DoStateTransition(currentSelectionState, false);
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
			_isPointerInside = false;
			DoStateTransition(currentSelectionState, false);
		}

		public virtual void OnSelect(BaseEventData eventData)
		{
			_hasSelection = true;
			DoStateTransition(currentSelectionState, false);
		}

		public virtual void OnDeselect(BaseEventData eventData)
		{
			_hasSelection = false;
			DoStateTransition(currentSelectionState, false);
		}

		/// <summary>
		/// This is empty in this stub, so a state change shows nothing. Unity applies the colour
		/// tint, sprite swap or animation trigger that transition selects.
		/// </summary>
		protected virtual void DoStateTransition(SelectionState state, bool instant)
		{
		}

		protected virtual void InstantClearState()
		{
			_isPointerInside = false;
			_isPointerDown = false;
			_hasSelection = false;
			DoStateTransition(currentSelectionState, true);
		}
	}
}
