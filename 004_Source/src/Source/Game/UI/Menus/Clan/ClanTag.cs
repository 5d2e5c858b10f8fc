/*
 * Fills a clan tag widget from a clan record or from raw values, and hides the whole GameObject
 * when the tag text is empty. The ClanData overload turns a null clan into an empty tag, so the
 * widget hides in that case too. Each visual part is set only when its reference exists. The two
 * colour numbers are indices into the ClanColors array.
 */
using SYBEVAN;
using Source.Core.Util;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Clan
{
    /// <summary>
    /// A clan's tag: its text, its symbol from the clan atlas and its two colours, which index
    /// CustomColors.ClanColors. A missing tag hides it.
    /// </summary>
    public sealed class ClanTag : SYBEVANBehaviour
    {
        [SerializeField]
        private TMP_Text _tagText;

        [SerializeField]
        private Image _symbol;

        [SerializeField]
        private Image _primaryColor;

        [SerializeField]
        private Image _secondaryColor;

        public void Populate(ClanAtlas clanAtlas, CustomColors customColors, ClanData clan)
        {
            if (clan == null)
            {
                Populate(clanAtlas, customColors, string.Empty, 0, 0, 0);
            }
            else
            {
                Populate(clanAtlas, customColors, clan.tag, clan.TagSymbol, clan.TagColor1, clan.TagColor2);
            }
        }

        public void Populate(ClanAtlas clanAtlas, CustomColors customColors, string tag, int symbol, int primaryColor, int secondaryColor)
        {
            bool hasTag = !string.IsNullOrEmpty(tag);
            // A hidden tag keeps the text, symbol and colours of the last clan shown, because
            // nothing below this runs.
            gameObject.SetActive(hasTag);

            if (!hasTag)
            {
                return;
            }

            if (_tagText != null)
            {
                _tagText.text = tag;
            }

            if (_symbol != null && clanAtlas != null)
            {
                _symbol.sprite = clanAtlas.GetSprite(symbol);
            }

            Color[] colors = customColors != null ? customColors.ClanColors : null;

            // An index outside the array keeps the image's previous colour. With five colours, for
            // example, -1 and 5 are both skipped.
            if (_primaryColor != null && colors != null && primaryColor >= 0 && primaryColor < colors.Length)
            {
                _primaryColor.color = colors[primaryColor];
            }

            if (_secondaryColor != null && colors != null && secondaryColor >= 0 && secondaryColor < colors.Length)
            {
                _secondaryColor.color = colors[secondaryColor];
            }
        }
    }
}
