/*
 * Tweens a Vector2 by easing x and y separately through ComputeValue, using the same time and
 * duration for both.
 */
using UnityEngine;

namespace Source.Core.Tweens
{
	public class Vector2Tweener : BaseTweener<Vector2>
	{
		protected override void TweenValue()
		{
			this._value.x = this.ComputeValue(this._currentTime, this._from.x, this._to.x, this._duration);
			this._value.y = this.ComputeValue(this._currentTime, this._from.y, this._to.y, this._duration);
		}
	}
}
