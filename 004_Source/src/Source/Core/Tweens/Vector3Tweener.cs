/*
 * Tweens a Vector3 by easing x, y and z separately through ComputeValue; all three share the
 * current time and duration.
 */
using UnityEngine;
namespace Source.Core.Tweens
{
	public class Vector3Tweener : BaseTweener<Vector3>
	{
		protected override void TweenValue()
		{
			this._value.x = this.ComputeValue(this._currentTime, this._from.x, this._to.x, this._duration);
			this._value.y = this.ComputeValue(this._currentTime, this._from.y, this._to.y, this._duration);
			this._value.z = this.ComputeValue(this._currentTime, this._from.z, this._to.z, this._duration);
		}
	}
}
