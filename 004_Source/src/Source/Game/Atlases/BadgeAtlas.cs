using UnityEngine;
using UnityEngine.U2D;

namespace Source.Game.Atlases
{
    /// <summary>
    /// Badge icons, named "Badge" and the badge ID, e.g. "Badge3".
    /// </summary>
    public sealed class BadgeAtlas : SpriteAtlasWrapper, IBadgeAtlas
    {
        private const string BadgePrefix = "Badge";

        public BadgeAtlas(SpriteAtlas atlas) : base(atlas)
        {
        }

        public Sprite GetSprite(int badgeID)
        {
            return GetSprite(BadgePrefix + badgeID);
        }
    }
}
