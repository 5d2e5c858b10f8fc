namespace Neon.Debug
{
    /// <summary>
    /// Draws the simulation's debug overlay in world coordinates; each host supplies its own.
    /// </summary>
    public interface IDebugDrawer
    {
        /// <summary>
        /// Colour of what is drawn next, components 0 to 1.
        /// </summary>
        void SetColor(float r, float g, float b, float a);

        void DrawLine(float x1, float y1, float x2, float y2);

        /// <summary>
        /// A line from (x, y) along (dx, dy).
        /// </summary>
        void DrawRay(float x, float y, float dx, float dy);

        void DrawCircle(float x, float y, float radius);

        void DrawLabel(float x, float y, string text);
    }
}
