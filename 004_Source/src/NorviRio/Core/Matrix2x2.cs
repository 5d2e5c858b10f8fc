/*
 * Holds a row-major 2x2 matrix that multiplies Vector2D values, mainly for rotation.
 */
namespace NorviRio.Core {
    public struct Matrix2x2 {
        public float M00;
        public float M01;
        public float M10;
        public float M11;

        public static Vector2D operator *(Matrix2x2 lhs, Vector2D rhs) {
            return new Vector2D(
                rhs.X * lhs.M00 + rhs.Y * lhs.M01,
                rhs.X * lhs.M10 + rhs.Y * lhs.M11
            );
        }

        /// <summary>
        /// The angle is in degrees. Positive angles turn counterclockwise with x to the right and y
        /// up, so rotating (1, 0) by 90 gives (0, 1), up to float rounding.
        /// </summary>
        public static Matrix2x2 Rotation(float angle) {
            float angleRad = MathUtils.Deg2Rad * angle;
            return new Matrix2x2 {
                M00 = MathUtils.Cos(angleRad), M01 = -MathUtils.Sin(angleRad),
                M10 = MathUtils.Sin(angleRad), M11 = MathUtils.Cos(angleRad)
            };
        }
    }
}
