/*
 * Tweens a Color by easing the red, green, blue and alpha channels independently through
 * ComputeValue, using the same current time and duration for each channel.
 */
using UnityEngine;

namespace Source.Core.Tweens
{
	public class ColorTweener : BaseTweener<Color>
	{
		protected override void TweenValue()
		{
			this._value.r = this.ComputeValue(this._currentTime, this._from.r, this._to.r, this._duration);
			this._value.g = this.ComputeValue(this._currentTime, this._from.g, this._to.g, this._duration);
			this._value.b = this.ComputeValue(this._currentTime, this._from.b, this._to.b, this._duration);
			this._value.a = this.ComputeValue(this._currentTime, this._from.a, this._to.a, this._duration);
		}
	}

}
