using System;

namespace Neon.Core.Utils
{
    public static class MathUtils
    {
        public static float Clamp(float value, float min, float max)
        {
            if (value < min) { return min; }
            if (value > max) { return max; }
            return value;
        }

        /// <summary>
        /// Counts value in whole steps of precision, rounding to the nearest step; 3.25 at 0.01
        /// gives 325.
        /// </summary>
        public static int EncodeFloat(float value, float precision)
        {
            return (int)Math.Round(value / precision);
        }

        public static float DecodeFloat(int encoded, float precision)
        {
            return encoded * precision;
        }
    }
}
