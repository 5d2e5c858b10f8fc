/*
 * Holds the last value given to each stat, colour and clan field, and shows it through whichever
 * UI reference is set. Badge and rank sprites come from the atlases given to Init. A badge or rank
 * set before Init is stored but shows no sprite until it is set again. Release clears only
 * PlayerID, so a reused row keeps its old values until they are overwritten.
 */
using SYBEVAN.DependencyInjection.Factories;
using Source.Core.Util;
using Source.Game.Atlases;
using Source.Game.UI.Menus.Clan;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Scoreboard
{
    /// <summary>
    /// One pooled scoreboard row. Every value is kept as set, so the board can be read back into
    /// match stats; setting a value also shows it.
    /// </summary>
    public sealed class ScoreboardEntryView : MonoPoolable
    {
        [SerializeField] private Image _background;
        [SerializeField] private Image _badgeImage;
        [SerializeField] private Image _rankImage;
        [SerializeField] private TMP_Text _titleText;
        [SerializeField] private TMP_Text _scoreText;
        [SerializeField] private TMP_Text _killsText;
        [SerializeField] private TMP_Text _deathsText;
        [SerializeField] private TMP_Text _assistsText;
        [SerializeField] private ClanTag _clanTag;

        /// <summary>
        /// Set only by Init; BadgeID, Rank and SetClan read them.
        /// </summary>
        private IBadgeAtlas _badgeAtlas;
        private IRankAtlas _rankAtlas;
        private ClanAtlas _clanAtlas;
        private CustomColors _customColors;

        /// <summary>
        /// Backing values for the getters, kept even when their UI reference is unassigned.
        /// </summary>
        private int _badgeID;
        private int _rank;
        private string _title;
        private int _score;
        private int _kills;
        private int _deaths;
        private int _assists;
        private Color _backgroundColor;
        private Color _textColor;

        /// <summary>
        /// The player this row shows; 0 for a row filled from saved stats.
        /// </summary>
        public int PlayerID { get; set; }

        /// <summary>
        /// The sprite is looked up in the badge atlas by this ID. The value is stored even without
        /// an image or atlas.
        /// </summary>
        public int BadgeID
        {
            get => _badgeID;
            set
            {
                _badgeID = value;
                if (_badgeImage != null && _badgeAtlas != null)
                {
                    _badgeImage.sprite = _badgeAtlas.GetSprite(value);
                }
            }
        }

        /// <summary>
        /// The value is stored first; the rank sprite is looked up in the rank atlas by it, as the
        /// badge is.
        /// </summary>
        public int Rank
        {
            get => _rank;
            set
            {
                _rank = value;
                if (_rankImage != null && _rankAtlas != null)
                {
                    _rankImage.sprite = _rankAtlas.GetSprite(value);
                }
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                SetText(_titleText, value);
            }
        }

        /// <summary>
        /// Score, kills, deaths and assists are shown as plain integer text.
        /// </summary>
        public int Score
        {
            get => _score;
            set
            {
                _score = value;
                SetText(_scoreText, value.ToString());
            }
        }

        public int Kills
        {
            get => _kills;
            set
            {
                _kills = value;
                SetText(_killsText, value.ToString());
            }
        }

        public int Deaths
        {
            get => _deaths;
            set
            {
                _deaths = value;
                SetText(_deathsText, value.ToString());
            }
        }

        public int Assists
        {
            get => _assists;
            set
            {
                _assists = value;
                SetText(_assistsText, value.ToString());
            }
        }

        /// <summary>
        /// Colours only the background image.
        /// </summary>
        public Color BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                _backgroundColor = value;
                if (_background != null)
                {
                    _background.color = value;
                }
            }
        }

        /// <summary>
        /// One colour for all five texts; the badge, rank and clan visuals are left as they are.
        /// </summary>
        public Color TextColor
        {
            get => _textColor;
            set
            {
                _textColor = value;
                SetColor(_titleText, value);
                SetColor(_scoreText, value);
                SetColor(_killsText, value);
                SetColor(_deathsText, value);
                SetColor(_assistsText, value);
            }
        }

        /// <summary>
        /// Set only through SetClan, so they always match the values last passed to the clan tag.
        /// </summary>
        public string ClanTag { get; private set; }
        public int ClanSymbol { get; private set; }
        public int ClanColor1 { get; private set; }
        public int ClanColor2 { get; private set; }

        public void Init(IBadgeAtlas badgeAtlas, IRankAtlas rankAtlas, ClanAtlas clanAtlas, CustomColors customColors)
        {
            _badgeAtlas = badgeAtlas;
            _rankAtlas = rankAtlas;
            _clanAtlas = clanAtlas;
            _customColors = customColors;
        }

        /// <summary>
        /// The clan values are stored, then drawn with the clan atlas and colours from Init.
        /// </summary>
        public void SetClan(string tag, int symbol, int color1, int color2)
        {
            ClanTag = tag;
            ClanSymbol = symbol;
            ClanColor1 = color1;
            ClanColor2 = color2;

            if (_clanTag != null)
            {
                _clanTag.Populate(_clanAtlas, _customColors, tag, symbol, color1, color2);
            }
        }

        /// <summary>
        /// Only PlayerID returns to 0 here; stats, title and colours stay from the previous use.
        /// </summary>
        public override void Release()
        {
            base.Release();
            PlayerID = 0;
        }

        /// <summary>
        /// An unassigned text is skipped, so rows missing a column still work.
        /// </summary>
        private static void SetText(TMP_Text text, string value)
        {
            if (text != null)
            {
                text.text = value;
            }
        }

        private static void SetColor(TMP_Text text, Color color)
        {
            if (text != null)
            {
                text.color = color;
            }
        }
    }
}
