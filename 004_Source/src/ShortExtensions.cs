/*
 * Formats a second count as m:ss; hours drop out, so 3725 gives "2:05".
 */
using System;
using JetBrains.Annotations;

public static class ShortExtensions
{
    private static readonly string TimeFormat = "{0:D1}:{1:D2}";

    public static string ToTime(this short seconds)
    {
        TimeSpan t = TimeSpan.FromSeconds(seconds);
        return string.Format(TimeFormat, t.Minutes, t.Seconds);
    }
}
