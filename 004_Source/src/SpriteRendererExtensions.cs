/*
 * Sets a SpriteRenderer's alpha by copying its colour struct, changing alpha and assigning it
 * back; null is ignored.
 */
using UnityEngine;

public static class SpriteRendererExtensions
{
    public static void SetAlpha(this SpriteRenderer renderer, float alpha = 1f)
    {
        if (renderer != null)
        {
            var c = renderer.color;
            c.a = alpha;
            renderer.color = c;
        }
    }
}
