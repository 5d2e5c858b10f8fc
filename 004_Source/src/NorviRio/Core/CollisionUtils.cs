using System.Collections.Generic;

namespace NorviRio.Core
{
	/// <summary>
	/// Sweep and distance tests shared by the arena and the dynamic colliders. Sweep times are
	/// fractions of the sweep, from 0 (at the start) to 1 (at the end).
	/// </summary>
	public static class CollisionUtils
	{
		/// <summary>
		/// Mask that tests every collision group.
		/// </summary>
		public const int ALL_COLLIDERS = CollisionGroupMask.All;

		private static readonly IComparer<RayHit2D> HitDistanceComparer =
			Comparer<RayHit2D>.Create((x, y) => x.Distance.CompareTo(y.Distance));

		/// <summary>
		/// Moves a circle (start, radius) by velocity against a target circle moving by
		/// targetVelocity over the same step. True when they touch within the step; t is the
		/// fraction of the step at first contact (0 when they already overlap, 1 on a miss).
		/// </summary>
		public static bool SweepCircleCircle(ref Vector2D start, float radius, ref Vector2D velocity,
			ref Vector2D targetCenter, float targetRadius, ref Vector2D targetVelocity, out float t)
		{
			Vector2D offset = start - targetCenter;
			Vector2D relativeVelocity = velocity - targetVelocity;
			float combinedRadius = radius + targetRadius;

			float c = Vector2D.Dot(offset, offset) - combinedRadius * combinedRadius;
			if (c <= 0f)
			{
				// Already overlapping: a hit only when moving toward the target, as for a vertex,
				// so a shot fired from inside its shooter does not hit the shooter.
				t = 0f;
				return Vector2D.Dot(offset, relativeVelocity) < 0f;
			}

			return SolveEntry(offset, relativeVelocity, c, out t);
		}

		/// <summary>
		/// Sweeps a circle against every collider of the set and keeps the nearest hit.
		/// </summary>
		public static bool SweepCircleCollisionSet(ref Vector2D start, ref Vector2D end, float radius, int mask,
			List<ICollider> colliders, out RayHit2D hit)
		{
			hit = new RayHit2D();
			bool found = false;

			for (int i = 0; i < colliders.Count; i++)
			{
				RayHit2D candidate;
				if (colliders[i].SweepCircle(ref start, ref end, radius, mask, out candidate)
					&& (!found || candidate.Distance < hit.Distance))
				{
					hit = candidate;
					found = true;
				}
			}

			return found;
		}

		/// <summary>
		/// Sweeps a circle against every collider of the set and adds each hit, nearest first.
		/// </summary>
		public static void SweepCircleCollisionSetAll(ref Vector2D start, ref Vector2D end, float radius, int mask,
			List<ICollider> colliders, List<RayHit2D> outHits)
		{
			int first = outHits.Count;
			for (int i = 0; i < colliders.Count; i++)
			{
				RayHit2D candidate;
				if (colliders[i].SweepCircle(ref start, ref end, radius, mask, out candidate))
				{
					outHits.Add(candidate);
				}
			}

			outHits.Sort(first, outHits.Count - first, HitDistanceComparer);
		}

		/// <summary>
		/// Distance from point to the line through a and b, or to the segment a-b when
		/// isSegment is set.
		/// </summary>
		public static float DistanceToLine(ref Vector2D point, ref Vector2D a, ref Vector2D b, bool isSegment)
		{
			return (point - ClosestPointOnLine(ref point, ref a, ref b, isSegment)).Magnitude;
		}

		public static Vector2D ClosestPointOnLine(ref Vector2D point, ref Vector2D a, ref Vector2D b, bool isSegment)
		{
			Vector2D edge = b - a;
			float lengthSquared = Vector2D.Dot(edge, edge);
			if (lengthSquared <= 0f)
			{
				return a;
			}

			float s = Vector2D.Dot(point - a, edge) / lengthSquared;
			if (isSegment)
			{
				s = MathUtils.Clamp01(s);
			}

			return a + edge * s;
		}

		/// <summary>
		/// Sweeps a circle from start by delta against the segment a-b (both of its sides and its
		/// rounded ends). t is the fraction of delta at contact, normal points from the segment
		/// toward the circle and point is the contact on the segment. A circle that already
		/// touches the segment hits at t = 0 only while it moves into it.
		/// </summary>
		public static bool SweepCircleSegment(ref Vector2D start, ref Vector2D delta, float radius,
			ref Vector2D a, ref Vector2D b, out float t, out Vector2D normal, out Vector2D point)
		{
			t = 1f;
			normal = Vector2D.Zero;
			point = Vector2D.Zero;
			bool found = false;

			Vector2D edge = b - a;
			float length = edge.Magnitude;
			if (length > 0f)
			{
				Vector2D direction = edge * (1f / length);
				Vector2D faceNormal = new Vector2D(-direction.Y, direction.X);
				float startDistance = Vector2D.Dot(start - a, faceNormal);
				if (startDistance < 0f || (startDistance == 0f && Vector2D.Dot(delta, faceNormal) > 0f))
				{
					faceNormal = faceNormal * -1f;
					startDistance = -startDistance;
				}

				float approach = Vector2D.Dot(delta, faceNormal);
				if (approach < 0f)
				{
					// Time at which the circle's edge reaches the line; already touching gives 0.
					float faceT = startDistance <= radius ? 0f : (radius - startDistance) / approach;
					if (faceT <= 1f)
					{
						Vector2D center = start + delta * faceT;
						float along = Vector2D.Dot(center - a, direction);
						if (along >= 0f && along <= length)
						{
							t = faceT;
							normal = faceNormal;
							point = a + direction * along;
							found = true;
						}
					}
				}
			}

			// The rounded ends only matter for circles; a ray meets an end through the face test.
			if (radius > 0f)
			{
				found |= SweepCircleVertex(ref start, ref delta, radius, ref a, ref t, ref normal, ref point);
				found |= SweepCircleVertex(ref start, ref delta, radius, ref b, ref t, ref normal, ref point);
			}

			return found;
		}

		private static bool SweepCircleVertex(ref Vector2D start, ref Vector2D delta, float radius, ref Vector2D vertex,
			ref float bestT, ref Vector2D bestNormal, ref Vector2D bestPoint)
		{
			Vector2D offset = start - vertex;
			float c = Vector2D.Dot(offset, offset) - radius * radius;
			float vertexT;
			if (c <= 0f)
			{
				// Already touching: a hit only when moving toward the vertex.
				if (Vector2D.Dot(delta, offset) >= 0f)
				{
					return false;
				}
				vertexT = 0f;
			}
			else if (!SolveEntry(offset, delta, c, out vertexT))
			{
				return false;
			}

			if (vertexT >= bestT && bestNormal.SquareMagnitude > 0f)
			{
				return false;
			}

			Vector2D center = start + delta * vertexT;
			Vector2D normal = (center - vertex).Normalized;
			if (normal.SquareMagnitude <= 0f)
			{
				normal = (delta * -1f).Normalized;
			}

			bestT = vertexT;
			bestNormal = normal;
			bestPoint = vertex;
			return true;
		}

		/// <summary>
		/// First time in [0, 1] at which |offset + velocity * t| reaches the radius, for an offset
		/// outside it (c = |offset|^2 - radius^2 > 0).
		/// </summary>
		private static bool SolveEntry(Vector2D offset, Vector2D velocity, float c, out float t)
		{
			t = 1f;
			float a = Vector2D.Dot(velocity, velocity);
			float b = Vector2D.Dot(offset, velocity);
			if (a <= 0f || b >= 0f)
			{
				// Not moving, or moving away.
				return false;
			}

			float discriminant = b * b - a * c;
			if (discriminant < 0f)
			{
				return false;
			}

			float entry = (-b - MathUtils.Sqrt(discriminant)) / a;
			if (entry > 1f)
			{
				return false;
			}

			t = MathUtils.Max(entry, 0f);
			return true;
		}
	}
}
