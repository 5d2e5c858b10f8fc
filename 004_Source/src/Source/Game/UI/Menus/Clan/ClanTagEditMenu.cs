/*
 * Lets the player pick a clan tag's symbol and two colors from three carousels, previews the
 * result live, and writes the choice back to the clan record on confirm. Initialize builds the
 * symbol sprite list and wires each carousel's change and focus callbacks. OnMenuTransitionIn then
 * takes a ClanData from the menu context, copies its tag values into working fields and moves the
 * carousels to match. Each change handler updates a working field and redraws the preview. The
 * clan object itself is written only when confirm succeeds with two different colors.
 */
using SYBEVAN.DependencyInjection;
using Source.Core.Util;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Clan
{
    public sealed class ClanTagEditMenu : MenuView, IDisposable
    {
        [Inject]
        private ClanAtlas ClanAtlas { get; set; }

        [Inject]
        private CustomColors CustomColors { get; set; }

        [Inject]
        private BlockingMessage BlockingMessage { get; set; }

        [SerializeField]
        private ClanTag _previewClanTag;

        [SerializeField]
        private PressedButton _confirmButton;

        [SerializeField]
        private ImageCarousel _symbolCarousel;

        [SerializeField]
        private ImageCarousel _primaryColorCarousel;

        [SerializeField]
        private ImageCarousel _secondaryColorCarousel;

        [SerializeField]
        private Image _primaryColorStrikethrough;

        [SerializeField]
        private Image _secondaryColorStrikethrough;

        /// <summary>
        /// The ClanData received as menu context; confirm writes into this same object, so whoever
        /// opened the menu with it sees the edited values.
        /// </summary>
        private ClanData _clan;

        private Sprite[] _symbolSprites;

        /// <summary>
        /// Working copies of the tag, edited by the carousels: _tagSymbol equals the atlas index of
        /// the sprite shown, and the two colors are positions in CustomColors.ClanColors stored as
        /// the carousel reports them.
        /// </summary>
        private int _tagSymbol;
        private int _tagColor1;
        private int _tagColor2;


        protected override void Awake()
        {
            base.Awake();

            if (_confirmButton != null)
            {
                // Hooked once here and removed again in Dispose.
                _confirmButton.onClick.AddListener(OnConfirmPressed);
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            int imageCount = ClanAtlas.Count - 2; /* Subtract the checkmark and edit symbols */
            _symbolSprites = new Sprite[imageCount];

            // Carousel index i shows atlas sprite i + 1; with an atlas of 10 sprites the array
            // holds 8 entries, atlas sprites 1 through 8.
            for (int i = 0; i < imageCount; i++)
            {
                _symbolSprites[i] = ClanAtlas.GetSprite(i + 1); /* Offset to skip our checkmark */
            }

            if (_symbolCarousel != null)
            {
                _symbolCarousel.Init(_symbolSprites, OnSymbolChanged, OnSymbolCarouselFocused);
            }

            if (_primaryColorCarousel != null)
            {
                _primaryColorCarousel.Init(CustomColors.ClanColors, OnPrimaryColorChanged, OnPrimaryColorCarouselFocused);
            }

            if (_secondaryColorCarousel != null)
            {
                _secondaryColorCarousel.Init(CustomColors.ClanColors, OnSecondaryColorChanged, OnSecondaryColorCarouselFocused);
            }
        }

        protected override void OnMenuTransitionIn(object menuContext)
        {
            _clan = menuContext as ClanData;
            if (_clan == null)
            {
                LogError("A ClanData is required to open this menu");
            }

            _tagSymbol = _clan.TagSymbol;
            _tagColor1 = _clan.TagColor1;
            _tagColor2 = _clan.TagColor2;

            Populate();
        }

        public void Dispose()
        {
            if (_confirmButton != null)
            {
                _confirmButton.onClick.RemoveListener(OnConfirmPressed);
            }

            ClanAtlas = null;
            CustomColors = null;
        }

        private void Populate()
        {
            if (_symbolCarousel != null)
            {
                // Undoes the +1 from OnSymbolChanged, so symbol 4 selects carousel index 3; a
                // stored symbol of 0 is clamped to index 0, while _tagSymbol keeps 0 until the
                // carousel changes it.
                int tagArrayIndex = Mathf.Max(0, _tagSymbol - 1);
                _symbolCarousel.SetIndex(tagArrayIndex);
            }

            if (_primaryColorCarousel != null)
            {
                _primaryColorCarousel.SetIndex(_tagColor1);
            }

            if (_secondaryColorCarousel != null)
            {
                _secondaryColorCarousel.SetIndex(_tagColor2);
            }

            RefreshClanTag();
        }

        private void RefreshClanTag()
        {
            if (_previewClanTag != null)
            {
                // Draws the clan's own tag text with the working symbol and colors, not the values
                // saved on the clan.
                _previewClanTag.Populate(ClanAtlas, CustomColors, _clan.tag, _tagSymbol, _tagColor1, _tagColor2);
            }
        }

        private void RefreshStrikethrough()
        {
            if (_primaryColorStrikethrough != null)
            {
                // Both strikethrough images show only while the two colors match, which is the
                // same condition that blocks confirm.
                _primaryColorStrikethrough.gameObject.SetActive(_tagColor1 == _tagColor2);
            }

            if (_secondaryColorStrikethrough != null)
            {
                _secondaryColorStrikethrough.gameObject.SetActive(_tagColor1 == _tagColor2);
            }
        }

        private void OnSymbolChanged(int index)
        {
            // Stores the atlas index of the chosen sprite, so carousel index 0 becomes symbol 1.
            _tagSymbol = index + 1;
            RefreshClanTag();
        }

        private void OnPrimaryColorChanged(int index)
        {
            _tagColor1 = index;
            RefreshStrikethrough();
            RefreshClanTag();
        }

        private void OnSecondaryColorChanged(int index)
        {
            _tagColor2 = index;
            RefreshStrikethrough();
            RefreshClanTag();
        }

        private void OnConfirmPressed()
        {
            // Matching colors are refused with a 1.5 second message, and the clan is left
            // unchanged.
            if (_tagColor1 == _tagColor2)
            {
                BlockingMessage.Display("You cannot choose two of the same color", 1.5f);
            }
            else
            {
                // The clan is written only on this branch, and then the menu pops back to the
                // previous screen.
                _clan.TagSymbol = _tagSymbol;
                _clan.TagColor1 = _tagColor1;
                _clan.TagColor2 = _tagColor2;

                RequestActiveMenuSignal.Fire(ScreenTransitionType.Pop, ScreenId.Back, true);
            }
        }

        private void OnSymbolCarouselFocused()
        {
            if (_symbolCarousel != null)
            {
                // Only the focused carousel stays highlighted; the other two are cleared.
                _primaryColorCarousel.SetHighlighted(false);
                _secondaryColorCarousel.SetHighlighted(false);
                _symbolCarousel.SetHighlighted(true);
            }
        }

        private void OnPrimaryColorCarouselFocused()
        {
            if (_primaryColorCarousel != null)
            {
                _primaryColorCarousel.SetHighlighted(true);
                _secondaryColorCarousel.SetHighlighted(false);
                _symbolCarousel.SetHighlighted(false);
            }
        }

        private void OnSecondaryColorCarouselFocused()
        {
            if (_secondaryColorCarousel != null)
            {
                _primaryColorCarousel.SetHighlighted(false);
                _secondaryColorCarousel.SetHighlighted(true);
                _symbolCarousel.SetHighlighted(false);
            }
        }
    }
}
