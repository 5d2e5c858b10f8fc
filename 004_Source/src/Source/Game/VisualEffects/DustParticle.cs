/*
 * A pooled dust effect with a left and a right sprite/animator pair. ShowEffect enables one side,
 * or both for Air, and plays the shared state on it. Update then adds up frame time until it
 * exceeds the length of the right animator's first clip, stops both animators, marks the effect
 * finished and calls the completion handler with this instance. Awake reads that clip, so the
 * timing needs the right animator assigned and uses its clip length even when only the left side
 * plays. IsFinished and the handler are exposed to whatever owns the effect, so it can poll or be
 * notified.
 */
using SYBEVAN;
using SYBEVAN.DependencyInjection.Factories;
using UnityEngine;

namespace Source.Game.VisualEffects
{
    public sealed class DustParticle : MonoPoolable
    {
        private AnimationEvent _event;
        private bool _played = false;
        private bool _finished = false;
        private float _animationTimer = 0f;
        private AnimationClip _clip;
        
        private OnAnimationComplete _onAnimationComplete;

        private static readonly string StateName = "SmokeJumpController";

        #region Serialized Fields
        
        [SerializeField] private SpriteRenderer _leftDustParticleEffectRenderer;
        [SerializeField] private SpriteRenderer _rightDustParticleEffectRenderer;
        [SerializeField] private Animator _leftDustParticleAnimator;
        [SerializeField] private Animator _rightDustParticleAnimator;
        #endregion // Serialized Fields

        public OnAnimationComplete OnAnimationCompleteHandler
        {
            get => _onAnimationComplete;
            set => _onAnimationComplete = value;
        }

        public bool IsFinished
        {
            get => _finished; 
            set => _finished = value;
        }

        /// <summary>
        /// Appends a ToggleSprite event at the end of the right animator's first clip.
        /// AnimationClip assets are shared, so the event is added only when the clip does not
        /// already carry it.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            if(_rightDustParticleAnimator != null)
            {
                // Only the first clip in the controller is used, both for the event and, through
                // _clip, for the timeout in Update.
                _clip = _rightDustParticleAnimator.runtimeAnimatorController.animationClips[0];
                _event = new AnimationEvent();
                _event.intParameter = 10;
                _event.time = _clip.length;
                _event.functionName = "ToggleSprite";
                if (!System.Array.Exists(_clip.events, e => e.functionName == _event.functionName))
                {
                    _clip.AddEvent(_event);
                }
            }
        }

        private void Update()
        {
            // The timer adds Time.deltaTime, so it follows the time scale; at timeScale 0 the
            // effect never finishes.
            if (_played)
            {
                // The effect completes on the first frame after the total passes the clip length,
                // so it can end up to a frame late.
                if (_animationTimer > _clip.length)
                {
                    _animationTimer = 0f;
                    _finished = true;
                    _played = false;
                    _rightDustParticleAnimator.StopPlayback();
                    _leftDustParticleAnimator.StopPlayback();
                    // The handler gets this instance, so one handler can serve many effects.
                    _onAnimationComplete?.Invoke(this);
                }
                else
                {
                    _animationTimer += Time.deltaTime;
                }
            }
        }

        /// <summary>
        /// Nothing happens unless all four references are set. Any other enum value starts the
        /// timer but plays nothing and leaves the renderers as they were.
        /// </summary>
        public void ShowEffect(ParticleEffectType effectType)
        {
            if(_leftDustParticleAnimator != null && _rightDustParticleAnimator && _leftDustParticleEffectRenderer != null && _rightDustParticleEffectRenderer != null)
            {
                _finished = false;
                _played = true;
                if (effectType == ParticleEffectType.Right)
                {
                    // The unused side is switched off, so a puff left over from an earlier call
                    // does not stay visible.
                    _leftDustParticleEffectRenderer.enabled = false;
                    _rightDustParticleEffectRenderer.enabled = true;
                    _leftDustParticleAnimator.enabled = false;
                    _rightDustParticleAnimator.enabled = true;
                    _rightDustParticleAnimator.Play(StateName);
                }
                else if (effectType == ParticleEffectType.Left)
                {
                    _rightDustParticleEffectRenderer.enabled = false;
                    _leftDustParticleEffectRenderer.enabled = true;
                    _rightDustParticleAnimator.enabled = false;
                    _leftDustParticleAnimator.enabled = true;
                    _leftDustParticleAnimator.Play(StateName);
                }
                else if (effectType == ParticleEffectType.Air)
                {
                    _rightDustParticleEffectRenderer.enabled = true;
                    _leftDustParticleEffectRenderer.enabled = true;
                    _rightDustParticleAnimator.enabled = true;
                    _leftDustParticleAnimator.enabled = true;
                    _leftDustParticleAnimator.Play(StateName);
                    _rightDustParticleAnimator.Play(StateName);
                }
            }
        }

        /// <summary>
        /// The Vector2 converts to a Vector3 with z 0, so both sprites get a z scale of 0.
        /// </summary>
        public void SetScale(Vector2 scale)
        {
            if(_leftDustParticleEffectRenderer != null && _rightDustParticleEffectRenderer != null)
            { 
                _leftDustParticleEffectRenderer.transform.localScale = scale;
                _rightDustParticleEffectRenderer.transform.localScale = scale;
            }
        }
    }
}
