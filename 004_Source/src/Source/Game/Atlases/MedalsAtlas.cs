/*
 * Medal sprites, looked up by name through the SpriteAtlasWrapper base.
 */
using UnityEngine.U2D;

namespace Source.Game.Atlases
{
    public sealed class MedalsAtlas : SpriteAtlasWrapper
    {
        public MedalsAtlas(SpriteAtlas atlas) : base(atlas)
        {
        }
    }
}
