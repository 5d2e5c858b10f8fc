namespace NorviRio.Core
{
	/// <summary>
	/// Objects that can tell whether a point lies inside them.
	/// </summary>
	public interface IPointTestable
	{
		bool ContainsPoint(Vector2D point);
	}
}
