/*
 * Sets a UI Image's alpha by copying its colour struct, changing alpha and assigning it back; null
 * is ignored.
 */
using UnityEngine.UI;

namespace UnityEngine.UI
{
    public static class ImageExtension
    {
        public static void SetAlpha(this Image image, float alpha = 1f)
        {
            if (image != null)
            {
                var c = image.color;
                c.a = alpha;
                image.color = c;
            }
        }
    }
}
