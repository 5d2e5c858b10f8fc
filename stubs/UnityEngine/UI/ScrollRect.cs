// Stand-in for Unity's ScrollRect (the engine is not served by any registry): holds its scroll values; drags move nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[SerializeField] private RectTransform m_Content;
		[SerializeField] private bool m_Horizontal = true;
		[SerializeField] private bool m_Vertical = true;
		[SerializeField] private float m_DecelerationRate = 0.135f;

		private Vector2 _normalizedPosition;

		public RectTransform content { get => m_Content; set => m_Content = value; }

		public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }

		public bool vertical { get => m_Vertical; set => m_Vertical = value; }

		public float decelerationRate { get => m_DecelerationRate; set => m_DecelerationRate = value; }

		public Vector2 velocity { get; set; }

		public float verticalNormalizedPosition
		{
			get => _normalizedPosition.y;
			set => _normalizedPosition.y = Mathf.Clamp01(value);
		}

		/// <summary>
		/// These drag handlers are empty in this stub. Unity's ScrollRect moves the content and
		/// sets velocity while a drag goes on.
		/// </summary>
		public virtual void OnBeginDrag(PointerEventData eventData)
		{
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
		}
	}
}
