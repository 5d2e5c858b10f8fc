/*
 * Converts Colors to RGBA hex strings through a shared static cache, and returns copies of a Color
 * with one channel replaced.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class ColorExtensions
{
    /// <summary>
    /// Keyed by exact Color value and never evicted, so each distinct colour passed without
    /// ignoreCache adds an entry.
    /// </summary>
    private static Dictionary<Color, string> _hexLookup = new Dictionary<Color, string>(64);
  
    public static string ToHex(this Color color, bool ignoreCache = false)
    {
        string result;
        if (!ignoreCache)
        {
            if (!_hexLookup.ContainsKey(color))
            {
                _hexLookup[color] = ColorUtility.ToHtmlStringRGBA(color);
            }
            // Only warns, and does so on every call once past 10000 entries; nothing is removed.
            if (_hexLookup.Count > 10000)
            {
                Debug.LogWarning($"_hexLookup seems to be growing indefinitely, size: {_hexLookup.Count}");
            }
            result = _hexLookup[color];
        }
        else
        {
            result = ColorUtility.ToHtmlStringRGBA(color);
        }
        return result;
    }
  
    /// <summary>
    /// Color is a struct passed by value, so the caller's variable is unchanged; use the returned
    /// copy, as in c = c.WithA(0.5f).
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Color WithR(this Color color, float r)
    {
        color.r = r;
        return color;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Color WithG(this Color color, float g)
    {
        color.g = g;
        return color;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Color WithB(this Color color, float b)
    {
        color.b = b;
        return color;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Color WithA(this Color color, float a)
    {
        color.a = a;
        return color;
    }
}
