namespace NorviRio.Core
{
	/// <summary>
	/// Objects a ray (a sweep of zero radius) can hit.
	/// </summary>
	public interface IRaycastable
	{
		bool Raycast(ref Vector2D rayStart, ref Vector2D rayEnd, int mask, out RayHit2D hit);
	}
}
