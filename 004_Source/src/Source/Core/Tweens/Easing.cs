/*
 * Turns an EasingTypes value into an easing function and evaluates it. GetMethod is an extension
 * method on the enum that picks the matching static EaseIn, EaseOut, EaseInOut or EaseNone method
 * of a curve class and returns it as an EaseMethod delegate. Value calls GetMethod, converts the
 * end point into a change, and runs the function. An unknown type falls through to a null method,
 * which Value turns into a result of 0.
 */
using System;
namespace Source.Core.Tweens
{
	public static class Easing
	{
		/// <summary>
		/// Shared signature of every easing function: elapsed time, start value, total change (end
		/// minus start) and duration, returning the eased value at that time.
		/// </summary>
		public delegate float EaseMethod(float time, float start, float change, float duration);

		private static EaseMethod backEaseInMethod;
		private static EaseMethod backEaseOutMethod;
		private static EaseMethod backEaseInOutMethod;
		private static EaseMethod bounceEaseInMethod;
		private static EaseMethod bounceEaseOutMethod;
		private static EaseMethod bounceEaseInOutMethod;
		private static EaseMethod circEaseInMethod;
		private static EaseMethod circEaseOutMethod;
		private static EaseMethod circEaseInOutMethod;
		private static EaseMethod cubicEaseInMethod;
		private static EaseMethod cubicEaseOutMethod;
		private static EaseMethod cubicEaseInOutMethod;
		private static EaseMethod elasticEaseInMethod;
		private static EaseMethod elasticEaseOutMethod;
		private static EaseMethod elasticEaseInOutMethod;
		private static EaseMethod expoEaseInMethod;
		private static EaseMethod expoEaseOutMethod;
		private static EaseMethod expoEaseInOutMethod;
		private static EaseMethod linearEaseInMethod;
		private static EaseMethod linearEaseOutMethod;
		private static EaseMethod linearEaseInOutMethod;
		private static EaseMethod linearEaseNoneMethod;
		private static EaseMethod quadEaseInMethod;
		private static EaseMethod quadEaseOutMethod;
		private static EaseMethod quadEaseInOutMethod;
		private static EaseMethod quartEaseInMethod;
		private static EaseMethod quartEaseOutMethod;
		private static EaseMethod quartEaseInOutMethod;
		private static EaseMethod quintEaseInMethod;
		private static EaseMethod quintEaseOutMethod;
		private static EaseMethod quintEaseInOutMethod;
		private static EaseMethod sineEaseInMethod;
		private static EaseMethod sineEaseOutMethod;
		private static EaseMethod sineEaseInOutMethod;

		/// <summary>
		/// Called as type.GetMethod(). Each case returns a method group converted to an EaseMethod
		/// delegate, so callers can store the curve and call it repeatedly.
		/// </summary>
		public static EaseMethod GetMethod(this EasingTypes type)
		{
			EaseMethod result = null;
			switch (type)
			{
			case EasingTypes.BackIn:
				result = Back.EaseIn;
				break;
			case EasingTypes.BackOut:
				result = Back.EaseOut;
				break;
			case EasingTypes.BackInOut:
				result = Back.EaseInOut;
				break;
			case EasingTypes.BounceIn:
				result = Bounce.EaseIn;
				break;
			case EasingTypes.BounceOut:
				result = Bounce.EaseOut;
				break;
			case EasingTypes.BounceInOut:
				result = Bounce.EaseInOut;
				break;
			case EasingTypes.CircIn:
				result = Circ.EaseIn;
				break;
			case EasingTypes.CircOut:
				result = Circ.EaseOut;
				break;
			case EasingTypes.CircInOut:
				result = Circ.EaseInOut;
				break;
			case EasingTypes.CubicIn:
				result = Cubic.EaseIn;
				break;
			case EasingTypes.CubicOut:
				result = Cubic.EaseOut;
				break;
			case EasingTypes.CubicInOut:
				result = Cubic.EaseInOut;
				break;
			case EasingTypes.ElasticIn:
				result = Elastic.EaseIn;
				break;
			case EasingTypes.ElasticOut:
				result = Elastic.EaseOut;
				break;
			case EasingTypes.ElasticInOut:
				result = Elastic.EaseInOut;
				break;
			case EasingTypes.ExpoIn:
				result = Expo.EaseIn;
				break;
			case EasingTypes.ExpoOut:
				result = Expo.EaseOut;
				break;
			case EasingTypes.ExpoInOut:
				result = Expo.EaseInOut;
				break;
			case EasingTypes.LinearIn:
				result = Linear.EaseIn;
				break;
			case EasingTypes.LinearOut:
				result = Linear.EaseOut;
				break;
			case EasingTypes.LinearInOut:
				result = Linear.EaseInOut;
				break;
			case EasingTypes.LinearNone:
				result = Linear.EaseNone;
				break;
			case EasingTypes.QuadIn:
				result = Quad.EaseIn;
				break;
			case EasingTypes.QuadOut:
				result = Quad.EaseOut;
				break;
			case EasingTypes.QuadInOut:
				result = Quad.EaseInOut;
				break;
			case EasingTypes.QuartIn:
				result = Quart.EaseIn;
				break;
			case EasingTypes.QuartOut:
				result = Quart.EaseOut;
				break;
			case EasingTypes.QuartInOut:
				result = Quart.EaseInOut;
				break;
			case EasingTypes.QuintIn:
				result = Quint.EaseIn;
				break;
			case EasingTypes.QuintOut:
				result = Quint.EaseOut;
				break;
			case EasingTypes.QuintInOut:
				result = Quint.EaseInOut;
				break;
			case EasingTypes.SineIn:
				result = Sine.EaseIn;
				break;
			case EasingTypes.SineOut:
				result = Sine.EaseOut;
				break;
			case EasingTypes.SineInOut:
				result = Sine.EaseInOut;
				break;
			// An enum value without a case gives null. Value checks for this and returns 0 instead
			// of throwing.
			default:
				result = null;
				break;
			}
			return result;
		}

		/// <summary>
		/// Called as type.Value(time, start, end, duration). Unlike the EaseMethod functions, it
		/// takes the end value rather than the change.
		/// </summary>
		public static float Value(this EasingTypes type, float time, float start, float end, float duration)
		{
			EaseMethod method = type.GetMethod();
			float result = 0.0f;
			// The easing functions need the distance to cover, not the target. For example, a fade
			// with start 1 and end 0 gives a change of -1, so the value moves downward.
			float change = end - start;
			if (change > 0.0f)
			{
				change = Math.Abs(end - start);
			}
			// When there is no method for the type, result keeps its initial 0.0f rather than
			// start or end.
			if (method != null)
			{
				result = method(time, start, change, duration);
			}
			return result;
		}
	}
}
