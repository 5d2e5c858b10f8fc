/*
 * Draws a pawn's health bar as three stacked sliders for health, shield and super shield, plus a
 * tween slider that drains away the lost amount after damage. Init must run first to set max
 * health. SetHealth, SetShield and RegisterHit then store new values and redraw the sliders at
 * once. Each frame, LateUpdate advances the drain, fades or restores the bar's visibility, and
 * pulses the local player's fill colour when health is low. SetTeamColor sets the friendly,
 * local-player and spectate flags that pick the colour and decide whether the bar is always shown.
 */
using Source.Core;
using Source.Core.FTUE;
using Source.Core.Util;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Overlay
{
    /// <summary>
    /// This is the view for the health bar.
    /// </summary>
    public sealed class HealthBarMeter : SYBEVAN.SYBEVANBehaviour
    {
        #region Variables

        private bool _isLocalPlayer;
        private bool _isFriendlyToLocalPlayer;
        private bool _isSpectateMode;
        /// <summary>
        /// Health before the latest SetHealth; it is used to spot a respawn (0 to full) and to
        /// restore the normal fill colour once health leaves the low range.
        /// </summary>
        private int _prevHealth;
        private int _maxHealth;
        private int _maxShield;
        private int _maxSuperShield;
        /// <summary>
        /// Total the bar displayed when the latest change arrived; the drain tween runs from it
        /// towards NewTotal.
        /// </summary>
        private int _oldTotal;
        private int _newHealth;
        private int _newShield;
        private int _newSuperShield;
        /// <summary>
        /// Drain tween progress; a value of 1 or more means no drain is running.
        /// </summary>
        private float _t;
        private float _lastHitTime;
        private float _lastFullHealthTime;
        private float _originalBarWidth;
        /// <summary>
        /// Set by RegisterHit; when it is true, being below max health alone doesn't keep an enemy
        /// bar visible.
        /// </summary>
        private bool _invisible;
        /// <summary>
        /// Current vertical scale of the bar, driven from 1 down to 0 while it fades out.
        /// </summary>
        private float _verticalScale;

        #region Serialized

        [SerializeField] private CustomColors _customColors;
        [SerializeField] private Canvas _canvas;
        [SerializeField] private GameObject _healthTextObj;
        [SerializeField] private RectTransform _barTransform;
        [SerializeField] private TMP_Text _healthText;
        [SerializeField] private Slider _tweenSlider;
        [SerializeField] private Slider _shieldSlider;
        [SerializeField] private Slider _superShieldSlider;
        [SerializeField] private Slider _healthSlider;
        [SerializeField] private Image _tweenFillImage;
        [SerializeField] private Image _healthFillImage;
        [SerializeField] private float _tPerSecond;
        [SerializeField] private float _showEnemyHitDuration;
        [SerializeField] private float _disappearDuration;
        [SerializeField] private bool _showEnemyHealthWhenHurt;
        [SerializeField] private int _lowHealthThreshold;
        [SerializeField] [Range(0f, 1f)] private float _lowHealthPulseSpeed;
        [SerializeField] private float _shieldBarScaleWidth;

        #endregion

        #endregion

        /// <summary>
        /// MaxTotal is the denominator for every slider, so each slider shows a share of health
        /// plus both shields.
        /// </summary>
        private int NewTotal { get { return _newHealth + _newShield + _newSuperShield; } }
        private int MaxTotal { get { return _maxHealth + _maxShield + _maxSuperShield; } }

        #region Main

        protected override void Awake()
        {
            base.Awake();

            // Baseline width that UpdateScale multiplies when shield capacity changes the bar's
            // total.
            _originalBarWidth = _barTransform.sizeDelta.x;
            _oldTotal = _maxHealth;
            _newHealth = _maxHealth;
            // Starts with no drain tween running and the bar at full height.
            _t = 1f;
            _verticalScale = 1f;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Only the local player's bar registers for FTUE steps in SetTeamColor, so only it
            // unregisters.
            if (_isLocalPlayer)
            {
                FTUEStepChangedSignal.Instance?.UnRegister(OnFTUEStepChanged);
            }
        }

        private void LateUpdate()
        {
            #region Visibility Logic

            bool triggerHurtVisibility = false;

            //If we're checking for triggering our hurt visibility, calculate that first
            if (_showEnemyHealthWhenHurt)
            {
                //This is true when _lastHitTime is greater than now - _showEnemyHitDuration
                triggerHurtVisibility = _lastHitTime > Time.time - _showEnemyHitDuration;

                //This is true if we're not max hp, and it has been less than _showEnemyHitDuration since we were last at max hp
                if (!_invisible && !triggerHurtVisibility)
                {
                    // Unless the last hit was flagged invisible, any health below max keeps the
                    // bar shown, and so does the period right after health returned to full.
                    triggerHurtVisibility = _newHealth != _maxHealth || _lastFullHealthTime > Time.time - _showEnemyHitDuration;
                }
            }

            // Friendly and spectated bars are always visible; enemy bars need the hurt trigger
            // above.
            bool shouldBeVisible = _isFriendlyToLocalPlayer || _isSpectateMode || triggerHurtVisibility;

            //If this is visible and we shouldn't be, scale down the health bar and then make the canvas invisible
            if (_canvas.enabled && !shouldBeVisible)
            {
                //Don't tween out if we're back to full health, hide immediately
                if (_prevHealth == 0 && _newHealth == _maxHealth)
                {
                    _verticalScale = 0f;
                    _canvas.enabled = false;
                }
                else
                {
                    // Shrinks linearly: with _disappearDuration 0.5 the scale drops by 2 per
                    // second and reaches zero after about half a second, when the canvas is
                    // disabled.
                    _verticalScale -= Time.deltaTime / _disappearDuration;

                    _transform.localScale = new Vector3(1f, _verticalScale);

                    if (_verticalScale <= 0f)
                    {
                        _canvas.enabled = false;
                    }
                }
            }
            //If this isn't visible and we should be, scale this back up to full size and then enable the canvas to make it visible
            else if (!_canvas.enabled && shouldBeVisible)
            {
                _verticalScale = 1f;
                _transform.localScale = new Vector3(1f, _verticalScale);

                _canvas.enabled = true;
            }
            //We're visible and we should be, just make sure we're full scale and visible
            else if (_verticalScale < 1f)
            {
                _verticalScale = 1f;
                _transform.localScale = new Vector3(1f, _verticalScale);
            }

            #endregion

            #region Low Health Pulse Color Logic

            if (_isLocalPlayer)
            {
                if (_newHealth < _lowHealthThreshold)
                {
                    // Each frame red fades slightly while green and blue are multiplied by
                    // _lowHealthPulseSpeed; once green falls under 0.1 the colour snaps back to
                    // the normal local colour, so the fill pulses. For example, starting from
                    // green 1 with speed 0.9, green drops below 0.1 after 22 frames.
                    Color red = _healthFillImage.color;
                    red.r *= 0.99f;
                    red.g *= _lowHealthPulseSpeed;
                    red.b *= _lowHealthPulseSpeed;

                    if (red.g < 0.1f)
                    {
                        red = _customColors.LocalPlayerAlias.Text;
                    }

                    _healthFillImage.color = red;
                }
                else if (_prevHealth < _lowHealthThreshold)
                {
                    // Restores the normal colour once health is back at or above the threshold, on
                    // frames where _prevHealth still holds the low value.
                    _healthFillImage.color = _customColors.LocalPlayerAlias.Text;
                }
            }

            #endregion

            #region Tween Logic

            // No drain is drawn when the tween has finished or the total didn't drop; the tween
            // slider then shows zero.
            if (_t >= 1f || _oldTotal <= NewTotal)
            {
                SetTweenSlider(0);
            }
            else
            {
                // For example, with old total 80, new total 50 and _tPerSecond 2, after 0.25
                // seconds _t is 0.5 and the tween slider shows 65.
                _t += _tPerSecond * Time.deltaTime;
                int t = GetDisplayHealthAndShield();
                SetTweenSlider(t);
            }

            #endregion
        }

        #endregion

        #region Public Attributes

        /// <summary>
        /// Must be called before SetHealth, whose guard rejects a zero max health; it starts the
        /// bar full.
        /// </summary>
        public void Init(int maxHealth)
        {
            _maxHealth = maxHealth;
            SetHealth(maxHealth);
        }

        /// <summary>
        /// Stores the flags LateUpdate uses for visibility and sets the fill colour, text and sort
        /// order. For the local player during an active FTUE, it also registers for step changes
        /// and applies the current visibility at once.
        /// </summary>
        public void SetTeamColor(bool isFriendlyToLocalPlayer, bool isLocalPlayer, bool isSpectateMode)
        {
            _isLocalPlayer = isLocalPlayer;
            _isFriendlyToLocalPlayer = isFriendlyToLocalPlayer;
            _isSpectateMode = isSpectateMode;

            Color outColor;

            if (isLocalPlayer)
            {
                outColor = _customColors.LocalPlayerAlias.Text;

                if (FTUEService.Instance?.IsActive == true)
                {
                    FTUEStepChangedSignal.Instance?.Register(OnFTUEStepChanged);

                    OnFTUEStepChanged(null, false);
                }
            }
            else
            {
                outColor = isFriendlyToLocalPlayer ? _customColors.FriendlyAlias.Text : _customColors.EnemyAlias.Text;
            }

            _healthFillImage.color = outColor;
            _tweenFillImage.color = Color.white;
            _healthTextObj.SetActive(isLocalPlayer);
            _canvas.sortingOrder = isLocalPlayer ? 1 : 0;
        }

        private void SetTweenSlider(int total)
        {
            // Clamping keeps a total outside 0..MaxTotal from pushing the slider past its ends.
            total = Mathf.Clamp(total, 0, MaxTotal);
            _tweenSlider.value = total / (float)MaxTotal;
        }

        private void UpdateSlidersAndText()
        {
            int health = _newHealth;
            int shield = _newShield;
            int superShield = _newSuperShield;
            int totalHealth = NewTotal;

            // The text shows the raw total before clamping, so it can exceed what the bars show.
            _healthText.text = SYBEVAN.Utility.LUTUtility.GetIntStringFromLUT(totalHealth);

            health = Mathf.Clamp(health, 0, _maxHealth);
            shield = Mathf.Clamp(shield, 0, _maxShield);
            superShield = Mathf.Clamp(superShield, 0, _maxSuperShield);

            // Values are cumulative: with health 60, shield 20, max health 100 and max shield 50,
            // the health and shield sliders read 0.4 and about 0.53.
            _healthSlider.value = health / (float)MaxTotal;
            _shieldSlider.value = (health + shield) / (float)MaxTotal;
            _superShieldSlider.value = (health + shield + superShield) / (float)MaxTotal;
        }

        private int GetDisplayHealthAndShield()
        {
            // Interpolates the displayed total by _t and truncates it to an int; with _t at 1 it
            // returns NewTotal.
            return (int)Mathf.Lerp(_oldTotal, NewTotal, Mathf.Clamp01(_t));
        }

        private void UpdateScale()
        {
            // Widens the bar by a share of the extra capacity: MaxTotal 150 with
            // _shieldBarScaleWidth 0.5 gives scalar 1.5 and a width 1.25 times the original, while
            // MaxTotal 100 leaves it unchanged.
            float scalar = MaxTotal / 100f;
            float scaleWidth = 1 + ((scalar - 1) * _shieldBarScaleWidth);
            Vector2 sizeDelta = _barTransform.sizeDelta;
            sizeDelta.x = _originalBarWidth * scaleWidth;
            _barTransform.sizeDelta = sizeDelta;
        }

        public void SetHealth(int health)
        {
            // Rejects calls made before Init set a max health.
            if (_maxHealth == 0)
            {
                _logger.LogError("Max health must be set before setting health");
                return;
            }

            // Taking the displayed value rather than the old target lets a second hit during a
            // drain continue from what is on screen.
            _oldTotal = GetDisplayHealthAndShield();
            _prevHealth = _newHealth;
            _newHealth = health;

            if (_newHealth == _maxHealth)
            {
                _lastFullHealthTime = Time.time;
            }

            //Scale could be zero or hidden, so reset all visibility values
            if (health <= 0)
            {
                // Death also zeroes the hit and full-health times, so neither keeps an enemy bar
                // triggered.
                _verticalScale = 1f;
                _lastHitTime = 0f;
                _lastFullHealthTime = 0f;
            }

            UpdateSlidersAndText();
            ResetTween();
        }

        public void SetShield(int shield, int maxShield, int superShield, int maxSuperShield)
        {
            bool prevShieldVisible = _newShield > 0;
            bool newShieldVisible = shield > 0;
            bool prevSuperShieldVisible = _newSuperShield > 0;
            bool newSuperShieldVisible = superShield > 0;

            // A layer appearing or disappearing changes MaxTotal, so the old and new totals no
            // longer sit on one scale.
            bool shieldVisibilityChanged = prevShieldVisible != newShieldVisible || prevSuperShieldVisible != newSuperShieldVisible;

            _oldTotal = GetDisplayHealthAndShield();
            _newShield = shield;
            _newSuperShield = superShield;
            // An empty shield adds no capacity, so the bar returns to health-only proportions.
            _maxShield = newShieldVisible ? maxShield : 0;
            _maxSuperShield = newSuperShieldVisible ? maxSuperShield : 0;

            UpdateSlidersAndText();

            if (!shieldVisibilityChanged)
            {
                ResetTween();
            }
            else
            {
                // The bar is resized and the drain skipped, since the tween would otherwise be
                // measured against a different MaxTotal.
                UpdateScale();
                _t = 1f;
            }
        }

        /// <summary>
        /// This determines the tween needed to eventually make displayed health match the actual health.
        /// </summary>
        private void ResetTween()
        {
            //Just tween if the health dropped.
            //The health can go up from a health pickup, but the tween doesn't look good in that case
            if (_oldTotal > NewTotal)
            {
                // Restarting at 0 with the slider on the old displayed total makes the drain begin
                // where the bar was.
                _t = 0;
                SetTweenSlider(_oldTotal);
            }
            else
            {
                _t = 1;
            }
        }

        /// <summary>
        /// Records the hit time that LateUpdate compares against _showEnemyHitDuration; invisible
        /// is stored for the below-max visibility rule.
        /// </summary>
        public void RegisterHit(bool invisible)
        {
            _invisible = invisible;
            _lastHitTime = Time.time;
        }

        #endregion

        private void OnFTUEStepChanged(FTUEStep newStep, bool isCompleted)
        {
            if (_isLocalPlayer)
            {
                // This toggles the canvas GameObject, which is separate from the canvas enabled
                // flag that LateUpdate uses for visibility.
                _canvas.gameObject.SetActive(FTUEService.Instance.HasUIVisibilityFlag(FTUEUIVisibility.PlayerHealthBar));
            }
            else
            {
                _logger.LogWarning("{0} called on non-localPlayer {1}", nameof(OnFTUEStepChanged), nameof(HealthBarMeter));
            }
        }
    }
}
