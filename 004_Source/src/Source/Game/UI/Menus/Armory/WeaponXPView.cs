/*
 * Animates a weapon type's XP bar and its "current/max" text within the current level, and plays
 * an icon animation when an XP particle finishes. Init binds the weapon type and resets state, and
 * SetXP turns a level and total XP into XP within that level and the level's span. Tween or
 * TweenWithFanfare then runs a coroutine from the last shown value to the new one. The shown value
 * is stored back each frame, so each tween starts where the previous one stopped, and a level rise
 * recorded between SetXP calls makes the bar fill, wrap to empty and refill.
 */
using System.Collections;
using Source.Core.WebServices.Data;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Utility;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Armory
{
    public sealed class WeaponXPView : SYBEVANBehaviour, IInitialize, IDisposable
    {
        private const float StandardAnimationTime = 0.25f;
        private const float FanfareAnimationTime = 0.75f;
        private const string BoldXPFormat = "<b>{0}</b>/{1}";
        private const string StandardXPFormat = "{0}/{1}";

        private WeaponType _weaponType;
        /// <summary>
        /// Running tween coroutine; both tween methods stop it first so two coroutines never write
        /// the bar at once.
        /// </summary>
        private SYBEVANCoroutine _tween;

        private int _xp;
        private int _maxXP;
        private int _initialXP;
        private bool _isAtMaxLevel;

        private int _currentLevel;
        /// <summary>
        /// Set by SetXP when the level rises between two calls, and cleared once the tween has
        /// filled the bar to the top.
        /// </summary>
        private bool _isLevelingUp;

        [SerializeField]
        private Slider _xpSlider;
        [SerializeField]
        private TMP_Text _xpText;
        [SerializeField]
        private TMP_Text _levelText;
        [SerializeField]
        private RectTransform _attractorTarget;
        [SerializeField]
        private XPIcon _xpIcon;

        [Inject]
        private ParticleLifetimeCompleteSignal ParticleLifetimeCompleteSignal { get; set; }

        public RectTransform AttractorLocator
        {
            get
            {
                return this._attractorTarget;
            }
        }

        public int CurrentXPGain
        {
            get
            {
                return this._xp;
            }
        }

        protected override void Awake()
        {
            base.Awake();
        }

        public void Initialize()
        {
            this.ParticleLifetimeCompleteSignal.Register(this.OnParticleLifetimeComplete);
        }

        public void Dispose()
        {
            this.ParticleLifetimeCompleteSignal?.UnRegister(this.OnParticleLifetimeComplete);
            this.ParticleLifetimeCompleteSignal = null;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (this._tween != null && this._tween.IsRunning)
            {
                this._tween.Stop();
            }
            this._tween = null;
        }

        /// <summary>
        /// Must run before SetXP, which only logs an error without a weapon type. Resetting
        /// _currentLevel to 0 means the next SetXP never counts as a level rise.
        /// </summary>
        public void Init(WeaponType weaponType)
        {
            this._weaponType = weaponType;

            if (this._xpSlider != null)
            {
                this._xpSlider.value = 0.0f;
            }

            this._initialXP = 0;
            this._currentLevel = 0;
            this._isLevelingUp = false;
            this._isAtMaxLevel = false;
        }

        public void SetXP(int level, int xp)
        {
            if (this._weaponType != null)
            {
                int levelXP = WeaponUtils.GetLevelXP(this._weaponType, level);
                int xpGoal = WeaponUtils.GetXPToCompleteLevel(this._weaponType, level);

                // Level 0 stands for "no level yet", so only a later call with a higher level
                // flags a rise.
                if (_currentLevel != 0 && !_isLevelingUp)
                {
                    this._isLevelingUp = this._currentLevel < level;
                }

                this._currentLevel = level;

                // GetXPToCompleteLevel falls back to the level's own XP when there is no next
                // goal, so equal values mean the top level, or a level absent from the goals where
                // both are 0.
                this._isAtMaxLevel = xpGoal == levelXP;

                // At the top level the bar is shown full using the previous level's span: level 5
                // at 1200 and level 4 at 900 gives 300/300.
                if (this._isAtMaxLevel)
                {
                    int xpForCachedLevel = WeaponUtils.GetLevelXP(this._weaponType, level - 1);
                    int lastLevelSpan = levelXP - xpForCachedLevel;
                    this._xp = lastLevelSpan;
                    this._maxXP = lastLevelSpan;
                }
                else
                {
                    // E.g. level 3 at 500, level 4 at 900 and 650 total XP gives 150/400.
                    this._xp = xp - levelXP;
                    this._maxXP = xpGoal - levelXP;
                }

                if (this._levelText != null)
                {
                    this._levelText.text = string.Format("LVL {0}", LUTUtility.GetIntStringFromLUT(level));
                }
            }
            else
            {
                LogError("You must initialize the xp view with a weapon type");
            }
        }

        public void Tween(bool up = true)
        {
            if (this._tween != null && this._tween.IsRunning)
            {
                this._tween.Stop();
            }
            // A coroutine cannot start on an inactive object, so the tween is skipped while
            // hidden.
            if (gameObject.activeInHierarchy)
            {
                this._tween = SYBEVANStartCoroutine(this.TweenInternal(up, false, StandardAnimationTime));
            }
        }

        public void TweenWithFanfare(bool up = true)
        {
            if (this._tween != null && this._tween.IsRunning)
            {
                _tween.Stop();
            }

            this._tween = SYBEVANStartCoroutine(TweenInternal(up, true, FanfareAnimationTime));
        }

        private IEnumerator TweenInternal(bool up, bool boldTween, float totalAnimDuration)
        {
            // If nothing to tween - abort
            if (this._xpSlider == null || this._xpText == null || (up && this._isAtMaxLevel && this._initialXP == this._xp))
            {
                // Without the slider or text there is nothing to draw, and a full top-level bar
                // already at its value needs no animation.
                yield break;
            }

            float timer = 0.0f;
            float initialXP = this._initialXP;
            float endXP = (up) ? this._xp : 0.0f;
            string xpFormat = boldTween ? BoldXPFormat : StandardXPFormat;

            _xpText.text = string.Format(xpFormat, initialXP, this._maxXP);
            float lerpTarget = endXP;
            float animDuration = totalAnimDuration;
            float secondLerpTime = totalAnimDuration;

            // A level rise splits the run into two legs: old value up to _maxXP, then 0 up to the
            // new value, with time shared by XP covered. Initial 300, max 400 and end 100 give
            // legs of 100 and 100, each taking half of totalAnimDuration.
            if (up && this._isLevelingUp)
            {
                lerpTarget = this._maxXP;

                float xp1AnimDuration = this._maxXP - initialXP;
                float combinedXP = xp1AnimDuration + endXP;
                animDuration = totalAnimDuration * (xp1AnimDuration / combinedXP);

                secondLerpTime = totalAnimDuration - animDuration;
            }

            while (timer < animDuration)
            {
                timer += Time.deltaTime;
                float t = Mathf.Clamp01(timer / animDuration);

                int currentXP = (int)Mathf.Lerp(initialXP, lerpTarget, t);
                // Below the top level a full bar is the wrap point, so it is shown as 0 rather
                // than max.
                if (!this._isAtMaxLevel && currentXP == this._maxXP)
                {
                    currentXP = 0;
                }

                _xpText.text = String.Format(xpFormat, currentXP, this._maxXP);
                _xpSlider.value = (currentXP / (float)this._maxXP);
                this._initialXP = currentXP;
                yield return null;
                // Checked after the frame yields, so the full bar is drawn once before the second
                // leg restarts from 0 with the remaining time.
                if (up && this._isLevelingUp && t > 0.999f)
                {
                    this._isLevelingUp = false;
                    lerpTarget = endXP;
                    initialXP = 0;
                    timer = 0.0f;
                    animDuration = secondLerpTime;

                }
            }

            // The final text always uses the plain format, dropping the bold of a fanfare tween.
            _xpText.text = String.Format(StandardXPFormat, endXP, this._maxXP);
        }

        private void OnParticleLifetimeComplete(ParticleAttractor.ParticleType particleType)
        {
            if (particleType == ParticleAttractor.ParticleType.Xp)
            {
                this._xpIcon.PlayAnimation();
            }
        }

    }
}
