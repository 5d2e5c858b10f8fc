/*
 * Extends Color with ToHex, returning Unity's RRGGBBAA hex string.
 */
using UnityEngine;

namespace Source.Core.Util
{
    public static class ColorExtension
    {
        public static string ToHex(this Color color)
        {
            return ColorUtility.ToHtmlStringRGBA(color);
        }
    }
}
