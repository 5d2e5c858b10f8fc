/*
 * MapThumb sprites, looked up by name through the SpriteAtlasWrapper base.
 */
using UnityEngine.U2D;

namespace Source.Game.Atlases
{
    public sealed class MapThumbAtlas : SpriteAtlasWrapper
    {
        public MapThumbAtlas(SpriteAtlas atlas) : base(atlas)
        {
        }
    }
}
