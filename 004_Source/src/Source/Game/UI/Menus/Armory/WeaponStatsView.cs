/*
 * Shows a weapon's five stats (damage, fire rate, range, accuracy, mobility) as pairs of tweening
 * sliders, one pair per stat, each with a fill image whose colour marks whether the weapon's
 * modifier lowers that stat. Injection supplies the colour set and the data service. Awake zeroes
 * every slider and reports missing references. SetWeapon looks up the weapon's type, colours the
 * fills, and pushes the lower and the higher of the base and modified values into the two sliders
 * of each pair. TweenSliders replays all ten sliders in one direction, and SetWeapon needs both
 * injected values before it is called.
 */
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using UnityEngine;
using UnityEngine.UI;
using Weapon = Source.Core.WebServices.Data.Weapon;

namespace Source.Game.UI.Menus.Armory
{
    public sealed class WeaponStatsView : SYBEVANBehaviour, IInitialize
    {
        /// <summary>
        /// Duration handed to every Populate call in SetWeapon, so all ten sliders animate over the
        /// same time.
        /// </summary>
        private const float TotalAnimationTime = 0.33333334f;
        /// <summary>
        /// Supplies the red and green fill colours read by SetSliderColor; cleared in OnDestroy.
        /// </summary>
        private CustomColors _customColors;
        private Weapon _weapon;
        private WeaponType _weaponType;
        private IDataService _dataService;

        /// <summary>
        /// Each base slider pairs with the mod slider of the same stat below. SetWeapon gives the
        /// base slider the smaller of the type's stat and the modified stat, and the mod slider the
        /// larger, so the gap between them is the size of the modifier.
        /// </summary>
        [SerializeField]
        private TweeningSlider _damageBaseSlider;
        [SerializeField]
        private TweeningSlider _fireRateBaseSlider;
        [SerializeField]
        private TweeningSlider _rangeBaseSlider;
        [SerializeField]
        private TweeningSlider _accuracyBaseSlider;
        [SerializeField]
        private TweeningSlider _mobilityBaseSlider;

        // the slider shown on top of the base value
        [SerializeField]
        private TweeningSlider _damageModSlider;
        [SerializeField]
        private TweeningSlider _fireRateModSlider;
        [SerializeField]
        private TweeningSlider _rangeModSlider;
        [SerializeField]
        private TweeningSlider _accuracyModSlider;
        [SerializeField]
        private TweeningSlider _mobilityModSlider;

        //the actual slider fill colours
        [SerializeField]
        private Image _damageFill;
        [SerializeField]
        private Image _fireRateFill;
        [SerializeField]
        private Image _rangeFill;
        [SerializeField]
        private Image _accuracyFill;
        [SerializeField]
        private Image _mobilityFill;

        /// <summary>
        /// Set by the injector; SetWeapon reads it through SetSliderColor, so it must be injected
        /// before any weapon is shown.
        /// </summary>
        [Inject]
        public CustomColors CustomColors
        {
            set { _customColors = value; }
        }

        /// <summary>
        /// Used by SetWeapon to resolve the weapon's type from its WeaponTypeID.
        /// </summary>
        [Inject]
        public IDataService DataService
        {
            set { _dataService = value; }
        }

        /// <summary>
        /// Zeroes each of the ten sliders so they start empty before any weapon is set. Each
        /// unassigned serialized reference is logged rather than dereferenced, so the remaining
        /// sliders are still reset.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            if (_damageBaseSlider != null)
            {
                _damageBaseSlider.value = 0.0f;
            }
            else
            {
                LogError("_damageBaseSlider is null");
            }
            if (_damageModSlider != null)
            {
                _damageModSlider.value = 0.0f;
            }
            else
            {
                LogError("_damageModSlider is null");
            }
            if (_fireRateBaseSlider != null)
            {
                _fireRateBaseSlider.value = 0.0f;
            }
            else
            {
                LogError("_fireRateBaseSlider is null");
            }
            if (_fireRateModSlider != null)
            {
                _fireRateModSlider.value = 0.0f;
            }
            else
            {
                LogError("_fireRateModSlider is null");
            }
            if (_rangeBaseSlider != null)
            {
                _rangeBaseSlider.value = 0.0f;
            }
            else
            {
                LogError("_rangeBaseSlider is null");
            }
            if (_rangeModSlider != null)
            {
                _rangeModSlider.value = 0.0f;
            }
            else
            {
                LogError("_rangeModSlider is null");
            }
            if (_accuracyBaseSlider != null)
            {
                _accuracyBaseSlider.value = 0.0f;
            }
            else
            {
                LogError("_accuracyBaseSlider is null");
            }
            if (_accuracyModSlider != null)
            {
                _accuracyModSlider.value = 0.0f;
            }
            else
            {
                LogError("_accuracyModSlider is null");
            }
            if (_mobilityBaseSlider != null)
            {
                _mobilityBaseSlider.value = 0.0f;
            }
            else
            {
                LogError("_mobilityBaseSlider is null");
            }
            if (_mobilityModSlider != null)
            {
                _mobilityModSlider.value = 0.0f;
            }
            else
            {
                LogError("_mobilityModSlider is null");
            }

            // The fill images are only checked here; they are first used when SetWeapon colours
            // them.
            if (_damageFill == null)
                LogError("_damageFill is null");
            if (_fireRateFill == null)
                LogError("_fireRateFill is null");
            if (_rangeFill == null)
                LogError("_rangeFill is null");
            if (_accuracyFill == null)
                LogError("_accuracyFill is null");
            if (_mobilityFill == null)
                LogError("_mobilityFill is null");
        }

        /// <summary>
        /// Runs after injection, so this is the first point where a missing colour set can be
        /// reported.
        /// </summary>
        public void Initialize()
        {
            if (_customColors == null)
            {
                LogError("_customColors is null");
            }
        }

        /// <summary>
        /// Stops any coroutines this behaviour started before dropping the colour reference.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            StopAllCoroutines();
            _customColors = default;
        }

        /// <summary>
        /// Each call replaces the stored weapon and type, so the view reflects the last weapon
        /// passed. tweenSlidersOnEnable is passed unchanged to every slider's Populate.
        /// </summary>
        public void SetWeapon(Weapon weapon, bool tweenSlidersOnEnable = true)
        {
            _weapon = weapon;
            _weaponType = _dataService.GetWeaponType(weapon.WeaponTypeID);

            // Fills are coloured before the null check below, so they update even when the type
            // lookup returns null. A delta of exactly zero is not negative and gets the green
            // colour.
            SetSliderColor(_damageFill, _weapon.DamageModDelta);
            SetSliderColor(_fireRateFill, _weapon.FireRateModDelta);
            SetSliderColor(_rangeFill, _weapon.RangeModDelta);
            SetSliderColor(_accuracyFill, _weapon.AccuracyModDelta);
            SetSliderColor(_mobilityFill, _weapon.MobilityModDelta);

            // For each stat the base value is min(stat, stat + delta) and the mod value is
            // max(stat, stat + delta). E.g. StatDamage 60 with DamageModDelta -15 gives base 45,
            // mod 60 and a red fill. With +15 it gives base 60, mod 75 and a green fill, and with
            // 0 both are 60.
            if (_weaponType != null && _weapon != null)
            {
                // Base weapon stats
                var damageBaseValue = _weapon.DamageModDelta > 0 ? _weaponType.StatDamage : _weaponType.StatDamage + _weapon.DamageModDelta;
                var fireRateBaseValue = _weapon.FireRateModDelta > 0 ? _weaponType.StatFireRate : _weaponType.StatFireRate + _weapon.FireRateModDelta;
                var rangeBaseValue = _weapon.RangeModDelta > 0 ? _weaponType.StatRange : _weaponType.StatRange + _weapon.RangeModDelta;
                var accuracyBaseValue = _weapon.AccuracyModDelta > 0 ? _weaponType.StatAccuracy : _weaponType.StatAccuracy + _weapon.AccuracyModDelta;
                var mobilityBaseValue = _weapon.MobilityModDelta > 0 ? _weaponType.StatMobility : _weaponType.StatMobility + _weapon.MobilityModDelta;

                // Moddified weapon stats
                var damageModValue = _weapon.DamageModDelta <= 0 ? _weaponType.StatDamage : _weaponType.StatDamage + _weapon.DamageModDelta;
                var fireRateModValue = _weapon.FireRateModDelta <= 0 ? _weaponType.StatFireRate : _weaponType.StatFireRate + _weapon.FireRateModDelta;
                var rangeModValue = _weapon.RangeModDelta <= 0 ? _weaponType.StatRange : _weaponType.StatRange + _weapon.RangeModDelta;
                var accuracyModValue = _weapon.AccuracyModDelta <= 0 ? _weaponType.StatAccuracy : _weaponType.StatAccuracy + _weapon.AccuracyModDelta;
                var mobilityModValue = _weapon.MobilityModDelta <= 0 ? _weaponType.StatMobility : _weaponType.StatMobility + _weapon.MobilityModDelta;

                // Sliders are only populated while this behaviour is active and enabled. Otherwise
                // they keep their previous values even though the colours and the stored weapon
                // have changed.
                if (isActiveAndEnabled)
                {
                    if (_weaponType != null)
                    {
                        _damageBaseSlider.Populate(damageBaseValue, TotalAnimationTime, tweenSlidersOnEnable);
                        _fireRateBaseSlider.Populate(fireRateBaseValue, TotalAnimationTime, tweenSlidersOnEnable);
                        _rangeBaseSlider.Populate(rangeBaseValue, TotalAnimationTime, tweenSlidersOnEnable);
                        _accuracyBaseSlider.Populate(accuracyBaseValue, TotalAnimationTime, tweenSlidersOnEnable);
                        _mobilityBaseSlider.Populate(mobilityBaseValue, TotalAnimationTime, tweenSlidersOnEnable);

                        _damageModSlider.Populate(damageModValue, TotalAnimationTime, tweenSlidersOnEnable);
                        _fireRateModSlider.Populate(fireRateModValue, TotalAnimationTime, tweenSlidersOnEnable);
                        _rangeModSlider.Populate(rangeModValue, TotalAnimationTime, tweenSlidersOnEnable);
                        _accuracyModSlider.Populate(accuracyModValue, TotalAnimationTime, tweenSlidersOnEnable);
                        _mobilityModSlider.Populate(mobilityModValue, TotalAnimationTime, tweenSlidersOnEnable);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the same direction to all ten sliders; the values they animate to come from the
        /// last Populate in SetWeapon.
        /// </summary>
        public void TweenSliders(bool up)
        {
            _damageBaseSlider.TweenSlider(up);
            _fireRateBaseSlider.TweenSlider(up);
            _rangeBaseSlider.TweenSlider(up);
            _accuracyBaseSlider.TweenSlider(up);
            _mobilityBaseSlider.TweenSlider(up);

            _damageModSlider.TweenSlider(up);
            _fireRateModSlider.TweenSlider(up);
            _rangeModSlider.TweenSlider(up);
            _accuracyModSlider.TweenSlider(up);
            _mobilityModSlider.TweenSlider(up);
        }

        /// <summary>
        /// Negative modifiers get RedModStat; zero or positive ones get GreenModStat.
        /// </summary>
        private void SetSliderColor(Image modFill, float modValue)
        {
            modFill.color = modValue < 0f ? _customColors.RedModStat : _customColors.GreenModStat;
        }
    }
}
