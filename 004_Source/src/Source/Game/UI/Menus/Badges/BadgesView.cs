/*
 * Runs the badge collection menu. On transition in it subscribes to alert events and clears the
 * glow and equipped marks. It then fills every category view, shows the unlocked/total count and
 * marks the profile's equipped badge. Selecting an entry fills the detail panel. If the badge is
 * unlocked and not equipped, it also sends an EditBadge request, whose reply moves the equipped
 * mark and updates the cached profile badge ID. _selectedEntry and _equippedEntry record which
 * entry glows and which shows the equipped frame, so only one of each is lit. Category views line
 * up with DataService.BadgeCategtories by index.
 */
using Source.Core.Audio;
using Source.Core.Caches;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using SYBEVAN.DependencyInjection;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Badges
{
    public class BadgesView : MenuView
    {
        /// <summary>
        /// Read in parallel with DataService.BadgeCategtories. The list needs at least as many
        /// views as there are categories, or indexing throws.
        /// </summary>
        [SerializeField] private List<BadgeCategoryView> _badgeCategoryViews = null;
        [SerializeField] private Image _selectedBadgeImage = null;
        [SerializeField] private Image _innerRarityBorderImage = null;
        [SerializeField] private Image _outerRarityBorderImage = null;
        [SerializeField] private TextMeshProUGUI _selectedBadgeTitleText = null;
        [SerializeField] private TextMeshProUGUI _selectedBadgeRarityText = null;
        [SerializeField] private TextMeshProUGUI _badgeCompletionText = null;
        [SerializeField] public AudioEvent _buttonPressAudioEvent = null;
        [SerializeField] private AudioEvent _badgeEquippedAudioEvent = null;

        /// <summary>
        /// The entry whose glow is on; SelectEntry turns the old one off before switching.
        /// </summary>
        private BadgeEntry _selectedEntry = null;
        /// <summary>
        /// The entry showing the equipped frame; SetSelectedBadgeAsEquipped and OnEditBadge clear
        /// it before moving it.
        /// </summary>
        private BadgeEntry _equippedEntry = null;
        /// <summary>
        /// Set in Awake to the one-argument OnEditBadge overload, which applies a reply to
        /// whichever entry is selected when it arrives.
        /// </summary>
        private ResponseHandler<EditBadgeResponse> _onEditBadge;

        [Inject] private BadgeEntryFactory BadgeEntryFactory { get; set; }
        [Inject] private IDataService DataService { get; set; }
        [Inject] private IPlayerCache PlayerCache { get; set; }
        [Inject] private IBadgeAtlas BadgeAtlas { get; set; }
        [Inject] private IClientAPIService ClientAPIService { get; set; }
        [Inject] private Spinner Spinner { get; set; }
        [Inject] public CustomColors CustomColors { get; private set; }
        [Inject] public AlertService AlertService { get; private set; }
        [Inject] public IAudioService AudioService { get; set; }

        protected override void Awake()
        {
            base.Awake();

            _onEditBadge = OnEditBadge;
        }

        /// <summary>
        /// Names each category view from its category; skipped when DataService was not injected.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            if (DataService != null)
            {
                List<BadgeCategory> categories = DataService.BadgeCategtories;
                for (int i = 0; i < categories.Count; ++i)
                {
                    _badgeCategoryViews[i].Init(this, categories[i].Name);
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Removing a handler that was never added does nothing, so this is harmless after
            // OnMenuTransitionOut has already unsubscribed.
            if (AlertService != null)
            {
                AlertService.AlertAdded -= OnAlertAddedOrRemoved;
                AlertService.AlertRemoved -= OnAlertAddedOrRemoved;
            }

            BadgeEntryFactory = null;
            DataService = null;
            PlayerCache = null;
            BadgeAtlas = null;
            ClientAPIService = null;
            Spinner = null;
            CustomColors = null;
            AlertService = null;
        }

        /// <summary>
        /// Clears the glow and equipped marks left from the last visit, so a stale highlight does
        /// not survive the repopulate that follows.
        /// </summary>
        private void ResetState()
        {
            if (_selectedEntry != null)
            {
                _selectedEntry.SetGlow(false);
                _selectedEntry = null;
            }

            if (_equippedEntry != null)
            {
                _equippedEntry.SetEquipped(false);
                _equippedEntry = null;
            }
        }

        /// <summary>
        /// Each category view reports its own total and unlocked counts through out parameters,
        /// which are summed. For example, 3 of 10 plus 5 of 8 shows "8 / 18".
        /// </summary>
        private void Populate()
        {
            int totalCount = 0;
            int unlockedCount = 0;

            Color lockedTintColor = CustomColors.BadgeLockedTintColor;
            List<BadgeCategory> badgeCategories = DataService.BadgeCategtories;
            for (int i = 0; i < badgeCategories.Count; ++i)
            {
                _badgeCategoryViews[i].Populate(i, BadgeAtlas, DataService, PlayerCache.UserData.Badges, BadgeEntryFactory, AlertService, out int categoryTotalCount, out int categoryUnlockedCount, lockedTintColor);
                totalCount += categoryTotalCount;
                unlockedCount += categoryUnlockedCount;
            }

            _badgeCompletionText.text = $"{unlockedCount} / {totalCount}";
        }

        /// <summary>
        /// Order matters: subscribe first, clear the old marks, fill the categories, and only then
        /// ask a category view to equip the profile's badge.
        /// </summary>
        protected override void OnMenuTransitionIn(object menuContext)
        {
            AlertService.AlertAdded += OnAlertAddedOrRemoved;
            AlertService.AlertRemoved += OnAlertAddedOrRemoved;

            ResetState();
            Populate();
            SelectEquippedBadge(PlayerCache.UserData.Profile.BadgeID);
        }

        /// <summary>
        /// Unsubscribes so alert events no longer reach this view while it is hidden, then hides
        /// each category's badge alerts.
        /// </summary>
        protected override void OnMenuTransitionOut()
        {
            AlertService.AlertAdded -= OnAlertAddedOrRemoved;
            AlertService.AlertRemoved -= OnAlertAddedOrRemoved;

            List<BadgeCategory> badgeCategories = DataService.BadgeCategtories;
            for (int i = 0; i < badgeCategories.Count; ++i)
            {
                _badgeCategoryViews[i].HideBadgeAlerts();
            }
        }

        /// <summary>
        /// Turns the glow to the new entry, plays the click sound and fills the detail panel. If
        /// the badge is already equipped, it only marks it equipped. If it is unlocked, it sends an
        /// equip request. A locked badge changes only the panel. The badge's alert is removed in
        /// every case.
        /// </summary>
        public void SelectEntry(BadgeEntry selectedEntry, int badgeID, bool isBadgeUnlocked)
        {
            if (_selectedEntry != null)
            {
                _selectedEntry.SetGlow(false);
            }

            // The returned badge is used without a null check, so the ID must exist in
            // DataService.
            Badge selectedBadge = DataService.GetBadge(badgeID);
            _selectedEntry = selectedEntry;
            _selectedEntry.SetGlow(true);
            PlayBadgesEntryClickAudioEvent();

            // Same rule as BadgeEntry.Populate: a mystery badge's details stay hidden only while
            // it is locked.
            if (selectedBadge.IsMystery && !isBadgeUnlocked)
            {
                _selectedBadgeTitleText.text = "MYSTERY BADGE";
                _selectedBadgeRarityText.text = "Earn this badge in-game to find out more.";
                _selectedBadgeImage.sprite = BadgeAtlas.GetSprite("BadgeMissing");
                Color color = CustomColors.Common.Stroke;
                _innerRarityBorderImage.color = color;
                _outerRarityBorderImage.color = color;
            }
            else
            {
                _selectedBadgeTitleText.text = selectedBadge.Name;

                string rarityName;
                Color rarityColor;
                switch ((BountyRarity)selectedBadge.RarityID)
                {
                    case BountyRarity.Common:
                        rarityName = "COMMON";
                        rarityColor = CustomColors.Common.ModName;
                        break;
                    case BountyRarity.Rare:
                        rarityName = "RARE";
                        rarityColor = CustomColors.Rare.ModName;
                        break;
                    case BountyRarity.Epic:
                        rarityName = "EPIC";
                        rarityColor = CustomColors.Epic.ModName;
                        break;
                    case BountyRarity.Legendary:
                        rarityName = "LEGENDARY";
                        rarityColor = CustomColors.Legendary.ModName;
                        break;
                    default:
                        rarityName = string.Empty;
                        rarityColor = Color.white;
                        break;
                }

                _selectedBadgeRarityText.text = rarityName;
                _selectedBadgeRarityText.color = rarityColor;
                // Keeps each border's current alpha and takes only the RGB from the rarity colour.
                _innerRarityBorderImage.color = rarityColor.WithA(_innerRarityBorderImage.color.a);
                _outerRarityBorderImage.color = rarityColor.WithA(_outerRarityBorderImage.color.a);
                _selectedBadgeImage.sprite = BadgeAtlas.GetSprite(selectedBadge.Asset);
            }

            // If the badge is already the profile's equipped badge, no server call is made.
            int equippedBadgeId = PlayerCache.UserData.Profile.BadgeID;
            if (_selectedEntry.BadgeID == equippedBadgeId)
            {
                SetSelectedBadgeAsEquipped();
            }
            else if (isBadgeUnlocked)
            {
                // The spinner runs until OnEditBadge turns it off, which happens whether the
                // request succeeds or fails.
                _selectedEntry.SetSpinner(Spinner, true);
                // The reply applies to the entry that made this request, even if another badge
                // has been selected since.
                BadgeEntry requestEntry = _selectedEntry;
                ClientAPIService.EditBadge(badgeID, response => OnEditBadge(response, requestEntry));
            }

            if (selectedEntry != null)
            {
                AlertService.RemoveAlert(AlertType.Badge, badgeID);
            }
        }

        /// <summary>
        /// Moves the equipped frame from the previous entry to the selected one. If they are the
        /// same entry, it is switched off and back on and stays equipped.
        /// </summary>
        private void SetSelectedBadgeAsEquipped()
        {
            if (_equippedEntry != null)
            {
                _equippedEntry.SetEquipped(false);
            }

            _equippedEntry = _selectedEntry;
            _selectedEntry.SetEquipped(true);
        }

        /// <summary>
        /// CategoryID is treated as 1-based. A badge in category 2 is looked up at index 1, and a
        /// CategoryID of 0 would index -1 and throw.
        /// </summary>
        private void SelectEquippedBadge(int equippedBadgeID)
        {
            Badge badge = DataService.GetBadge(equippedBadgeID);
            int categoryIndex = badge.CategoryID - 1;
            _badgeCategoryViews[categoryIndex].Equip(equippedBadgeID);
        }

        public void PlayBadgesEntryClickAudioEvent()
        {
            AudioService.Play(_buttonPressAudioEvent);
        }

        private void OnEditBadge(EditBadgeResponse response)
        {
            OnEditBadge(response, _selectedEntry);
        }

        /// <summary>
        /// On success the equipped frame moves to the requesting entry. The cached profile badge ID
        /// is taken from the response, not from the request, and the equip sound plays. A failed
        /// request changes nothing but the spinner.
        /// </summary>
        private void OnEditBadge(EditBadgeResponse response, BadgeEntry entry)
        {
            if (response.Success)
            {
                if (_equippedEntry != null)
                {
                    _equippedEntry.SetEquipped(false);
                }
                _equippedEntry = entry;
                entry.SetEquipped(true);
                PlayerCache.UserData.Profile.BadgeID = response.BadgeData.BadgeID;
                AudioService.Play(_badgeEquippedAudioEvent);
            }
            // Always stops the spinner, so a failed request does not leave it running.
            entry.SetSpinner(Spinner, false);
        }

        /// <summary>
        /// Only badge alerts matter here. The category views are asked in order, and the search
        /// stops at the first one that returns true for the ID.
        /// </summary>
        private void OnAlertAddedOrRemoved(AlertType type, int id)
        {
            if (type == AlertType.Badge)
            {
                for (int i = 0; i < _badgeCategoryViews.Count; ++i)
                {
                    if (_badgeCategoryViews[i].UpdateBadgeAlert(id, false))
                    {
                        break;
                    }
                }
            }
        }
    }
}
