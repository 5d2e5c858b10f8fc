/*
 * Shared sentinel values, unit-conversion factors and bit-packing helpers. Each MinValue constant
 * marks an unset value, and IsValid treats a point as set only when neither coordinate equals the
 * Float sentinel. The bundle helpers use masks and shifts to pack small fields into one integer
 * and to unpack them.
 */
using System;
using UnityEngine;

namespace Source.Core.Util
{
    public static class DefaultValues
    {
        public const int Int = int.MinValue;
        public const byte Byte = byte.MinValue;
        public const sbyte SByte = sbyte.MinValue;
        public const short Short = short.MinValue;
        public const float Float = float.MinValue;

        public const float ConvertToUnityCoord = 1.0f / 64.0f;
        public const float ConvertToAS = 64f;

        public const int DefaultVariant = 0;

        public const float MovementScaleConversion = 0.5f;

        public const int FPS = 60;

        /// <summary>
        /// The low 12 bits are the id (0 to 4095), and the bits above them are the variant. For
        /// example, CreateBundle(5, 9) gives the short -28667; shifting right by 12 gives -7,
        /// adding 16 restores 9, and the mask still yields id 5.
        /// </summary>
        public static void GetBundleData(int number, out int id, out int variant)
        {
            id = number & 4095;
            variant = number >> 12;
            if (variant < 0)
            {
                variant += 16;
            }
        }

        public static bool IsValid(Vector2 point) => point.x != DefaultValues.Float && point.y != DefaultValues.Float;

        public static void GetAmmoBundleData(int number, out int primary, out int secondary)
        {
            primary = number & 255;
            secondary = number >> 8;
        }

        /// <summary>
        /// Each byte is one count: kills in the lowest byte, then deaths, then assists, then
        /// suicides in the top byte.
        /// </summary>
        public static void GetKillBundleData(int number, out int kills, out int deaths, out int assists, out int suicides)
        {
            kills = number & 255;
            deaths = (number & 65280) >> 8;
            assists = (number & 16711680) >> 16;
            suicides = (int)(number & 4278190080L) >> 24;
        }

        public static sbyte ToSByte(byte value)
        {
            return unchecked((sbyte)value);
        }

        public static float ConvertPositionX(short x) => x * ConvertToUnityCoord;

        public static short CreateBundle(int id, int variant) => (short)(id | variant << 12);

        public static string String = string.Empty;
    }

}
