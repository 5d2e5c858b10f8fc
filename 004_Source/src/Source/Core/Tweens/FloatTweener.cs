/*
 * Tweens a single float by passing the current time, start, end and duration straight to
 * ComputeValue.
 */
namespace Source.Core.Tweens
{
	public sealed class FloatTweener : BaseTweener<float>
	{
		protected override void TweenValue()
		{
			this._value = this.ComputeValue(this._currentTime, this._from, this._to, this._duration);
		}
	}
}
