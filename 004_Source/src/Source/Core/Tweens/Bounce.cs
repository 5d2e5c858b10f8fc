/*
 * Gives a bounce easing curve. EaseOut joins four parabolic arcs, each peaking lower than the
 * last. EaseIn plays EaseOut mirrored in both time and value. EaseInOut runs EaseIn over the first
 * half and EaseOut over the second, each at half the change.
 */
namespace Source.Core.Tweens
{
	/// <summary>
	/// Bounces against the end like a dropped ball. Each method takes (time, start, change, duration) as Easing.EaseMethod does.
	/// </summary>
	public static class Bounce
	{
		public static float EaseOut(float time, float start, float change, float duration)
		{
			time /= duration;
			// The first arc climbs from start to exactly start + change at time 1/2.75, since
			// 7.5625 × (1/2.75)² is 1; later arcs drop below the end and return to it.
			if (time < 1f / 2.75f)
			{
				return change * (7.5625f * time * time) + start;
			}
			if (time < 2f / 2.75f)
			{
				time -= 1.5f / 2.75f;
				return change * (7.5625f * time * time + 0.75f) + start;
			}
			if (time < 2.5f / 2.75f)
			{
				time -= 2.25f / 2.75f;
				return change * (7.5625f * time * time + 0.9375f) + start;
			}
			time -= 2.625f / 2.75f;
			return change * (7.5625f * time * time + 0.984375f) + start;
		}

		public static float EaseIn(float time, float start, float change, float duration)
		{
			return change - EaseOut(duration - time, 0f, change, duration) + start;
		}

		public static float EaseInOut(float time, float start, float change, float duration)
		{
			if (time < duration / 2f)
			{
				return EaseIn(time * 2f, 0f, change, duration) * 0.5f + start;
			}
			return EaseOut(time * 2f - duration, 0f, change, duration) * 0.5f + change * 0.5f + start;
		}
	}
}
