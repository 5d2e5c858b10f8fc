/*
 * Directive sprites, looked up by name through the SpriteAtlasWrapper base.
 */
using UnityEngine.U2D;

namespace Source.Game.Atlases
{
    public sealed class DirectivesAtlas : SpriteAtlasWrapper
    {
        public DirectivesAtlas(SpriteAtlas atlas) : base(atlas)
        {
        }
    }
}
