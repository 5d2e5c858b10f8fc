// Stand-in for Unity's Bounds (the engine is not served by any registry): real axis-aligned box maths.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Bounds : IEquatable<Bounds>
	{
		private Vector3 _center;
		private Vector3 _extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			_center = center;
			_extents = size * 0.5f;
		}

		public Vector3 center { get => _center; set => _center = value; }
		public Vector3 size { get => _extents * 2f; set => _extents = value * 0.5f; }
		public Vector3 extents { get => _extents; set => _extents = value; }
		public Vector3 min { get => _center - _extents; set => SetMinMax(value, max); }
		public Vector3 max { get => _center + _extents; set => SetMinMax(min, value); }

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			_extents = (max - min) * 0.5f;
			_center = min + _extents;
		}

		public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));

		public void Encapsulate(Bounds bounds)
		{
			Encapsulate(bounds.center - bounds.extents);
			Encapsulate(bounds.center + bounds.extents);
		}

		public void Expand(float amount) => _extents += new Vector3(amount, amount, amount) * 0.5f;
		public void Expand(Vector3 amount) => _extents += amount * 0.5f;

		public bool Contains(Vector3 point)
		{
			Vector3 mn = min, mx = max;
			return point.x >= mn.x && point.x <= mx.x && point.y >= mn.y && point.y <= mx.y && point.z >= mn.z && point.z <= mx.z;
		}

		public bool Intersects(Bounds bounds)
		{
			Vector3 mn = min, mx = max, bmn = bounds.min, bmx = bounds.max;
			return mn.x <= bmx.x && mx.x >= bmn.x && mn.y <= bmx.y && mx.y >= bmn.y && mn.z <= bmx.z && mx.z >= bmn.z;
		}

		public Vector3 ClosestPoint(Vector3 point)
		{
			Vector3 mn = min, mx = max;
			return new Vector3(Mathf.Clamp(point.x, mn.x, mx.x), Mathf.Clamp(point.y, mn.y, mx.y), Mathf.Clamp(point.z, mn.z, mx.z));
		}

		public float SqrDistance(Vector3 point) => (ClosestPoint(point) - point).sqrMagnitude;

		/// <summary>
		/// Whether the ray passes through the box (slab test).
		/// </summary>
		public bool IntersectRay(Ray ray)
		{
			float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
			for (int axis = 0; axis < 3; axis++)
			{
				float origin = ray.origin[axis], direction = ray.direction[axis];
				float lo = min[axis], hi = max[axis];
				if (Math.Abs(direction) < 1e-8f)
				{
					if (origin < lo || origin > hi) return false;
					continue;
				}
				float t1 = (lo - origin) / direction, t2 = (hi - origin) / direction;
				tMin = Math.Max(tMin, Math.Min(t1, t2));
				tMax = Math.Min(tMax, Math.Max(t1, t2));
			}
			return tMax >= Math.Max(tMin, 0f);
		}

		public static bool operator ==(Bounds lhs, Bounds rhs) => lhs._center == rhs._center && lhs._extents == rhs._extents;
		public static bool operator !=(Bounds lhs, Bounds rhs) => !(lhs == rhs);

		public bool Equals(Bounds other) => _center.Equals(other._center) && _extents.Equals(other._extents);
		public override bool Equals(object other) => other is Bounds b && Equals(b);
		public override int GetHashCode() => _center.GetHashCode() ^ (_extents.GetHashCode() << 2);
		public override string ToString() => string.Format("Center: {0}, Extents: {1}", _center, _extents);
	}
}
