// Stand-in for Unity's RectTransform (the engine is not served by any registry): a transform with anchors, pivot and size; its rect follows the parent's rect as Unity's does, with no layout pass.
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public enum Edge
		{
			Left = 0,
			Right = 1,
			Top = 2,
			Bottom = 3
		}

		[SerializeField] private Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
		[SerializeField] private Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
		[SerializeField] private Vector2 _pivot = new Vector2(0.5f, 0.5f);
		[SerializeField] private Vector2 _sizeDelta = new Vector2(100f, 100f);

		internal RectTransform()
		{
		}

		public Vector2 anchorMin { get => _anchorMin; set => _anchorMin = value; }

		public Vector2 anchorMax { get => _anchorMax; set => _anchorMax = value; }

		public Vector2 pivot { get => _pivot; set => _pivot = value; }

		public Vector2 sizeDelta { get => _sizeDelta; set => _sizeDelta = value; }

		/// <summary>
		/// The pivot's position relative to the point its anchors give it in the parent's rect.
		/// </summary>
		public Vector2 anchoredPosition
		{
			get
			{
				Vector2 reference = AnchorReference();
				return new Vector2(localPosition.x - reference.x, localPosition.y - reference.y);
			}
			set
			{
				Vector2 reference = AnchorReference();
				localPosition = new Vector3(reference.x + value.x, reference.y + value.y, localPosition.z);
			}
		}

		public Vector2 offsetMax
		{
			get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
			set
			{
				Vector2 offset = value - offsetMax;
				sizeDelta += offset;
				anchoredPosition += Vector2.Scale(offset, pivot);
			}
		}

		/// <summary>
		/// The rect in local space: the parent's size between the anchors plus sizeDelta, placed
		/// around the pivot.
		/// </summary>
		public Rect rect
		{
			get
			{
				Vector2 size = Vector2.Scale(ParentSize(), anchorMax - anchorMin) + sizeDelta;
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
			fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
			fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
			fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
			for (int i = 0; i < 4; i++)
			{
				fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
			}
		}

		public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
		{
			int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
			bool end = edge == Edge.Top || edge == Edge.Right;
			float anchorValue = end ? 1f : 0f;

			Vector2 min = anchorMin;
			Vector2 max = anchorMax;
			min[axis] = anchorValue;
			max[axis] = anchorValue;
			anchorMin = min;
			anchorMax = max;

			Vector2 delta = sizeDelta;
			delta[axis] = size;
			sizeDelta = delta;

			Vector2 position = anchoredPosition;
			position[axis] = end ? -inset - size * (1f - pivot[axis]) : inset + size * pivot[axis];
			anchoredPosition = position;
		}

		private Vector2 ParentSize()
		{
			RectTransform parentRect = parent as RectTransform;
			return parentRect != null ? parentRect.rect.size : Vector2.zero;
		}

		private Vector2 AnchorReference()
		{
			RectTransform parentRect = parent as RectTransform;
			if (parentRect == null)
			{
				return Vector2.zero;
			}

			Rect r = parentRect.rect;
			Vector2 anchorPoint = r.min + Vector2.Scale(r.size, anchorMin);
			Vector2 anchorSize = Vector2.Scale(r.size, anchorMax - anchorMin);
			return anchorPoint + Vector2.Scale(anchorSize, pivot);
		}
	}
}
