/*
 * Writes integers into a byte array in big-endian order, most significant byte first. Each method
 * checks that the array is non-null and long enough for the write, and otherwise does nothing and
 * reports no error.
 */
namespace Source.Core.Util
{
    public static class BytesUtility
    {
        public static void SetBytesInt(byte[] bytes, int value, int offset)
        {
            if (bytes != null && offset + 3 < bytes.Length)
            {
                bytes[offset] = (byte)(value >> 24);
                bytes[offset + 1] = (byte)(value >> 16);
                bytes[offset + 2] = (byte)(value >> 8);
                bytes[offset + 3] = (byte)value;
            }
        }

        /// <summary>
        /// Only the low 16 bits of value are kept; for example, 258 at offset 0 writes bytes 1 and
        /// 2.
        /// </summary>
        public static void SetBytesShort(byte[] bytes, int value, int offset)
        {
            if (bytes != null && offset + 1 < bytes.Length)
            {
                bytes[offset] = (byte)(value >> 8);
                bytes[offset + 1] = (byte)value;
            }
        }

        public static void SetByte(byte[] bytes, byte value, int offset)
        {
            if (bytes != null && offset < bytes.Length)
            {
                bytes[offset] = value;
            }
        }
    }
}
