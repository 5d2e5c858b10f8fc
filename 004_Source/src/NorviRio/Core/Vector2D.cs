/*
 * Gives the simulation's 2D vector value type: length, normalizing, dot product, interpolation,
 * rotation by degrees and reflection off a surface normal, plus arithmetic and exact component
 * equality. Every operation returns a new value and leaves its inputs alone; only the public X and
 * Y fields can be changed in place.
 */
using System;

namespace NorviRio.Core {
    /// <summary>
    /// Two-component vector of the simulation, Y axis pointing up. Angles are in degrees.
    /// </summary>
    public struct Vector2D : IEquatable<Vector2D> {
        public float X;
        public float Y;

        public static readonly Vector2D Zero = new Vector2D(0.0f, 0.0f);
        public static readonly Vector2D One = new Vector2D(1.0f, 1.0f);

        public Vector2D(float x, float y) {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Skips the square root, so distance checks can compare against a squared limit; (3, 4)
        /// gives 25 where Magnitude gives 5.
        /// </summary>
        public float SquareMagnitude {
            get { return X * X + Y * Y; }
        }

        public float Magnitude {
            get { return MathUtils.Sqrt(X * X + Y * Y); }
        }

        /// <summary>
        /// A zero vector stays zero.
        /// </summary>
        public Vector2D Normalized {
            get {
                float magnitude = Magnitude;
                // Magnitude is never negative, so only a zero vector takes this branch, avoiding a
                // 0/0 division that would yield NaN components.
                if (magnitude <= 0.0f) {
                    return Zero;
                }

                return new Vector2D(X / magnitude, Y / magnitude);
            }
        }

        public static float Dot(Vector2D lhs, Vector2D rhs) {
            return lhs.X * rhs.X + lhs.Y * rhs.Y;
        }

        public static Vector2D Lerp(Vector2D lhs, Vector2D rhs, float t) {
            return new Vector2D(
                MathUtils.Lerp(lhs.X, rhs.X, t),
                MathUtils.Lerp(lhs.Y, rhs.Y, t));
        }

        /// <summary>
        /// Counter-clockwise rotation by angle in degrees, as Matrix2x2.Rotation.
        /// </summary>
        public static Vector2D Rotate(Vector2D vector, float angle) {
            float angleRad = MathUtils.Deg2Rad * angle;
            float cos = MathUtils.Cos(angleRad);
            float sin = MathUtils.Sin(angleRad);
            // With Y up, (1, 0) turned by 90 degrees gives about (0, 1); float rounding can leave
            // tiny nonzero parts such as a near-zero X.
            return new Vector2D(
                vector.X * cos - vector.Y * sin,
                vector.X * sin + vector.Y * cos);
        }

        /// <summary>
        /// Mirrors the vector about the surface with the given unit normal.
        /// </summary>
        public static Vector2D Reflect(Vector2D vector, Vector2D normal) {
            // Example: (1, -1) off the floor normal (0, 1) has dot -1, so (0, 2) is added and the
            // result is (1, 1). A normal that is not unit length scales the correction wrongly.
            return vector - normal * (2.0f * Dot(vector, normal));
        }

        public static bool IsNaN(Vector2D vector) {
            return float.IsNaN(vector.X) || float.IsNaN(vector.Y);
        }

        public static Vector2D operator +(Vector2D lhs, Vector2D rhs) {
            return new Vector2D(lhs.X + rhs.X, lhs.Y + rhs.Y);
        }

        public static Vector2D operator -(Vector2D lhs, Vector2D rhs) {
            return new Vector2D(lhs.X - rhs.X, lhs.Y - rhs.Y);
        }

        public static Vector2D operator -(Vector2D value) {
            return new Vector2D(-value.X, -value.Y);
        }

        public static Vector2D operator *(Vector2D lhs, float rhs) {
            return new Vector2D(lhs.X * rhs, lhs.Y * rhs);
        }

        public static Vector2D operator *(float lhs, Vector2D rhs) {
            return new Vector2D(rhs.X * lhs, rhs.Y * lhs);
        }

        public static Vector2D operator *(Vector2D lhs, Vector2D rhs) {
            // Component-wise product.
            return new Vector2D(lhs.X * rhs.X, lhs.Y * rhs.Y);
        }

        /// <summary>
        /// Float division does not throw, so a zero divisor gives infinite or NaN components.
        /// </summary>
        public static Vector2D operator /(Vector2D lhs, float rhs) {
            return new Vector2D(lhs.X / rhs, lhs.Y / rhs);
        }

        /// <summary>
        /// Exact float comparison, with no tolerance. A vector holding NaN is never equal to
        /// itself, and Equals inherits this, so such a vector cannot be found as a dictionary key.
        /// </summary>
        public static bool operator ==(Vector2D lhs, Vector2D rhs) {
            return lhs.X == rhs.X && lhs.Y == rhs.Y;
        }

        public static bool operator !=(Vector2D lhs, Vector2D rhs) {
            return !(lhs == rhs);
        }

        public bool Equals(Vector2D other) {
            return this == other;
        }

        public override bool Equals(object obj) {
            return obj is Vector2D && this == (Vector2D)obj;
        }

        public override int GetHashCode() {
            // Shifting Y keeps swapped pairs such as (1, 2) and (2, 1) from always hashing alike,
            // as a plain XOR would.
            return X.GetHashCode() ^ (Y.GetHashCode() << 2);
        }

        public override string ToString() {
            // Rounds to three decimals, so nearly equal vectors can print alike, and the decimal
            // separator follows the current culture.
            return string.Format("({0:F3}, {1:F3})", X, Y);
        }
    }
}
