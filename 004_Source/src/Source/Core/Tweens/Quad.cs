namespace Source.Core.Tweens
{
	/// <summary>
	/// Follows the square of time. Each method takes (time, start, change, duration) as Easing.EaseMethod does.
	/// </summary>
	public static class Quad
	{
		public static float EaseIn(float time, float start, float change, float duration)
		{
			time /= duration;
			return change * time * time + start;
		}

		public static float EaseOut(float time, float start, float change, float duration)
		{
			time /= duration;
			return -change * time * (time - 2f) + start;
		}

		public static float EaseInOut(float time, float start, float change, float duration)
		{
			time /= duration / 2f;
			if (time < 1f)
			{
				return change / 2f * time * time + start;
			}
			time -= 1f;
			return -change / 2f * (time * (time - 2f) - 1f) + start;
		}
	}
}
