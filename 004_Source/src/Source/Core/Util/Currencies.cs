/*
 * Maps a currency type to the sprite and color set on this ScriptableObject asset in the
 * inspector; the asset is created from the Data/Currencies menu. Gold and Paragon are the only
 * handled cases. Any other value logs an error, and the method then returns its fallback value.
 */
using Source.Core.WebServices.Data;
using UnityEngine;

namespace Source.Core.Util
{
    [CreateAssetMenu(menuName = "Data/Currencies")]
    public sealed class Currencies : ScriptableObject
    {
        [SerializeField] private Sprite _goldSprite;
        [SerializeField] private Color _goldColor;
        [SerializeField] private Sprite _paragonSprite;
        [SerializeField] private Color _paragonColor;
        
        #region Public Methods

        /// <summary>
        /// For an unhandled type this returns null after logging, so the caller gets no sprite.
        /// </summary>
        public Sprite ToSprite(CurrencyType type)
        {
            Sprite sprite = null;

            switch (type)
            {
                case CurrencyType.Gold:
                {
                    sprite = _goldSprite;
                    break;
                }
                case CurrencyType.Paragon:
                {
                    sprite = _paragonSprite;
                    break;
                }
                default:
                {
                    Debug.LogError("Unknown currency type: " + type);
                    break;
                }
            }

            return sprite;
        }
        
        public Color ToColor(CurrencyType type)
        {
            // new Color() has all four channels at zero, which is transparent black; this is the
            // result for an unhandled type.
            var color = new Color();

            switch (type)
            {
                case CurrencyType.Gold:
                {
                    color = _goldColor;
                    break;
                }
                case CurrencyType.Paragon:
                {
                    color = _paragonColor;
                    break;
                }
                default:
                {
                    Debug.LogError("Unknown currency type: " + type);
                    break;
                }
            }

            return color;
        }

        #endregion // Public Methods

    }
}
