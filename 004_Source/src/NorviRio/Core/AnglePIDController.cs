namespace NorviRio.Core
{
	/// <summary>
	/// PID controller on angles in degrees: Compute turns the error between the current and the
	/// target angle into a turn rate. With limits enabled, the angles strictly between LimitMin and
	/// LimitMax (as numbers, after wrapping to 0-360) are out of reach: ValidAngle rejects them and
	/// Compute turns the long way round rather than through them.
	/// </summary>
	public sealed class AnglePIDController
	{
		private readonly float _d;
		private float _integral;
		private float _previousError;
		private bool _hasPreviousError;

		public AnglePIDController(float p, float i, float d)
		{
			P = p;
			I = i;
			_d = d;
		}

		public float P { get; set; }

		public float I { get; set; }

		public bool EnableLimits { get; set; }

		public float LimitMin { get; set; }

		public float LimitMax { get; set; }

		public bool ValidAngle(float angle)
		{
			if (!EnableLimits)
			{
				return true;
			}

			angle = MathUtils.WrapAngle(angle);
			float low = MathUtils.Min(LimitMin, LimitMax);
			float high = MathUtils.Max(LimitMin, LimitMax);
			return angle <= low || angle >= high;
		}

		public float Compute(float current, float target, float dt)
		{
			float error = MathUtils.ShortestDelta(current, target);

			if (EnableLimits && CrossesLimits(current, error))
			{
				error = error > 0f ? error - 360f : error + 360f;
			}

			_integral += error * dt;
			float derivative = (_hasPreviousError && dt > 0f) ? (error - _previousError) / dt : 0f;
			_previousError = error;
			_hasPreviousError = true;

			return P * error + I * _integral + _d * derivative;
		}

		/// <summary>
		/// True when turning by error from current passes through the out-of-reach angles.
		/// </summary>
		private bool CrossesLimits(float current, float error)
		{
			float low = MathUtils.Min(LimitMin, LimitMax);
			float high = MathUtils.Max(LimitMin, LimitMax);
			float middle = (low + high) * 0.5f;

			// The turn covers the arc from current to current + error; it crosses the closed band
			// when the band's middle lies on that arc.
			float toMiddle = MathUtils.WrapAngle(middle - MathUtils.WrapAngle(current));
			if (error >= 0f)
			{
				return toMiddle > 0f && toMiddle < error;
			}

			toMiddle = 360f - toMiddle;
			return toMiddle > 0f && toMiddle < -error;
		}
	}
}
