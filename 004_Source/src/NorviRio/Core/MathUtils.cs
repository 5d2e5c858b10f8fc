/*
 * Float wrappers over System.Math, plus comparisons, clamps, angle helpers and a fixed-precision
 * float-to-int encoding. WrapAngle, ShortestDelta and LerpAngle work in degrees, while Cos, Sin
 * and the other trig wrappers take radians; Deg2Rad and Rad2Deg convert between the two.
 */
using System;

namespace NorviRio.Core {
    public static class MathUtils {
        /// <summary>
        /// This equals float.Epsilon, the smallest positive float, so Sign, NonZero and
        /// ApproximatelyZero treat only exact zero and the tiniest subnormal values as zero.
        /// </summary>
        public const float EPSILON = 1.40129847E-45f;
        public const float PI = 3.14159274f;
        public const float Deg2Rad = PI / 180.0f;
        public const float Rad2Deg = 180.0f / PI;
        /// <summary>
        /// DegToRad, DEG_TO_RAD and RAD_TO_DEG are aliases of the same two conversion values.
        /// </summary>
        public const float DegToRad = Deg2Rad;
        public const float DEG_TO_RAD = Deg2Rad;
        public const float RAD_TO_DEG = Rad2Deg;
        public const float Infinity = float.PositiveInfinity;

        public static float Sign(float input) {
            if (input > EPSILON) {
                return 1.0f;
            } else if (input < -EPSILON) {
                return -1.0f;
            }

            return 0.0f;
        }

        /// <summary>
        /// Declared as an extension, so it can be called as value.Clamp01().
        /// </summary>
        public static float Clamp01(this float input) {
            return Clamp(input, 0.0f, 1.0f);
        }

        public static float Clamp(float input, float min, float max) {
            if (input < min) {
                return min;
            } else if (input > max) {
                return max;
            }

            return input;
        }

        public static float Pow(float input, float exp) {
            return (float)Math.Pow((double)input, (double)exp);
        }

        public static float Floor(float input) {
            return (float)Math.Floor((double)input);
        }

        public static float Ceil(float input) {
            return (float)Math.Ceiling((double)input);
        }

        public static float Min(float lhs, float rhs) {
            return lhs <= rhs ? lhs : rhs;
        }

        public static int Min(int lhs, int rhs) {
            return lhs <= rhs ? lhs : rhs;
        }

        public static float Max(float lhs, float rhs) {
            return lhs >= rhs ? lhs : rhs;
        }

        public static int Max(int lhs, int rhs) {
            return lhs >= rhs ? lhs : rhs;
        }

        public static float Sqrt(float input) {
            return (float)Math.Sqrt((double)input);
        }

        public static int Abs(int input) {
            return input < 0
                ? -input
                : input;
        }

        public static float Abs(float input) {
            return input < 0.0f
                ? -input
                : input;
        }

        public static float Cos(float input) {
            return (float)Math.Cos((double)input);
        }

        public static float Acos(float input) {
            return (float)Math.Acos((double)input);
        }

        public static float Sin(float input) {
            return (float)Math.Sin((double)input);
        }

        public static float Atan(float d) {
            return (float)Math.Atan((double)d);
        }

        public static float Atan2(float y, float x) {
            return (float)Math.Atan2((double)y, (double)x);
        }

        /// <summary>
        /// The result lies in [0, 360]; because only values above 360 are reduced, an input of
        /// exactly 360 is returned unchanged.
        /// </summary>
        public static float WrapAngle(float angle) {
            while (angle < 0.0f) {
                angle += 360.0f;
            }

            while (angle > 360.0f) {
                angle -= 360.0f;
            }

            return angle;
        }

        public static float Lerp(float lhs, float rhs, float t) {
            float diff = rhs - lhs;
            return lhs + diff * t;
        }

        public static double Lerp(double lhs, double rhs, double t) {
            double diff = rhs - lhs;
            return lhs + diff * t;
        }

        /// <summary>
        /// Returns the signed step from lhs to rhs in degrees, within [-180, 180]. For example, 350
        /// to 10 gives 20, and 10 to 350 gives -20.
        /// </summary>
        public static float ShortestDelta(float lhs, float rhs) {
            lhs = WrapAngle(lhs);
            rhs = WrapAngle(rhs);
            var diff = rhs - lhs;
            if (diff > 180) {
                diff = -(360 - diff);
            }else if (diff < -180) {
                diff = 360 + diff;
            }
            return diff;
        }

        /// <summary>
        /// Uses the same shortest-path difference, so 350 to 10 at t = 0.25 gives 355 instead of
        /// sweeping the long way round.
        /// </summary>
        public static float LerpAngle(float lhs, float rhs, float t) {
            lhs = WrapAngle(lhs);
            rhs = WrapAngle(rhs);
            var diff = rhs - lhs;
            if (diff > 180) {
                diff = -(360 - diff);
            }else if (diff < -180) {
                diff = 360 + diff;
            }
            return WrapAngle(lhs + diff * t);

        }

        /// <summary>
        /// Floors rather than rounds, so negative components move down. For example, -0.3 at
        /// precision 0.5 becomes floor(-0.6) = -1, then -0.5.
        /// </summary>
        public static Vector2D QuantizeVector(Vector2D vector, float precision) {
            vector /= precision;

            vector.X = Floor(vector.X);
            vector.Y = Floor(vector.Y);

            return vector * precision;
        }

        public static bool NonZero(this float value) {
            return value > EPSILON || value < -EPSILON;
        }

        public static bool ApproximatelyZero(float value) {
            return value <= EPSILON && value >= -EPSILON;
        }

        /* -----------------------------------------------------------------------
        Value Encoding/Decoding
        ------------------------------------------------------------------------ */
        public static int EncodeFloat(float value, float precision) {
            // Floor rounds toward negative infinity. For example, 0.37 at precision 0.1 encodes as
            // 3 and decodes as 0.3, so a round trip can lose up to one precision step.
            return (int)Math.Floor(value / precision);
        }

        public static int EncodeFloat(float value, float min, float max, float precision) {
            // Out-of-range values throw instead of being clamped.
            if (value < min || value > max) {
                throw new ArgumentOutOfRangeException();
            }

            if (max <= min) {
                throw new ArgumentOutOfRangeException();
            }

            // Normalizes to 0..1 before encoding, so precision is a fraction of the range. For
            // example, 5 in [0, 10] at precision 0.25 encodes as 2, and DecodeFloat(2, 0, 10,
            // 0.25) returns 5.
            value = (value - min) / (max - min);
            return EncodeFloat(value, precision);
        }

        public static float DecodeFloat(int encoded, float precision) {
            return encoded * precision;
        }

        public static float DecodeFloat(int encoded, float min, float max, float precision) {
            if (max <= min) {
                throw new ArgumentOutOfRangeException();
            }

            float value = DecodeFloat(encoded, precision);
            return min + value * (max - min);
        }
    }
}
