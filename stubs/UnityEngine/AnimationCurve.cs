// Stand-in for Unity's AnimationCurve (the engine is not served by any registry): evaluates its keys with Hermite interpolation, clamped at the ends.
using System;

namespace UnityEngine
{
	[Serializable]
	public class AnimationCurve
	{
		[SerializeField] private Keyframe[] m_Curve;

		public AnimationCurve() : this(new Keyframe[0])
		{
		}

		public AnimationCurve(params Keyframe[] keys)
		{
			m_Curve = keys ?? new Keyframe[0];
		}

		public float Evaluate(float time)
		{
			if (m_Curve.Length == 0)
			{
				return 0f;
			}
			if (time <= m_Curve[0].time)
			{
				return m_Curve[0].value;
			}
			for (int i = 1; i < m_Curve.Length; i++)
			{
				Keyframe a = m_Curve[i - 1], b = m_Curve[i];
				if (time <= b.time)
				{
					float dt = b.time - a.time;
					if (dt <= 0f)
					{
						return b.value;
					}
					float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
					return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * a.outTangent * dt
						+ (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * b.inTangent * dt;
				}
			}
			return m_Curve[m_Curve.Length - 1].value;
		}
	}
}
