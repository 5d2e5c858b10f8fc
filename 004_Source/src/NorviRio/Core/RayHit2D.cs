namespace NorviRio.Core
{
	/// <summary>
	/// The result of a ray cast or circle sweep: how far the start travelled to the contact, the
	/// contact point on the surface, the surface normal there and what was hit.
	/// </summary>
	public struct RayHit2D
	{
		public float Distance;
		public Vector2D Point;
		public Vector2D Normal;
		public ICollider HitCollider;
	}
}
