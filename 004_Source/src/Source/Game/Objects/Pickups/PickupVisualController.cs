/*
 * Plays a pickup's spawn and despawn visuals on timers that Update checks. A delayed spawn hides
 * the pickup, plays the spawn particles and shows the pickup once the spawn delay has passed. A
 * despawn detaches the object, hides the pickup, plays the despawn particles and destroys the
 * whole object after the despawn delay. A delayed spawn and a despawn each cancel the other's
 * pending timer.
 */
using SYBEVAN;
using UnityEngine;

namespace Source.Game.Objects.Pickups
{
    public sealed class PickupVisualController : SYBEVANBehaviour
    {
        [SerializeField]
        private GameObject      _pickupActive;
        [SerializeField]
        private ParticleSystem  _spawnParticles;
        [SerializeField]
        private ParticleSystem  _despawnParticles;

        [SerializeField]
        private float           _spawnDelay = 1.0f;
        [SerializeField]
        private float           _despawnDelay = 2.0f;

        private bool            _waitingToSpawn;
        private bool            _waitingToDespawn;
        private float           _spawnTime;
        private float           _despawnTime;

        private GameObject      _spawnParticleGameObject;
        private GameObject      _despawnParticleGameObject;

        /// <summary>
        /// Missing references are logged, then the particle objects are cached so the play methods
        /// can toggle them.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (_pickupActive == null)
            {
                LogError($"GameObject: {name}'s {nameof(_pickupActive)} is null");
            }

            if (_spawnParticles == null)
            {
                LogError($"GameObject: {name}'s {nameof(_spawnParticles)} is null");
            }

            if (_despawnParticles == null)
            {
                LogError($"GameObject: {name}'s {nameof(_despawnParticles)} is null");
            }

            _spawnParticleGameObject = _spawnParticles.gameObject;
            _despawnParticleGameObject = _despawnParticles.gameObject;
        }

        public void PlaySpawnEffect(bool immediate)
        {
            // Immediate mode shows the pickup with no particles and leaves any pending timers as
            // they are.
            if (immediate)
            {
                _pickupActive.SetActive(true);
                _spawnParticleGameObject.SetActive(false);
            }
            else
            {
                _pickupActive.SetActive(false);
                _spawnParticleGameObject.SetActive(true);
                _spawnParticles.Play();

                _waitingToSpawn = true;
                _waitingToDespawn = false;
            
                // With the default delay of 1.0, a call at Time.time 10 shows the pickup on the
                // first Update at or after 11.
                _spawnTime = Time.time + _spawnDelay;
            }
        }
        
        public void PlayDespawnEffect()
        {
            // Detaching first means the effect no longer follows its former parent, and is not
            // deactivated with it, while it plays out.
            _transform.parent = null;
            
            _pickupActive.SetActive(false);
            _spawnParticleGameObject.SetActive(false);
            _despawnParticleGameObject.SetActive(true);
            _despawnParticles.Play();
            _waitingToSpawn = false;
            _waitingToDespawn = true;
            
            _despawnTime = Time.time + _despawnDelay;
        }

        private void Update()
        {
            if (_waitingToSpawn)
            {
                if (Time.time >= _spawnTime)
                {
                    _pickupActive.SetActive(true);
                    _waitingToSpawn = false;
                }
            }
            else if (_waitingToDespawn)
            {
                if (Time.time >= _despawnTime)
                {
                    // Destroys this whole object, particles included, once the despawn delay ends.
                    Destroy(gameObject);
                }
            }
        }
    }
}
