using Neon.Debug;
using UnityEngine;

namespace NeonUnityClient.Debugging
{
    /// <summary>
    /// Draws the simulation's debug overlay through Unity's debug lines, in the colour last set.
    /// Circles are drawn as line segments; labels have no runtime line drawing and are skipped.
    /// </summary>
    public sealed class UnityDebugDrawer : IDebugDrawer
    {
        private const int CircleSegments = 16;

        private Color _color = Color.white;

        public void SetColor(float r, float g, float b, float a)
        {
            _color = new Color(r, g, b, a);
        }

        public void DrawLine(float x1, float y1, float x2, float y2)
        {
            Debug.DrawLine(new Vector3(x1, y1, 0f), new Vector3(x2, y2, 0f), _color);
        }

        public void DrawRay(float x, float y, float dx, float dy)
        {
            Debug.DrawRay(new Vector3(x, y, 0f), new Vector3(dx, dy, 0f), _color);
        }

        public void DrawCircle(float x, float y, float radius)
        {
            Vector3 previous = new Vector3(x + radius, y, 0f);
            for (int i = 1; i <= CircleSegments; i++)
            {
                float angle = i * Mathf.PI * 2f / CircleSegments;
                Vector3 next = new Vector3(x + Mathf.Cos(angle) * radius, y + Mathf.Sin(angle) * radius, 0f);
                Debug.DrawLine(previous, next, _color);
                previous = next;
            }
        }

        public void DrawLabel(float x, float y, string text)
        {
        }
    }
}
