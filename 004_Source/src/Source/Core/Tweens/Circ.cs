/*
 * Circular easing curves built on the square root of one minus the squared normalized time, which
 * stays flat at one end and turns steep at the other.
 */
using System;

namespace Source.Core.Tweens
{
	/// <summary>
	/// Follows a quarter circle. Each method takes (time, start, change, duration) as Easing.EaseMethod does.
	/// </summary>
	public static class Circ
	{
		public static float EaseIn(float time, float start, float change, float duration)
		{
			time /= duration;
			// The time must stay within 0..duration, or the root's argument goes negative and the
			// result is NaN.
			return -change * ((float)Math.Sqrt(1f - time * time) - 1f) + start;
		}

		public static float EaseOut(float time, float start, float change, float duration)
		{
			time = time / duration - 1f;
			return change * (float)Math.Sqrt(1f - time * time) + start;
		}

		public static float EaseInOut(float time, float start, float change, float duration)
		{
			time /= duration / 2f;
			if (time < 1f)
			{
				return -change / 2f * ((float)Math.Sqrt(1f - time * time) - 1f) + start;
			}
			// The time is shifted to -1..0. For example, half the duration gives t = 1, then -1
			// here, which yields exactly start + change/2.
			time -= 2f;
			return change / 2f * ((float)Math.Sqrt(1f - time * time) + 1f) + start;
		}
	}
}
