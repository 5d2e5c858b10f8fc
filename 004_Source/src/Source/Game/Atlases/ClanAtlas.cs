/*
 * On the first GetSprite call, copies every atlas sprite into an array sorted by ordinal name
 * comparison, so an index picks the same sprite whatever the culture.
 */
using System;
using UnityEngine;
using UnityEngine.U2D;

namespace Source.Game.Atlases
{
    /// <summary>
    /// Clan symbols, also reachable by index in name order.
    /// </summary>
    public sealed class ClanAtlas : SpriteAtlasWrapper
    {
        private Sprite[] _sprites;

        public ClanAtlas(SpriteAtlas atlas) : base(atlas)
        {
        }

        public int Count => _atlas != null ? _atlas.spriteCount : 0;

        public Sprite GetSprite(int index)
        {
            if (_sprites == null)
            {
                _sprites = new Sprite[Count];
                if (_atlas != null)
                {
                    _atlas.GetSprites(_sprites);
                }
                Array.Sort(_sprites, (a, b) => string.CompareOrdinal(a.name, b.name));
            }

            // Out-of-range indices return null, as does every index when the atlas was null.
            return index >= 0 && index < _sprites.Length ? _sprites[index] : null;
        }
    }
}
