/*
 * Gives exponential easings built on 2^(10·(t−1)) and its mirror. Each method checks the end its
 * formula cannot reach exactly and returns that value instead.
 */
using System;

namespace Source.Core.Tweens
{
	/// <summary>
	/// Follows a power of two. Each method takes (time, start, change, duration) as Easing.EaseMethod does.
	/// </summary>
	public static class Expo
	{
		public static float EaseIn(float time, float start, float change, float duration)
		{
			// At time 0 the formula would give start + change/1024, so start is returned instead.
			return time == 0f ? start : change * (float)Math.Pow(2, 10 * (time / duration - 1)) + start;
		}

		public static float EaseOut(float time, float start, float change, float duration)
		{
			return time == duration ? start + change : change * (-(float)Math.Pow(2, -10 * time / duration) + 1f) + start;
		}

		public static float EaseInOut(float time, float start, float change, float duration)
		{
			if (time == 0f)
			{
				return start;
			}
			if (time == duration)
			{
				return start + change;
			}
			time /= duration / 2f;
			if (time < 1f)
			{
				return change / 2f * (float)Math.Pow(2, 10 * (time - 1)) + start;
			}
			time -= 1f;
			return change / 2f * (-(float)Math.Pow(2, -10 * time) + 2f) + start;
		}
	}
}
