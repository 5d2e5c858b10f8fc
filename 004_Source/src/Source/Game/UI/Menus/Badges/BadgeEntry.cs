/*
 * Shows one badge cell and reports clicks on it to BadgesView. Populate fills the sprite, the
 * rarity-coloured borders and the locked tint from a Badge, and caches its ID and unlocked flag.
 * BadgesView then drives the cell through SetGlow, SetEquipped, SetSpinner and SetAlerted. A click
 * passes the cached ID and flag to BadgesView.SelectEntry, so Populate must run before the first
 * click. Awake adds the click listener and OnDestroy removes it.
 */
using Source.Core.Audio;
using Source.Core.Util;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using SYBEVAN.DependencyInjection.Factories;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Badges
{
    public class BadgeEntry : MonoPoolable
    {
        [SerializeField] private PressedButton _button = null;
        [SerializeField] private Image _badgeImage = null;
        [SerializeField] private Image _glowImage = null;
        [SerializeField] private Image _equippedFrameImage = null;
        [SerializeField] private Image _innerRarityBorderImage = null;
        [SerializeField] private Image _outerRarityBorderImage = null;
        [SerializeField] private TextMeshProUGUI _equippedText = null;
        [SerializeField] private SpinnerTarget _spinnerTarget = null;
        [SerializeField] private GameObject _burst = null;
        [SerializeField] private CustomColors _customColors = null;
        [SerializeField] private GameObject _alertLayout = null;

        /// <summary>
        /// Set by Populate and passed to BadgesView.SelectEntry on click, where it decides whether
        /// an equip request can be sent.
        /// </summary>
        private bool _isUnlocked = false;

        /// <summary>
        /// Set only by Populate; BadgesView compares it with the profile's equipped badge ID.
        /// </summary>
        public int BadgeID { get; private set; }
        /// <summary>
        /// Must be assigned from outside; while it is null, clicks do nothing.
        /// </summary>
        public BadgesView BadgesView { get; set; }

        protected override void Awake()
        {
            base.Awake();

            // The button reference is optional; without it the entry never reports clicks.
            if (_button != null)
            {
                _button.onClick.AddListener(OnClicked);
            }
        }

        /// <summary>
        /// Drops the badge sprite when the entry is released, so it no longer holds the atlas
        /// sprite.
        /// </summary>
        public override void Release()
        {
            base.Release();

            // Clear textures
            if (_badgeImage != null)
            {
                _badgeImage.sprite = null;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_button != null)
            {
                _button.onClick.RemoveListener(OnClicked);
            }
        }

        /// <summary>
        /// Expects non-null badge, atlas and _customColors. A mystery badge that is still locked
        /// gets the placeholder sprite and the Common stroke colour, hiding its real art and
        /// rarity. Any other badge shows its own asset and rarity colour.
        /// </summary>
        public void Populate(IBadgeAtlas badgeAtlas, Badge badge, bool isUnlocked, Color lockedTintColor)
        {
            BadgeID = badge.ID;
            _isUnlocked = isUnlocked;

            if (badge.IsMystery && !_isUnlocked)
            {
                _badgeImage.sprite = badgeAtlas.GetSprite("BadgeMissing");
                // Unlike the other branch, this assigns the full stroke colour, alpha included.
                Color color = _customColors.Common.Stroke;
                _innerRarityBorderImage.color = color;
                _outerRarityBorderImage.color = color;
            }
            else
            {
                _badgeImage.sprite = badgeAtlas.GetSprite(badge.Asset);

                Color color;
                // RarityID values outside the four known rarities fall back to white.
                switch ((BountyRarity)badge.RarityID)
                {
                    case BountyRarity.Common:
                        color = _customColors.Common.ModName;
                        break;
                    case BountyRarity.Rare:
                        color = _customColors.Rare.ModName;
                        break;
                    case BountyRarity.Epic:
                        color = _customColors.Epic.ModName;
                        break;
                    case BountyRarity.Legendary:
                        color = _customColors.Legendary.ModName;
                        break;
                    default:
                        color = Color.white;
                        break;
                }

                if (_isUnlocked)
                {
                    // WithA keeps each border's current alpha, so only the RGB comes from the
                    // rarity colour.
                    _innerRarityBorderImage.color = color.WithA(_innerRarityBorderImage.color.a);
                    _outerRarityBorderImage.color = color.WithA(_outerRarityBorderImage.color.a);
                }
                else
                {
                    // Unity multiplies colours component by component: a rarity colour (1, 0.5, 0)
                    // times a tint (0.5, 0.5, 0.5, 1) gives (0.5, 0.25, 0), with the alpha
                    // unchanged.
                    _innerRarityBorderImage.color = color.WithA(_innerRarityBorderImage.color.a) * lockedTintColor;
                    _outerRarityBorderImage.color = color.WithA(_outerRarityBorderImage.color.a) * lockedTintColor;
                }
            }

            // Runs for both branches, so a locked mystery badge is tinted too.
            _badgeImage.color = _isUnlocked ? Color.white : lockedTintColor;
        }

        /// <summary>
        /// The glow image and the burst object are always switched together; BadgesView uses this
        /// to mark the selected entry.
        /// </summary>
        public void SetGlow(bool isGlowActive)
        {
            _glowImage.enabled = isGlowActive;
            _burst.SetActive(isGlowActive);
        }

        public void SetEquipped(bool isEquipped)
        {
            _equippedFrameImage.enabled = isEquipped;
            _equippedText.enabled = isEquipped;
        }

        /// <summary>
        /// The Spinner is shared and passed in; this entry supplies only the target it spins on.
        /// </summary>
        public void SetSpinner(Spinner spinner, bool isSpinnerActive)
        {
            spinner.SetIsSpinning(isSpinnerActive, _spinnerTarget);
        }

        /// <summary>
        /// The alert layout is optional; without it this call does nothing.
        /// </summary>
        public void SetAlerted(bool isAlerted)
        {
            if (_alertLayout != null)
            {
                _alertLayout.SetActive(isAlerted);
            }
        }

        /// <summary>
        /// Does nothing while BadgesView is unassigned.
        /// </summary>
        public void OnClicked()
        {
            if (BadgesView != null)
            {
                BadgesView.SelectEntry(this, BadgeID, _isUnlocked);

                BadgesView.PlayBadgesEntryClickAudioEvent();
            }
        }
    }
}
