namespace Source.Core.Tweens
{
	/// <summary>
	/// Overshoots slightly past the ends, by the usual 1.70158 factor. Each method takes (time, start, change, duration) as Easing.EaseMethod does.
	/// </summary>
	public static class Back
	{
		public static float EaseIn(float time, float start, float change, float duration)
		{
			const float s = 1.70158f;
			time /= duration;
			return change * time * time * ((s + 1f) * time - s) + start;
		}

		public static float EaseOut(float time, float start, float change, float duration)
		{
			const float s = 1.70158f;
			time = time / duration - 1f;
			return change * (time * time * ((s + 1f) * time + s) + 1f) + start;
		}

		public static float EaseInOut(float time, float start, float change, float duration)
		{
			float s = 1.70158f * 1.525f;
			time /= duration / 2f;
			if (time < 1f)
			{
				return change / 2f * (time * time * ((s + 1f) * time - s)) + start;
			}
			time -= 2f;
			return change / 2f * (time * time * ((s + 1f) * time + s) + 2f) + start;
		}
	}
}
