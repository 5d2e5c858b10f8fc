/*
 * Fills one weapon slot of an end-of-round loadout: the weapon name, the card image, an XP slider
 * animated from the previous to the new level and XP, the XP gained, and a mod-unlocked message
 * tinted by the unlocked weapon's rarity. Populate requests the card sprite from the injected
 * visual data service. The sprite arrives through OnSnapLoaded, which keeps it so OnDestroy can
 * release it together with the visual data it was loaded for. Initialize checks the injected
 * services and Awake the serialized references, both only by logging.
 */
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.ResourceServices;
using Source.Core.Util;
using Source.Core.UI;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using Source.Game.Data;
using Source.Game.UI.Menus.Armory;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Lobby.EndRound
{
    public sealed class LoadoutWeaponEntry : SYBEVANBehaviour, IInitialize
    {
        /// <summary>
        /// The {0} placeholder receives the rarity's mod name colour in hex, which sets the
        /// TextMeshPro colour tag around "MODS". The later tag is a fixed literal.
        /// </summary>
        private const string ModsUnlockedText =
            "NEW <#{0}>MODS <#FFCC33>UNLOCKED!";

        private IVisualDataService _visualDataService;
        private IDataService _dataService;
        private CustomColors _customColors;

        /// <summary>
        /// Kept after Populate so OnDestroy can release the sprite against the same visual data it
        /// was requested with.
        /// </summary>
        private WeaponVisualData _weaponVisualData;
        /// <summary>
        /// Set only when a load reports it has fully finished, so it stays null until then.
        /// </summary>
        private Sprite _weaponCardSprite;

        [SerializeField]
        private TMP_Text _modUnlockedText;

        [SerializeField]
        private TMP_Text _modUnlockedFadeText;

        [SerializeField]
        private TMP_Text _weaponText;

        [SerializeField]
        private AE_AnimateSlider _xpView;

        [SerializeField]
        private Image _weaponIcon;

        [SerializeField]
        private Image _weaponIconFade;

        [SerializeField]
        private Transform _xpGainedIcon;

        [SerializeField]
        private TMP_Text _xpGainedText;

        [Inject]
        public IDataService DataService
        {
            set
            {
                _dataService = value;
            }
        }

        [Inject]
        public IVisualDataService VisualDataService
        {
            set
            {
                _visualDataService = value;
            }
        }

        [Inject]
        public CustomColors CustomColors
        {
            set
            {
                _customColors = value;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            if (_modUnlockedText == null)
            {
                LogError(
                    "_modUnlockedText is null!");
            }

            if (_modUnlockedFadeText == null)
            {
                LogError(
                    "_modUnlockedFadeText is null!");
            }

            if (_weaponText == null)
            {
                LogError(
                    "_weaponText is null!");
            }

            if (_xpView == null)
            {
                LogError(
                    "_xpView is null!");
            }

            if (_weaponIcon == null)
            {
                LogError(
                    "_weaponIcon is null!");
            }

            if (_weaponIconFade == null)
            {
                LogError(
                    "_weaponIconFade is null!");
            }

            if (_xpGainedText == null)
            {
                LogError(
                    "_xpGainedText is null!");
            }
        }

        public void Initialize()
        {
            if (_dataService == null)
            {
                LogError(
                    "_dataService is null!");
            }

            if (_visualDataService == null)
            {
                LogError(
                    "_visualDataService is null!");
            }

            if (_customColors == null)
            {
                LogError(
                    "_customColors is null!");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_weaponVisualData != null)
            {
                // Release runs whenever visual data was looked up, even if no sprite has arrived
                // yet; in that case the sprite passed is null.
                _visualDataService.ReleaseWeaponCardSprite(
                    _weaponVisualData,
                    _weaponCardSprite);
            }

            _dataService = null;
            _visualDataService = null;
            _customColors = null;
        }

        public void Populate(
            string levelUpParam,
            WeaponType weaponType,
            Weapon modUnlocked,
            PlayerWeaponType oldInventory,
            PlayerWeaponType newInventory)
        {
            if (_weaponText != null && weaponType != null)
            {
                _weaponText.text = weaponType.Name;
            }

            if (_dataService != null
                && weaponType != null)
            {
                // The card art comes from the base weapon of this type, not from the unlocked mod.
                var weapon = _dataService.GetBaseWeapon(
                    weaponType.ID);

                _weaponVisualData
                    = _visualDataService.GetWeapon(
                        weapon.ID);

                _visualDataService.LoadWeaponCardSprite(
                    _weaponVisualData,
                    OnSnapLoaded);
            }

            if (_xpView != null)
            {
                // A missing new state counts as level 1 with 0 XP.
                int levelB;
                int xpB;
                if (newInventory != null)
                {
                    levelB = newInventory.LevelID;
                    xpB = newInventory.XP;
                }
                else
                {
                    levelB = 1;
                    xpB = 0;
                }

                int levelA;
                int xpA;
                // A missing previous state also counts as level 1 with 0 XP. For example, previous
                // null and new level 3 with 500 XP animates from 1/0 to 3/500 and shows "+500".
                if (oldInventory != null)
                {
                    levelA = oldInventory.LevelID;
                    xpA = oldInventory.XP;
                    // A stored level of 0 is logged but still passed to the slider.
                    if (levelA == 0)
                    {
                        _logger.LogError(
                            "Weapon {0} is at level 0",
                            oldInventory.ID);
                    }
                }
                else
                {
                    levelA = 1;
                    xpA = 0;
                }

                // The slider gets a callback that gives the XP needed to finish a given level of
                // this weapon type.
                _xpView.Populate(
                    levelUpParam,
                    levelA,
                    levelB,
                    xpA,
                    xpB,
                    (level) =>
                    {
                        return WeaponUtils.GetXPToCompleteLevel(
                            weaponType,
                            level);
                    });

                if (_xpGainedText != null)
                {
                    // For example, 900 to 1200 XP shows "+300". A zero or negative difference
                    // hides both the text and its icon.
                    var xpGained = xpB - xpA;
                    if (xpGained > 0)
                    {
                        _xpGainedText.text = "+" + xpGained;
                    }
                    else
                    {
                        _xpGainedText.gameObject.SetActive(false);
                        if (_xpGainedIcon != null)
                        {
                            _xpGainedIcon.gameObject.SetActive(false);
                        }
                    }
                }
            }

            // With no unlocked mod, this block does not run, so the mod texts and the fade icon
            // colour keep their existing values.
            if (modUnlocked != null)
            {
                var palette = WeaponUtils.RarityToColorPalette(
                    _customColors,
                    _logger,
                    modUnlocked.RarityID);

                if (palette != null)
                {
                    var color = palette.ModName;

                    if (_modUnlockedText != null
                        && _modUnlockedFadeText != null)
                    {
                        var text = string.Format(ModsUnlockedText, color.ToHex());

                        // The main and fade texts get the same string.
                        _modUnlockedText.text = text;
                        _modUnlockedFadeText.text = text;
                    }

                    if (_weaponIconFade != null)
                    {
                        _weaponIconFade.color = color;
                    }
                }
            }
        }

        /// <summary>
        /// Callback from LoadWeaponCardSprite. Calls with isFullyLoaded false are ignored, so the
        /// icons change, and a sprite is stored for release, only for the final sprite.
        /// </summary>
        private void OnSnapLoaded(
            Sprite sprite,
            bool isFullyLoaded)
        {
            if (isFullyLoaded)
            {
                _weaponCardSprite = sprite;
                if (_weaponIcon != null)
                {
                    _weaponIcon.sprite = _weaponCardSprite;
                }
                if (_weaponIconFade != null)
                {
                    _weaponIconFade.sprite = _weaponCardSprite;
                }
            }
        }
    }
}
