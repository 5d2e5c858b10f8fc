namespace Source.Core.Tweens
{
	/// <summary>
	/// Moves at a constant rate; all four forms are the same line. Each method takes (time, start, change, duration) as Easing.EaseMethod does.
	/// </summary>
	public static class Linear
	{
		public static float EaseNone(float time, float start, float change, float duration)
		{
			return change * time / duration + start;
		}

		public static float EaseIn(float time, float start, float change, float duration)
		{
			return change * time / duration + start;
		}

		public static float EaseOut(float time, float start, float change, float duration)
		{
			return change * time / duration + start;
		}

		public static float EaseInOut(float time, float start, float change, float duration)
		{
			return change * time / duration + start;
		}
	}
}
