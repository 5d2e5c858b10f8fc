using UnityEngine;
using UnityEngine.U2D;

namespace Source.Game.Atlases
{
    /// <summary>
    /// Looks sprites up by name in one sprite atlas; the atlases of the game derive from it.
    /// </summary>
    public abstract class SpriteAtlasWrapper : IAtlas
    {
        protected SpriteAtlas _atlas;

        protected SpriteAtlasWrapper(SpriteAtlas atlas)
        {
            _atlas = atlas;
        }

        public Sprite GetSprite(string name)
        {
            return _atlas != null ? _atlas.GetSprite(name) : null;
        }

        public void Dispose()
        {
            _atlas = null;
        }
    }
}
