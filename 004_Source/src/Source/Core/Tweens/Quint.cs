namespace Source.Core.Tweens
{
	/// <summary>
	/// Follows the fifth power of time. Each method takes (time, start, change, duration) as Easing.EaseMethod does.
	/// </summary>
	public static class Quint
	{
		public static float EaseIn(float time, float start, float change, float duration)
		{
			time /= duration;
			return change * time * time * time * time * time + start;
		}

		public static float EaseOut(float time, float start, float change, float duration)
		{
			time = time / duration - 1f;
			return change * (time * time * time * time * time + 1f) + start;
		}

		public static float EaseInOut(float time, float start, float change, float duration)
		{
			time /= duration / 2f;
			if (time < 1f)
			{
				return change / 2f * time * time * time * time * time + start;
			}
			time -= 2f;
			return change / 2f * (time * time * time * time * time + 2f) + start;
		}
	}
}
