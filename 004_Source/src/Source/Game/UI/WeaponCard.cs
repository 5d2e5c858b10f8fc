/*
 * Drives a pooled card that shows one weapon: its names, rarity colours, glow effects, craftable
 * icon and owned count. SetWeapon clears the old effects, passes the weapon to the CardView and
 * hides the trihex and mod name. When the CardView raises Loaded, OnCardViewLoaded applies the
 * rarity palette and effects and shows those parts again. SetCardTint fades parts for unowned
 * weapons, and SetNewBalance animates the count. Services arrive through setter-only injected
 * properties; Initialize only reports the ones that are missing.
 */
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Factories;
using SYBEVAN.Utility;
using Source.Core.Caches;
using Source.Core.Tweens;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using Source.Game.UI.Gameplay;
using Source.Game.UI.Menus.Armory;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI
{
    public class WeaponCard : AnimateUIElement, IDisplayable, IInitialize, IPoolable
    {
        private const float LockedAlpha = 0.7f;

        /// <summary>
        /// Seconds the count takes to run to its new value in TweenBalance.
        /// </summary>
        private const float TweenDuration = 0.5f;

        /// <summary>
        /// Alpha that SetCardTint gives the trihex glow and card stroke when the weapon is not
        /// owned.
        /// </summary>
        private const float DesaturationStrength = 0.2f;

        /// <summary>
        /// These setter-only properties just store into the private fields below; Initialize logs
        /// any that are still null.
        /// </summary>
        [Inject]
        public IVisualDataService VisualDataService
        {
            set => _visualDataService = value;
        }
        [Inject]
        public IDataService DataService
        {
            set => _dataService = value;
        }
        [Inject]
        public CustomColors CustomColors
        {
            set => _customColors = value;
        }
        [Inject]
        public IPlayerCache PlayerCache
        {
            set => _playerCache = value;
        }
        [Inject]
        public ITween<int> BalanceTweener { set => _balanceTweener = value; }

        /// <summary>
        /// Create sets this to true and Release to false; Display does not change it.
        /// </summary>
        public bool Active
        {
            get => _active;
            set => _active = value;
        }

        /// <summary>
        /// The weapon from the last SetWeapon call; Clear, ClearWeapon and Release leave it as it
        /// is.
        /// </summary>
        public Weapon Weapon => _weapon;

        public Image WeaponCardImage => _cardView.WeaponCardImage;

        [Header("Weapon")]
        [SerializeField]
        private TextMeshProUGUI _weaponFamilyName;
        [SerializeField]
        private TextMeshProUGUI _weaponModName;
        [SerializeField]
        private CardView _cardView;
        [SerializeField]
        private Image _familyNameBar;
        [SerializeField]
        private Image _cardStroke;

        [Header("TriHex")]
        [SerializeField]
        private Image _trihexBackground;
        [SerializeField]
        private Image _trihexGlow;
        [SerializeField]
        private Image _trihexStroke;

        [Header("Mods")]
        [SerializeField]
        private Image _modBackground;
        [SerializeField]
        private Image _modStroke;
        [SerializeField]
        private TMP_Text _modBalance;
        [SerializeField]
        private Image _modCraftIcon;

        [Header("Effects")]
        [SerializeField]
        private Transform _cardEffectPrefabRoot;
        /// <summary>
        /// One set of effect objects per rarity; SetRarity turns on one set, and Clear turns all of
        /// them off.
        /// </summary>
        [SerializeField]
        private GameObject[] _commonGlowEffects;
        [SerializeField]
        private GameObject[] _rareGlowEffects;
        [SerializeField]
        private GameObject[] _epicGlowEffects;
        [SerializeField]
        private GameObject[] _legendaryGlowEffects;
        /// <summary>
        /// SetCardTint fades only the rare, epic and legendary combos; the common combo is never
        /// touched here.
        /// </summary>
        [SerializeField]
        private EffectCombo _commonEffectCombo;
        [SerializeField]
        private EffectCombo _rareGlowEffectCombo;
        [SerializeField]
        private EffectCombo _epicGlowEffectCombo;
        [SerializeField]
        private EffectCombo _legendaryGlowEffectCombo;
        [SerializeField]
        private DropCounter _dropCounter;

        private GameObject _weaponInstance;
        private IVisualDataService _visualDataService;
        private IDataService _dataService;
        private CustomColors _customColors;
        private bool _active;
        private Weapon _weapon;
        private IPlayerCache _playerCache;
        private ITween<int> _balanceTweener;
        /// <summary>
        /// The count last shown; it is the start value of the next balance tween.
        /// </summary>
        private int _currentBalance;

        private bool _isOwned;

        /// <summary>
        /// Subscribes to the card view's Loaded event so that rarity visuals wait for the weapon
        /// image; OnDestroy removes the subscription. A missing name bar is only logged.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (_familyNameBar == null)
            {
                LogError($"{nameof(_familyNameBar)} has not been hooked up in the inspector!");
            }
            if (_cardView != null)
            {
                _cardView.Loaded += OnCardViewLoaded;
            }
            else
            {
                LogError($"{nameof(_cardView)} has not been hooked up in the inspector!");
            }
        }

        /// <summary>
        /// Failed injection is logged but not stopped, so later calls such as SetWeapon(int) still
        /// use the null fields.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            if (_visualDataService == null)
            {
                LogError("injection failed, IVisualDataService is null.");
            }

            if (_dataService == null)
            {
                LogError("injection failed, reference to IDataService is null.");
            }

            if (_customColors == null)
            {
                LogError("injection failed, CustomColors is null!");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_cardView != null)
            {
                _cardView.Loaded -= OnCardViewLoaded;
                _cardView.ClearSprite();
            }
        }

        /// <summary>
        /// SetCardTint changes only alpha and keeps each colour's RGB. SetRarity assigns whole
        /// palette colours, so a Loaded event after this call overwrites these alphas; tint after
        /// the card view has loaded.
        /// </summary>
        public void SetCardTint(bool isOwned)
        {
            _cardView.SetCardTint(isOwned);
            if (_trihexGlow != null)
            {
                Color trihexGlowColor = _trihexGlow.color;
                trihexGlowColor.a = isOwned ? 1f : DesaturationStrength;
                _trihexGlow.color = trihexGlowColor;
            }

            if (_cardStroke)
            {
                Color cardStrokeColor = _cardStroke.color;
                cardStrokeColor.a = isOwned ? 1f : DesaturationStrength;
                _cardStroke.color = cardStrokeColor;
            }

            // Alpha for the mod name text and the effect combos; unowned weapons use the lower
            // value.
            float textAlpha = isOwned ? 1.0f : 0.31f;
            if (_weaponModName)
            {
                Color c = _weaponModName.color;
                c.a = textAlpha;
                _weaponModName.color = c;
            }

            if (_rareGlowEffectCombo)
            {
                _rareGlowEffectCombo.SetAlpha(textAlpha);
            }

            if (_epicGlowEffectCombo)
            {
                _epicGlowEffectCombo.SetAlpha(textAlpha);
            }

            if (_legendaryGlowEffectCombo)
            {
                _legendaryGlowEffectCombo.SetAlpha(textAlpha);
            }

            // The drop counter gets the owned state and is enabled only for owned weapons.
            if (_dropCounter)
            {
                _dropCounter.SetWeaponOwnedState(isOwned);
                _dropCounter.SetEnabled(isOwned);
            }
        }

        /// <summary>
        /// Shows or hides the GameObject only, without the pool bookkeeping that Create and Release
        /// do.
        /// </summary>
        public void Display(bool show = true)
        {
            gameObject.SetActive(show);
        }

        /// <summary>
        /// Looks the weapon up by ID; if none is found, it logs and leaves the card as it was.
        /// </summary>
        public void SetWeapon(int id)
        {
            Weapon weapon = _dataService.GetWeapon(id);
            if (weapon != null)
            {
                SetWeapon(weapon);
            }
            else
            {
                LogError("Unable to find Weapon with ID: {0}", id);
            }
        }

        /// <summary>
        /// A null weapon returns at once, so the previous weapon stays shown. Clear runs first so
        /// no old rarity effects stay lit.
        /// </summary>
        public void SetWeapon(Weapon weapon)
        {
            if (weapon == null)
            {
                return;
            }
            Clear();
            _weapon = weapon;

            string weaponModName = weapon.Name;
            string weaponFamilyName = null;
            if (_weapon.WeaponType != null)
            {
                weaponFamilyName = weapon.WeaponType.Name;
            }

            if (_cardView != null)
            {
                _cardView.SetWeapon(_weapon);
            }

            if (_weaponFamilyName != null)
            {
                _weaponFamilyName.text = weaponFamilyName;
            }
            // The mod name, trihex background and glow stay hidden until OnCardViewLoaded turns
            // them back on.
            if (_weaponModName != null)
            {
                _weaponModName.enabled = false;
                _weaponModName.text = weaponModName;
            }

            if (_trihexBackground != null)
            {
                _trihexBackground.enabled = false;
            }

            if (_trihexGlow != null)
            {
                _trihexGlow.enabled = false;
            }

            // The icon shows only when rarity is above 0, a recipe exists and the player can craft
            // it. With no cache or no icon this step is skipped, and the icon keeps its last
            // state.
            if (_playerCache != null && _modCraftIcon != null)
            {
                WeaponRecipe weaponRecipe = _dataService.GetWeaponRecipe(weapon.ID);
                SetCraftable(weapon.RarityID > 0 && weaponRecipe != null && _playerCache.CanCraftWeapons(weaponRecipe));
            }
        }

        /// <summary>
        /// Applies the rarity-1 palette and common effects at once, without waiting for a Loaded
        /// event.
        /// </summary>
        public void ClearWeapon()
        {
            Clear();
            SetRarity(1);
        }

        /// <summary>
        /// Takes the colours from WeaponUtils for this rarity; the mod stroke uses the trihex
        /// stroke colour. For effects, 0 and 1 both use common, and 2, 3 and 4 use rare, epic and
        /// legendary. Any other ID logs and passes null, so no effects light. Other sets are not
        /// turned off here, which relies on an earlier Clear: after Clear, SetRarity(3) lights only
        /// the epic set.
        /// </summary>
        private void SetRarity(int rarityID)
        {
            WeaponCardPalette colorPalette = WeaponUtils.RarityToColorPalette(_customColors, _logger, rarityID);
            if (_trihexBackground != null)
            {
                _trihexBackground.color = colorPalette.TriHexBackground;
            }
            if (_weaponFamilyName != null)
            {
                _weaponFamilyName.color = colorPalette.WeaponName;
            }
            if (_weaponModName != null)
            {
                _weaponModName.color = colorPalette.ModName;
            }
            if (_cardStroke != null)
            {
                _cardStroke.color = colorPalette.Stroke;
            }
            if (_trihexStroke != null)
            {
                _trihexStroke.color = colorPalette.TriHexStroke;
            }
            if (_trihexGlow != null)
            {
                _trihexGlow.color = colorPalette.TriHexGlow;
            }
            if (_familyNameBar != null)
            {
                _familyNameBar.color = colorPalette.NameBar;
            }
            if (_modBackground != null)
            {
                _modBackground.color = colorPalette.CounterTriHexBackground;
            }
            if (_modStroke != null)
            {
                _modStroke.color = colorPalette.TriHexStroke;
            }

            GameObject[] activeEffects = null;
            switch (rarityID)
            {
                case 0:
                case 1:
                    activeEffects = _commonGlowEffects;
                    break;
                case 2:
                    activeEffects = _rareGlowEffects;
                    break;
                case 3:
                    activeEffects = _epicGlowEffects;
                    break;
                case 4:
                    activeEffects = _legendaryGlowEffects;
                    break;
                default:
                    _logger.LogError($"Unsupported rarity ID: {rarityID}");
                    break;
            }

            SetEffects(activeEffects, true);
        }

        /// <summary>
        /// Shows the new count at once, without a tween, and stores it as the start value for the
        /// next tween.
        /// </summary>
        public void SetAmount(int weaponAmount)
        {
            _currentBalance = weaponAmount;
            if (_modBalance != null)
            {
                _modBalance.text = _currentBalance.GetIntStringFromLUT();
            }
        }

        /// <summary>
        /// Runs through a coroutine, so the card's GameObject must be active when this is called.
        /// </summary>
        public void SetNewBalance(int newTotal)
        {
            StartCoroutine(TweenBalance(newTotal));
        }

        /// <summary>
        /// Counts from the shown value to newTotal over 0.5 s with a cubic ease-out. The text shows
        /// the tween value each frame, and the tweener advances after each yield. For example, 10
        /// to 25 climbs quickly and then slows, and the exact 25 is written at the end. With no
        /// balance text, nothing happens and _currentBalance keeps its old value.
        /// </summary>
        private IEnumerator TweenBalance(int newTotal)
        {
            if (_modBalance != null)
            {
                _balanceTweener.Start(_currentBalance, newTotal, EasingTypes.CubicOut, TweenDuration);
                while (_balanceTweener.State == TweenState.Running)
                {
                    _modBalance.text = _balanceTweener.Value.GetIntStringFromLUT();
                    yield return null;
                    _balanceTweener.Update();
                }

                _balanceTweener.Stop();
                _modBalance.text = newTotal.GetIntStringFromLUT();
                _currentBalance = newTotal;
            }
        }

        public void SetCraftable(bool craftable)
        {
            if (_modCraftIcon != null)
            {
                _modCraftIcon.enabled = craftable;
            }
        }

        /// <summary>
        /// Shows the pooled card and marks it active.
        /// </summary>
        public void Create()
        {
            _active = true;
            if (gameObject != null)
            {
                gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Hides the card, then turns off all effects and clears the sprite; the weapon reference
        /// stays.
        /// </summary>
        public void Release()
        {
            _active = false;
            if (gameObject != null)
            {
                gameObject.SetActive(false);
            }
            Clear();
        }

        private void Clear()
        {
            SetEffects(_commonGlowEffects, false);
            SetEffects(_rareGlowEffects, false);
            SetEffects(_epicGlowEffects, false);
            SetEffects(_legendaryGlowEffects, false);

            if (_cardView != null)
            {
                _cardView.ClearSprite();
            }
        }

        /// <summary>
        /// A null array, or null entries in it, are skipped.
        /// </summary>
        private static void SetEffects(GameObject[] rarityEffects, bool active)
        {
            if (rarityEffects != null)
            {
                for (int i = 0; i < rarityEffects.Length; i++)
                {
                    if (rarityEffects[i] != null)
                    {
                        rarityEffects[i].SetActive(active);
                    }
                }
            }
        }

        /// <summary>
        /// Clears only the image; colours, effects and texts stay as they are.
        /// </summary>
        internal void ClearWeaponImage()
        {
            if (_cardView != null)
            {
                _cardView.ClearSprite();
            }
        }

        /// <summary>
        /// Uses the current weapon's rarity, or 1 when no weapon has been set, then shows again the
        /// parts that SetWeapon hid.
        /// </summary>
        private void OnCardViewLoaded()
        {
            if (_weapon != null)
            {
                SetRarity(_weapon.RarityID);
            }
            else
            {
                SetRarity(1);
            }

            if (_trihexBackground != null)
            {
                _trihexBackground.enabled = true;
            }

            if (_trihexGlow != null)
            {
                _trihexGlow.enabled = true;
            }

            if (_weaponModName != null)
            {
                _weaponModName.enabled = true;
            }
        }
    }
}
