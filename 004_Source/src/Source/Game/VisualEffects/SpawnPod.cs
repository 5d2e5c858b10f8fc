/*
 * Animates a pooled spawn pod arriving at a point and then leaving. Spawn starts a coroutine that
 * tweens the pod up from below the target while fading it in, raises SpawnAnimationComplete, waits
 * half a second and stops particle emission. It then tweens the pod back down while fading it out
 * and raises DespawnAnimationComplete with itself. Both injected tweens must be present, or the
 * routine skips all animation and only clears the presenting flag.
 */
using SYBEVAN.DependencyInjection.Factories;
using Source.Core.Tweens;
using Source.Core.Util;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;

namespace Source.Game.VisualEffects
{
    public sealed class SpawnPod : MonoPoolable
    {
        #region Private Properties
        private const float HeightOffSet = 15.0f;
        /// <summary>
        /// Distance below the target where the pod starts and ends: 1.5 × 7/8 = 1.3125 units.
        /// </summary>
        private const float StartPositionOffSet = 1.5f * (7.0f / 8.0f);
        /// <summary>
        /// Length in seconds of each tween, so arrival and departure take 1.5 s each.
        /// </summary>
        private const float RoutineDuration = 3.0f / 2.0f;
        #endregion Private Properties

        #region Private Fields
        private ITween<Vector2> _positionTweener = default;
        private ITween<float> _alphaTweener = default;
        /// <summary>
        /// True from Spawn until the coroutine ends, and while it is set further Spawn calls are
        /// ignored.
        /// </summary>
        private bool _presenting = false;
        private WaitForSeconds _despawnDelay = default;
        #endregion Private Fields

        #region Serialized Fields
        [SerializeField] private Animator _animator;
        [SerializeField] private SpriteRenderer _spriteRenderer;
        [SerializeField] private ParticleSystem _particleSystem;
        #endregion Serialized Fields

        #region Injected Properties
        [SYBEVAN.DependencyInjection.Inject] public ITween<Vector2> PositionTweener
        {
            get { return _positionTweener; }
            set { _positionTweener = value; }
        }

        [SYBEVAN.DependencyInjection.Inject] public ITween<float> AlphaTweener
        {
            get { return _alphaTweener; }
            set { _alphaTweener = value; }
        }
        #endregion Injected Properties
        #region Monobehaviour Messages
        protected override void Awake()
        {
            base.Awake();
            // Created once and reused by every spawn instead of allocating a new wait object each
            // time.
            _despawnDelay = new WaitForSeconds(1.0f / 2.0f);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _positionTweener = null;
            _alphaTweener = null;
            _despawnDelay = null;
        }
        #endregion Monobehaviour Messages
        #region Helper Methods
        public void Spawn(Vector2 position, Vector2 normal)
        {
            // A Spawn call during a running sequence is dropped, with no queueing or restart.
            if (!_presenting)
            {
                _presenting = true;

                if (_animator != null)
                {
                    _animator.Play("SpawnPodAnimation");
                }

                StartCoroutine(SpawnRoutine(position, normal));
            }
        }

        private IEnumerator SpawnRoutine(Vector2 position, Vector2 normal)
        {
            _presenting = true;

            if (_alphaTweener != null && _positionTweener != null)
            {
                // The pod begins straight below the target in world space, so a target of (4, 2)
                // starts at (4, 0.6875).
                Vector2 startPosition = position - new Vector2(0.0f, StartPositionOffSet);

                // The loops below watch only the position tween's state, and the alpha tween runs
                // for the same duration alongside it.
                _positionTweener.Start(startPosition, position, EasingTypes.CubicIn, RoutineDuration);
                _alphaTweener.Start(0.0f, 1.0f, EasingTypes.LinearIn, RoutineDuration);

                // The z rotation is derived from the direction of the normal, so pod and particles
                // are oriented by it.
                float angle = MathUtility.Atan2(normal.y, normal.x) * Mathf.Rad2Deg - 90.0f - 22.5f * Mathf.Deg2Rad;
                Vector3 rotationVector = new Vector3(0.0f, 0.0f, angle);

                if (_particleSystem != null)
                {
                    _particleSystem.transform.position = position;
                    _particleSystem.transform.localEulerAngles = rotationVector;
                    _particleSystem.Play();
                    // Detaching the started particle system while keeping its world position lets
                    // its particles stay put while the pod moves.
                    _particleSystem.transform.SetParent(null, true);
                }

                transform.localEulerAngles = rotationVector;

                // Each frame advances both tweens by hand, applies position and alpha, and resumes
                // on the next frame after yield return null.
                while (_positionTweener.State == TweenState.Running)
                {
                    _positionTweener.Update();
                    _alphaTweener.Update();
                    transform.position = _positionTweener.Value;
                    Color currentColor = _spriteRenderer.color;
                    currentColor.a = _alphaTweener.Value;
                    _spriteRenderer.color = currentColor;
                    yield return null;
                }

                //Invoke the event, signalling that the spawn animation has finished
                if (SpawnAnimationComplete != null)
                {
                    SpawnAnimationComplete.Invoke();
                }

                //Stop the tweeners
                _alphaTweener.Stop();
                _positionTweener.Stop();

                //Stop the particle system
                if (_despawnDelay != null)
                {
                    // The half-second pause holds the pod in place before emission stops and
                    // departure begins.
                    yield return _despawnDelay;
                }
                if (_particleSystem != null)
                {
                    // StopEmitting lets particles already alive finish rather than clearing them.
                    _particleSystem.Stop(false, ParticleSystemStopBehavior.StopEmitting);
                }

                // Departure reverses the arrival path back to the start point below the target,
                // fading out with an ease-in-out curve.
                _positionTweener.Start(position, startPosition, EasingTypes.CubicIn, RoutineDuration);
                _alphaTweener.Start(1.0f, 0.0f, EasingTypes.CubicInOut, RoutineDuration);

                while (_positionTweener.State == TweenState.Running)
                {
                    _positionTweener.Update();
                    _alphaTweener.Update();
                    transform.position = _positionTweener.Value;
                    Color currentColor = _spriteRenderer.color;
                    currentColor.a = _alphaTweener.Value;
                    _spriteRenderer.color = currentColor;
                    yield return null;
                }

                //Invoke the event, signalling that the despawn animation has finished
                if (DespawnAnimationComplete != null)
                {
                    // The pod passes itself to listeners of the despawn event.
                    DespawnAnimationComplete.Invoke(this);
                }
            }

            // This is also reached when the tweens were missing, so the pod is never left locked.
            _presenting = false;
        }
        #endregion Helper Methods
        #region Events
        public event SpawnAnimationCompleteHandler SpawnAnimationComplete = default;
        public event DespawnAnimationComplete DespawnAnimationComplete = default;
        #endregion Events
    }
}
