/*
 * Controls the visible parts of a weapon model: the asset and barrel tip, a muzzle light, a
 * projectile trail, power-up, rapid-fire and charge effects, tint and material. Show and the
 * Set…Effect methods share _shown, _isPowerUpEnabled, _isInvisible and _isRapidFireEnabled. An
 * effect is active only while the weapon is shown and the effect is enabled, and Show restores
 * effects that were enabled while hidden. Awake must run first, because it finds the renderer and
 * animator and creates the property block.
 */
using SYBEVAN;
using Source.Game.Graphics;
using Source.Game.Weapons.Trails;
using UnityEngine;
using UnityEngine.Serialization;

namespace Source.Game.Objects.Weapons
{
    public sealed class VisualWeapon : SYBEVANBehaviour
    {
        public Transform BarrelTip  => _barrelTip;
        public Transform Breach     => _breach;
        /// <summary>
        /// Reading renderer.material gives this renderer its own material instance in Unity;
        /// SetTint avoids that by using a property block.
        /// </summary>
        public Material  Material   => _renderer.material;

        private const string XPFlashParam = "XPFlash";

        [SerializeField]
        private GameObject          _weaponAsset;

        [SerializeField]
        private Transform           _barrelTip;
        [SerializeField]
        private Transform           _breach;
        
        [SerializeField]
        private BaseProjectileTrail _projectileTrail;
        [SerializeField]
        private AnimatedPointLight  _light;
        
        [SerializeField]
        private GameObject          _powerUpEffect;
        [SerializeField]
        private GameObject          _powerUpEffectInvisible;
        [SerializeField]
        private GameObject          _rapidFireEffect;

        [SerializeField]
        private ParticleSystem[]    _chargeEffects;

        private Renderer            _renderer;
        private Animator            _animator;

        private bool                _isPowerUpEnabled;
        private bool                _isRapidFireEnabled;
        private bool                _shown;

        private MaterialPropertyBlock _materialPropertyBlock;
        
        private bool _isInvisible;

        protected override void Awake()
        {
            base.Awake();

            if(_weaponAsset == null)
            {
                LogError("Weapon asset reference not found! GameObject: {0}", name);
            }

            // The renderer comes from the weapon asset, not from this GameObject. Without the
            // asset it stays null, and SetTint and SetMaterial do nothing.
            if(_weaponAsset != null)
            {
                _renderer = _weaponAsset.GetComponent<Renderer>();
            }

            // The animator is looked up on this GameObject; if none is found, PlayXPEffect does
            // nothing.
            if(_animator == null)
            {
                _animator = GetComponent<Animator>();
            }

            // _shown is still false here, so both power-up effects are switched off until Show is
            // called.
            SetPowerUpEffect(false);
            _materialPropertyBlock = new MaterialPropertyBlock();
        }

        public void Show(bool show = true)
        {
            _shown = show;
            if(_weaponAsset != null)
            {
                _weaponAsset.SetActive(show);
            }

            if(_barrelTip != null)
            {
                _barrelTip.gameObject.SetActive(show);
            }

            // The light is only hidden here and never shown; DisplayMuzzleFlash turns it on.
            if (!show && _light != null)
            {
                _light.HideLight();
            }

            // Power-up effects are touched only while enabled, since SetPowerUpEffect has already
            // switched both off when disabled. The invisible flag picks which of the two variants
            // is visible.
            if (_isPowerUpEnabled)
            {
                if (_powerUpEffect != null)
                {
                    _powerUpEffect.SetActive(show && !_isInvisible);
                }

                if (_powerUpEffectInvisible != null)
                {
                    _powerUpEffectInvisible.SetActive(show && _isInvisible);
                }
            }

            if(_rapidFireEffect != null)
            {
                _rapidFireEffect.SetActive(show && _isRapidFireEnabled);
            }
        }

        public void DisplayMuzzleFlash()
        {
            if (_light != null)
            {
                _light.Enable = true;
                _light.ShowLight(true);
            }
        }

        public void UpdateFiringTrailEffect(bool isFiring)
        {
            if(_projectileTrail != null)
            {
                _projectileTrail.SetTrailState(isFiring);
            }
        }

        public void SetTrailFriendly(bool isFriendly)
        {
            if(_projectileTrail != null)
            {
                _projectileTrail.SetIsFriendly(isFriendly);
            }
        }

        public void SetTint(Color color)
        {
            if(_renderer != null)
            {
	            // Reading the existing block first keeps any other per-renderer overrides while
	            // only _Color changes.
	            _renderer.GetPropertyBlock(_materialPropertyBlock);
		        _materialPropertyBlock.SetColor("_Color", color);
		        _renderer.SetPropertyBlock(_materialPropertyBlock);
            }
        }

        /// <summary>
        /// isInvisible defaults to false, so a call without it shows the normal variant.
        /// </summary>
        public void SetPowerUpEffect(bool enabled, bool isInvisible = false)
        {
            _isPowerUpEnabled = enabled;
            _isInvisible = isInvisible;
            
            if (_powerUpEffect != null)
            {
                _powerUpEffect.SetActive(!isInvisible && _shown && enabled);
            }

            if (_powerUpEffectInvisible != null)
            {
                _powerUpEffectInvisible.SetActive(isInvisible && _shown && enabled);
            }
        }

        public void SetRapidFireEffect(bool enabled)
        {
            _isRapidFireEnabled = enabled;
            if(_rapidFireEffect != null)
            {
                _rapidFireEffect.SetActive(_shown && enabled);
            }
        }
        
        public void SetMaterial(Material material)
        {
            if (_renderer != null)
            {
                _renderer.material = material;
            }
        }

        public void PlayXPEffect()
        {
            // The XPFlash trigger is set only while the weapon is shown.
            if(_animator != null && _shown)
            {
                _animator.SetTrigger(XPFlashParam);
            }
        }

        public void PlayChargeEffect()
        {
            foreach (ParticleSystem chargeEffect in _chargeEffects)
            {
                chargeEffect.Play();
            }
        }
    }
}
