/*
 * Looks up game-mode sprites by name in one atlas, like SpriteAtlasWrapper but without deriving
 * from it; after Dispose drops the atlas, every lookup returns null instead of throwing.
 */
using UnityEngine;
using UnityEngine.U2D;

namespace Source.Game.Atlases
{
    /// <summary>
    /// Game mode icons, named after the game mode.
    /// </summary>
    public sealed class GameModeSpriteAtlas : IGameModeSpriteAtlas
    {
        private SpriteAtlas _atlas;

        public GameModeSpriteAtlas(SpriteAtlas atlas)
        {
            _atlas = atlas;
        }

        public Sprite GetGameModeSprite(string name)
        {
            return _atlas != null ? _atlas.GetSprite(name) : null;
        }

        public void Dispose()
        {
            _atlas = null;
        }
    }
}
