// Stand-in for the ProCamera2D camera asset (not served by any registry): its maths helpers.
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
	public static class Utils
	{
		/// <summary>
		/// Width and height the camera sees at the given distance in front of it.
		/// </summary>
		public static Vector2 GetScreenSizeInWorldCoords(Camera gameCamera, float distance)
		{
			float height = gameCamera.orthographic
				? gameCamera.orthographicSize * 2f
				: 2f * distance * Mathf.Tan(gameCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(height * gameCamera.aspect, height);
		}

		public static float Remap(float value, float from1, float to1, float from2, float to2)
		{
			return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
		}

		internal static float Ease(float from, float to, float t, EaseType easeType)
		{
			t = Mathf.Clamp01(t);
			switch (easeType)
			{
				case EaseType.EaseOutQuint:
					t = 1f - Mathf.Pow(1f - t, 5f);
					break;
				default:
					t = t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) / 2f;
					break;
			}
			return Mathf.LerpUnclamped(from, to, t);
		}
	}
}
