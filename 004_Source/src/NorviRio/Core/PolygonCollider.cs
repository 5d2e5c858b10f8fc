namespace NorviRio.Core
{
	/// <summary>
	/// A closed polygon of the arena's geometry in one collision group. Its edges block from both
	/// sides.
	/// </summary>
	public sealed class PolygonCollider : IStaticCollider
	{
		private readonly Vector2D[] _points;

		public PolygonCollider(string name, int group, Vector2D[] points)
		{
			Name = name;
			Group = group;
			_points = points;

			AABB2D bounds = new AABB2D();
			bounds.FromMinMax(points[0], points[0]);
			for (int i = 1; i < points.Length; i++)
			{
				bounds.Encompass(points[i]);
			}
			Bounds = bounds;
		}

		public string Name { get; private set; }

		/// <summary>
		/// Collision group; the collider is tested when bit Group of a mask is set.
		/// </summary>
		public int Group { get; private set; }

		public AABB2D Bounds { get; private set; }

		public Vector2D[] Points
		{
			get { return _points; }
		}

		public bool SweepCircle(ref Vector2D sweepStart, ref Vector2D sweepEnd, float radius, int mask, out RayHit2D hit)
		{
			hit = new RayHit2D();
			if ((mask & (1 << Group)) == 0)
			{
				return false;
			}

			Vector2D delta = sweepEnd - sweepStart;
			bool found = false;
			float bestT = float.MaxValue;

			for (int i = 0; i < _points.Length; i++)
			{
				Vector2D a = _points[i];
				Vector2D b = _points[(i + 1) % _points.Length];

				float t;
				Vector2D normal;
				Vector2D point;
				if (CollisionUtils.SweepCircleSegment(ref sweepStart, ref delta, radius, ref a, ref b, out t, out normal, out point)
					&& t < bestT)
				{
					bestT = t;
					hit.Distance = delta.Magnitude * t;
					hit.Point = point;
					hit.Normal = normal;
					hit.HitCollider = this;
					found = true;
				}
			}

			return found;
		}

		public bool Raycast(ref Vector2D rayStart, ref Vector2D rayEnd, int mask, out RayHit2D hit)
		{
			return SweepCircle(ref rayStart, ref rayEnd, 0f, mask, out hit);
		}

		/// <summary>
		/// Even-odd test: a point is inside when a ray from it crosses the outline an odd number of
		/// times.
		/// </summary>
		public bool ContainsPoint(Vector2D point)
		{
			bool inside = false;
			for (int i = 0, j = _points.Length - 1; i < _points.Length; j = i++)
			{
				Vector2D a = _points[i];
				Vector2D b = _points[j];
				if ((a.Y > point.Y) != (b.Y > point.Y)
					&& point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
				{
					inside = !inside;
				}
			}

			return inside;
		}
	}
}
