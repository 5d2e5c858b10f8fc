/*
 * Gives spring easings that overshoot and oscillate around their end values. A sine wave with
 * period p, a share of the duration, is damped or grown by a power of two. Each method returns
 * start at time 0 and start + change at the normalised end directly, instead of computing the
 * curve there.
 */
using System;

namespace Source.Core.Tweens
{
	/// <summary>
	/// Springs past the end and settles, with a period of 0.3 of the duration. Each method takes (time, start, change, duration) as Easing.EaseMethod does.
	/// </summary>
	public static class Elastic
	{
		public static float EaseIn(float time, float start, float change, float duration)
		{
			// At time 0 the formula would still give about change/1024 away from start, because
			// 2^-10 is not zero, so start is returned as is.
			if (time == 0f)
			{
				return start;
			}
			time /= duration;
			if (time == 1f)
			{
				return start + change;
			}
			float p = duration * 0.3f;
			float s = p / 4f;
			time -= 1f;
			return -(change * (float)Math.Pow(2, 10 * time) * (float)Math.Sin((time * duration - s) * (2 * Math.PI) / p)) + start;
		}

		public static float EaseOut(float time, float start, float change, float duration)
		{
			if (time == 0f)
			{
				return start;
			}
			time /= duration;
			if (time == 1f)
			{
				return start + change;
			}
			float p = duration * 0.3f;
			float s = p / 4f;
			return change * (float)Math.Pow(2, -10 * time) * (float)Math.Sin((time * duration - s) * (2 * Math.PI) / p) + change + start;
		}

		public static float EaseInOut(float time, float start, float change, float duration)
		{
			if (time == 0f)
			{
				return start;
			}
			time /= duration / 2f;
			if (time == 2f)
			{
				return start + change;
			}
			// The in-out form stretches the period to 0.45 of the duration. After the shift below,
			// negative time runs the growing half at half amplitude and non-negative time runs the
			// decaying half.
			float p = duration * (0.3f * 1.5f);
			float s = p / 4f;
			time -= 1f;
			if (time < 0f)
			{
				return -0.5f * (change * (float)Math.Pow(2, 10 * time) * (float)Math.Sin((time * duration - s) * (2 * Math.PI) / p)) + start;
			}
			return change * (float)Math.Pow(2, -10 * time) * (float)Math.Sin((time * duration - s) * (2 * Math.PI) / p) * 0.5f + change + start;
		}
	}
}
