/*
 * Represents an axis-aligned 2D box stored as a center and half-extents, with Min, Max and Size
 * derived from those two fields. Only Center and Extents are serialized, because the derived
 * properties carry JsonIgnore. Every corner-based write goes through FromMinMax, which reorders
 * the corners per axis before it recomputes center and extents. That includes the Min and Max
 * setters and both Encompass overloads. On top of this the box offers point containment, box
 * overlap and a slab-style segment test.
 */
using Newtonsoft.Json;

namespace NorviRio.Core {
    public struct AABB2D {
        private Vector2D _center;
        private Vector2D _extents;

        public Vector2D Center {
            get { return _center; }
            set { _center = value; }
        }

        public Vector2D Extents {
            get { return _extents; }
            set { _extents = value; }
        }

        [JsonIgnore]
        public Vector2D Size {
            // Size is the full width and height, so extents (1, 2) read as size (2, 4), and
            // setting size (2, 4) stores extents (1, 2).
            get { return _extents * 2; }
            set { _extents = value * 0.5f; }
        }

        [JsonIgnore]
        public Vector2D Min {
            get { return _center - _extents; }
            set {
                // Max is captured before the change, so only the min corner moves and the opposite
                // corner stays where it was.
                var max = Max;
                FromMinMax(value, max);
            }
        }

        [JsonIgnore]
        public Vector2D Max {
            get { return _center + _extents; }
            set {
                var min = Min;
                FromMinMax(min, value);
            }
        }

        /// <summary>
        /// Corners may arrive swapped. For example, min (4, 0) and max (0, 2) become realMin (0, 0)
        /// and realMax (4, 2), which gives center (2, 1) and extents (2, 1).
        /// </summary>
        public void FromMinMax(Vector2D min, Vector2D max) {
            var realMin = new Vector2D(
                MathUtils.Min(min.X, max.X), MathUtils.Min(min.Y, max.Y));
            var realMax = new Vector2D(
                MathUtils.Max(min.X, max.X), MathUtils.Max(min.Y, max.Y));

            var center = (realMin + realMax) * 0.5f;

            _center = center;
            _extents = realMax - center;
        }

        public bool Contains(Vector2D point) {
            // Inclusive on every edge, so a point lying exactly on the border counts as inside.
            return point.X >= Min.X && point.X <= Max.X
                && point.Y >= Min.Y && point.Y <= Max.Y;
        }

        public bool Intersects(AABB2D other) {
            Vector2D distance = new Vector2D(
                MathUtils.Abs(other.Center.X - Center.X),
                MathUtils.Abs(other.Center.Y - Center.Y));

            // The strict comparison means boxes that only touch along an edge do not intersect,
            // unlike the inclusive Contains.
            return distance.X < Extents.X + other.Extents.X
                && distance.Y < Extents.Y + other.Extents.Y;
        }

        public bool IntersectsLineSegment(Vector2D a, Vector2D b, out float t) {
            Vector2D lineDir = b - a;
            float dist = lineDir.Magnitude;
            // Normalizing makes t a distance along the segment from a rather than a 0..1 fraction.
            // For an axis-parallel segment, the inverse component becomes infinity and that slab
            // spans the whole axis.
            lineDir /= dist;

            var inverseLineDir = new Vector2D(1 / lineDir.X, 1 / lineDir.Y);
            var t1 = (Min - a) * inverseLineDir;
            var t2 = (Max - a) * inverseLineDir;

            Vector2D tMin =
                new Vector2D(MathUtils.Min(t1.X, t2.X), MathUtils.Min(t1.Y, t2.Y));
            Vector2D tMax =
                new Vector2D(MathUtils.Max(t1.X, t2.X), MathUtils.Max(t1.Y, t2.Y));

            // For a box with center (0, 0) and extents (1, 1), and a segment from (-3, 0) to (3,
            // 0): dist is 6, t1 = (2, -inf) and t2 = (4, inf). So minT is 2 and maxT is 4, and the
            // call returns true with t = 2.
            float minT = tMin.X > tMin.Y ? tMin.X : tMin.Y;
            float maxT = tMax.X < tMax.Y ? tMax.X : tMax.Y;

            if (maxT >= minT && maxT > 0) {
                t = minT;
                return minT <= dist;
            }

            t = 0;
            return false;
        }

        public void Encompass(AABB2D other) {
            var min = Min;
            var max = Max;

            min.X = MathUtils.Min(min.X, other.Min.X);
            min.Y = MathUtils.Min(min.Y, other.Min.Y);
            max.X = MathUtils.Max(max.X, other.Max.X);
            max.Y = MathUtils.Max(max.Y, other.Max.Y);

            FromMinMax(min, max);
        }

        public void Encompass(Vector2D point) {
            var min = Min;
            var max = Max;

            min.X = MathUtils.Min(min.X, point.X);
            min.Y = MathUtils.Min(min.Y, point.Y);
            max.X = MathUtils.Max(max.X, point.X);
            max.Y = MathUtils.Max(max.Y, point.Y);

            FromMinMax(min, max);
        }
    }
}
