using System;

namespace Source.Game.Util
{
    /// <summary>
    /// A region of a batch texture, in pixels.
    /// </summary>
    [Serializable]
    public class RegionAtlas
    {
        public float _x;
        public float _y;
        public float _width;
        public float _height;
    }
}
