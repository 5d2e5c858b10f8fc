/*
 * Runs a pooled debris piece through launch, a timed life and a fade-out. ApplyForce relaunches
 * it: it restores full opacity, replays its particle systems, cancels any fade in progress, zeroes
 * both timers and pushes the rigidbody. Update then counts lifetime and, once it passes two
 * seconds, starts GibDespawnRoutine, which stops particle emission, fades the material alpha to
 * zero over one second and raises DespawnCompleteEvent. The _alive and _despawning flags gate
 * Update, so only one fade starts per life, and Create or ApplyForce must run before the lifetime
 * counts again.
 */
using SYBEVAN.DependencyInjection.Factories;
using UnityEngine;

namespace Source.Game.Objects
{
    public class Gib3d : MonoPoolable
    {
        #region Fields
        private const float GibFadeTime = 1.0f;
        private const float GibLifeTime = 2.0f;
        private float _fadeTimer;
        private float _currentLifeTime;
        private bool _alive;
        private bool _despawning;
        /// <summary>
        /// Handle of the running fade, kept so ApplyForce can stop it partway through.
        /// </summary>
        private Coroutine _despawnRoutine;
        private int _hashId;
        private Transform[] _particleSystemTransforms;
        [SerializeField]
        private Rigidbody _rigidBody;
        [SerializeField]
        private Renderer _renderer;
        [SerializeField]
        private RagdollPartID _partId;
        [SerializeField]
        private ParticleSystem[] _particleSystems;

        /// <summary>
        /// Shader property ID for _Color, looked up once and reused on every fade frame.
        /// </summary>
        private static readonly int ColorID = Shader.PropertyToID("_Color");
        #endregion

        #region Events
        public event GibDespawnCompleteDelegate DespawnCompleteEvent;
        #endregion

        #region Properties
        public RagdollPartID RagDollPartID => _partId;

        public int HashID { get => _hashId; set => _hashId = value; }

        public Renderer GibRenderer => _renderer;
        #endregion

        #region Unity Methods
        protected override void Awake()
        {
            base.Awake();

            if (_rigidBody == null)
            {
                _logger.LogError("Gib Rigidbody Inspector Reference is null");
            }

            if (_renderer == null)
            {
                _logger.LogError("Gib Renderer Inspector Reference is null");
            }

            _alive = true;

            // Caches each particle system's Transform so ApplyForce can reparent them on each
            // launch without fetching them again.
            _particleSystemTransforms = new Transform[_particleSystems.Length];

            for (int i = 0; i < _particleSystems.Length; i++)
            {
                ParticleSystem particleSystem = _particleSystems[i];

                _particleSystemTransforms[i] = particleSystem.transform;

                ParticleSystemRenderer particleSystemRenderer = particleSystem.gameObject.GetComponent<ParticleSystemRenderer>();
                // Puts every particle system of this gib on the VisualEffects sorting layer at
                // order 200.
                particleSystemRenderer.sortingLayerID = SortingLayer.NameToID("VisualEffects");
                particleSystemRenderer.sortingOrder = 200;
            }

            // The render queue is set on the shared material, so it applies to every renderer that
            // uses this material, not only this gib.
            _renderer.sharedMaterial.renderQueue = 3569;
        }

        public override void Create()
        {
            base.Create();
            _currentLifeTime = 0;
            _alive = true;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            StopAllCoroutines();
        }

        private void Update()
        {
            if (_alive && !_despawning)
            {
                // The counter grows while it is at or under 2 seconds, and the first frame after
                // it passes 2 starts the fade. StartCoroutine runs the routine up to its first
                // yield at once, so _despawning is already true on the next frame and no second
                // fade starts.
                if (_currentLifeTime <= GibLifeTime)
                {
                    _currentLifeTime += Time.deltaTime;
                }
                else
                {
                    _despawnRoutine = StartCoroutine(GibDespawnRoutine());
                }
            }
        }
        #endregion

        #region API
        private System.Collections.IEnumerator GibDespawnRoutine()
        {
            _despawning = true;

            Vector4 startColor = Color.white;
            Vector4 endColor = Color.white;
            endColor.w = 0;

            if (_particleSystems != null)
            {
                for (int i = 0, size = _particleSystems.Length; i < size; ++i)
                {
                    ParticleSystem particleSystem = _particleSystems[i];

                    if (particleSystem != null)
                    {
                        particleSystem.Stop(false, ParticleSystemStopBehavior.StopEmitting);
                    }
                }
            }

            // Alpha follows _fadeTimer / GibFadeTime; for example, at _fadeTimer 0.25 the color is
            // white with alpha 0.75. Only w differs between the two colors because a Vector4 made
            // from a Color holds alpha in w.
            while (_fadeTimer <= GibFadeTime)
            {
                Vector4 colorLerp = Vector4.Lerp(startColor, endColor, (_fadeTimer / GibFadeTime));

                _renderer.sharedMaterial.SetColor(ColorID, colorLerp);

                _fadeTimer += Time.deltaTime;

                yield return null;
            }

            //Reset
            _fadeTimer = 0;
            _currentLifeTime = 0;

            //Send Despawn Event
            var handler = DespawnCompleteEvent;
            handler?.Invoke(this);

            // Clearing _alive stops Update from counting until Create or ApplyForce sets it again.
            _despawning = false;
            _alive = false;
        }

        public void ApplyForce(Vector3 force, Vector3 spin)
        {
            // Restores full opacity on the shared material before relaunch, undoing any earlier
            // fade.
            _renderer.sharedMaterial.SetColor(ColorID, Color.white);

            if (_particleSystems != null)
            {
                for (int i = 0; i < _particleSystems.Length; i++)
                {
                    ParticleSystem particleSystem = _particleSystems[i];

                    if (particleSystem != null)
                    {
                        // Reattaches each particle system to this gib's transform, keeping its
                        // local position, before replaying it.
                        _particleSystemTransforms[i].SetParent(_transform, false);
                        particleSystem.Play();
                    }
                }
            }

            // Stopping an in-progress fade lets a fading gib be relaunched with full opacity and a
            // fresh two-second life.
            if (_despawnRoutine != null)
            {
                StopCoroutine(_despawnRoutine);
                _despawnRoutine = null;
            }
            _alive = true;
            _despawning = false;
            _currentLifeTime = 0;
            _fadeTimer = 0;

            // ReferenceEquals bypasses Unity's overloaded null check, so only a reference that was
            // never assigned is skipped here.
            if (!ReferenceEquals(_rigidBody, null))
            {
                _rigidBody.AddForce(force, ForceMode.Impulse);
                _rigidBody.angularVelocity = spin;
            }
        }
        #endregion
    }
}
