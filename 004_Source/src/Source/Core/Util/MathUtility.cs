using System;
using UnityEngine;

namespace Source.Core.Util
{
    /// <summary>
    /// Float trigonometry and the angle conventions of the client. Neon angles are degrees
    /// counter-clockwise from +X; y-up angles are degrees clockwise from straight up (0..360).
    /// </summary>
    public static class MathUtility
    {
        public static float Sin(float radians)
        {
            return (float)Math.Sin(radians);
        }

        public static float Cos(float radians)
        {
            return (float)Math.Cos(radians);
        }

        public static float Tan(float radians)
        {
            return (float)Math.Tan(radians);
        }

        public static float Atan2(float y, float x)
        {
            return (float)Math.Atan2(y, x);
        }

        public static float ToDegrees(float radians)
        {
            return radians * (180.0f / (float)Math.PI);
        }

        /// <summary>
        /// Angle of the vector in radians, counter-clockwise from +X.
        /// </summary>
        public static float GetAngle(Vector2 vector)
        {
            return Atan2(vector.y, vector.x);
        }

        /// <summary>
        /// Degrees clockwise from one direction to the other, in 0..360. For example, up to right
        /// gives 90.
        /// </summary>
        public static float GetAngle(Vector2 from, Vector2 to)
        {
            float angle = ToDegrees(GetAngle(from) - GetAngle(to));
            return WrapDegrees(angle);
        }

        /// <summary>
        /// Converts between the Neon convention and the y-up one; the conversion is its own inverse.
        /// For example, 0 (facing right) gives 90.
        /// </summary>
        public static float ConvertNeonToYUpAngle(float angle)
        {
            return WrapDegrees(90.0f - angle);
        }

        /// <summary>
        /// Maps value from one range onto another without clamping.
        /// </summary>
        public static float RemapNumber(float value, float fromMin, float fromMax, float toMin, float toMax)
        {
            return toMin + (value - fromMin) * (toMax - toMin) / (fromMax - fromMin);
        }

        private static float WrapDegrees(float angle)
        {
            angle %= 360.0f;
            return angle < 0.0f ? angle + 360.0f : angle;
        }
    }
}
