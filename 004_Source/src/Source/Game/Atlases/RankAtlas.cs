using UnityEngine;
using UnityEngine.U2D;

namespace Source.Game.Atlases
{
    /// <summary>
    /// Rank icons, named "Rank" and the level, e.g. "Rank12".
    /// </summary>
    public sealed class RankAtlas : SpriteAtlasWrapper, IRankAtlas
    {
        private const string RankPrefix = "Rank";

        public RankAtlas(SpriteAtlas atlas) : base(atlas)
        {
        }

        public Sprite GetSprite(int levelID)
        {
            return GetSprite(RankPrefix + levelID);
        }
    }
}
