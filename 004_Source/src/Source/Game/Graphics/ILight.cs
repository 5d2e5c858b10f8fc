/*
 * Declares a light whose enable flag, color, Vector4 position, range, type, intensity, bounds and
 * cached flag are all settable; only LightTransform is read-only.
 */
using UnityEngine;

namespace Source.Game.Graphics
{
    public interface ILight
    {
        bool Enable { get; set; }
        Color Color { get; set; }
        Vector4 Position { get; set; }
        float Range { get; set; }
        LightType LightType { get; set; }
        float Intensity { get; set; }
        Transform LightTransform { get; }
        Bounds AABB { get; set; }
        bool Cached { get; set; }
    }
}
