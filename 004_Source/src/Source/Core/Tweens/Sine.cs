using System;

namespace Source.Core.Tweens
{
	/// <summary>
	/// Follows a quarter sine wave. Each method takes (time, start, change, duration) as Easing.EaseMethod does.
	/// </summary>
	public static class Sine
	{
		public static float EaseIn(float time, float start, float change, float duration)
		{
			return -change * (float)Math.Cos(time / duration * (Math.PI / 2)) + change + start;
		}

		public static float EaseOut(float time, float start, float change, float duration)
		{
			return change * (float)Math.Sin(time / duration * (Math.PI / 2)) + start;
		}

		public static float EaseInOut(float time, float start, float change, float duration)
		{
			return -change / 2f * ((float)Math.Cos(Math.PI * time / duration) - 1f) + start;
		}
	}
}
