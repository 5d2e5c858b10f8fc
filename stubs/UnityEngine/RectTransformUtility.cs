// Stand-in for Unity's RectTransformUtility (the engine is not served by any registry): screen-point tests against a rect's world corners.
namespace UnityEngine
{
	public static class RectTransformUtility
	{
		/// <summary>
		/// Whether the screen point falls inside the rect; with no camera (overlay) screen and world
		/// space are the same, otherwise the camera maps the rect's corners to the screen.
		/// </summary>
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			if (rect == null)
			{
				return false;
			}

			var corners = new Vector3[4];
			rect.GetWorldCorners(corners);

			Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
			Vector2 max = new Vector2(float.MinValue, float.MinValue);
			for (int i = 0; i < 4; i++)
			{
				Vector3 point = cam != null ? cam.WorldToScreenPoint(corners[i]) : corners[i];
				min = Vector2.Min(min, point);
				max = Vector2.Max(max, point);
			}

			return screenPoint.x >= min.x && screenPoint.x <= max.x && screenPoint.y >= min.y && screenPoint.y <= max.y;
		}
	}
}
