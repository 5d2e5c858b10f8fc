using System;

namespace Neon.Core.Utils
{
    public static class DateTimeEx
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Seconds since the Unix epoch, with fractions.
        /// </summary>
        public static double GetTotalSeconds(DateTime time)
        {
            return (time.ToUniversalTime() - Epoch).TotalSeconds;
        }
    }
}
