/*
 * Tweens an int through the float ComputeValue; the cast truncates toward zero, so 2.9 becomes 2.
 */
namespace Source.Core.Tweens
{
	public sealed class IntTweener : BaseTweener<int>
	{
		protected override void TweenValue()
		{
			this._value = (int)(this.ComputeValue(this._currentTime, this._from, this._to, this._duration));
		}
	}
}
