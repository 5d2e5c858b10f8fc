namespace NorviRio.Core
{
	/// <summary>
	/// Anything that takes part in collision: it can be swept, ray cast and point tested.
	/// </summary>
	public interface ICollider : ICircleSweepTest, IRaycastable, IPointTestable
	{
	}
}
