/*
 * Empties a StringBuilder by setting its Length to zero, and ignores a null builder instead of
 * throwing.
 */
namespace System.Text
{
    public static class StringBuilderExtensions
    {
        public static void Clear(this StringBuilder builder)
        {
            if (!ReferenceEquals(builder, null))
            {
                builder.Length = 0;
            }
        }
    }
}
