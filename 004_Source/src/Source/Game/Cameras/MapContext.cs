using UnityEngine;

namespace Source.Game.Cameras
{
    /// <summary>
    /// The bounds and centre of the loaded map, filled in by the camera controller.
    /// </summary>
    public sealed class MapContext
    {
        public Rect MapSize { get; set; }
        public Vector2 MapCenter { get; set; }
    }
}
