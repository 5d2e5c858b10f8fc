/*
 * Renders a weapon's aim preview by writing trajectory values into a MeshRenderer's material
 * property block. Awake seeds the block with zeroed values and the muzzle width. UpdateTrajectory
 * then recomputes gravity, time scale, flare, magnitude and colour from the weapon's data and the
 * current charge, speed and ammo. ToggleLaserSight shows or hides the renderer.
 */
using Source.Core.WebServices.Data;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Player
{
    public sealed class LaserSight : SYBEVAN.SYBEVANBehaviour
    {
        [SerializeField]
        private MeshRenderer _trajectory;
        [SerializeField]
        private Color _reloadingColor;
        [SerializeField]
        private Color _readyColor;
        [SerializeField]
        private float _muzzleWidth;

        [SerializeField]
        private float _gravityMultiplier;
        [SerializeField]
        private float _timeScaleMultiplier;
        [SerializeField]
        private float _flareMultiplier;
        [SerializeField]
        private float _magnitudeMultiplier;
        [SerializeField]
        private float _minLength;
        [SerializeField]
        private float _maxLength;

        private Transform _trajectoryTransform;
        /// <summary>
        /// A single block is reused for every update, so the shader values change per renderer
        /// without creating material instances.
        /// </summary>
        private MaterialPropertyBlock _shaderBlock;

        #region Initialization

        protected override void Awake()
        {
            base.Awake();

            if (_trajectory != null)
            {
                _trajectoryTransform = _trajectory.transform;
            }

            _shaderBlock = new MaterialPropertyBlock();

            if (_shaderBlock != null)
            {
                _shaderBlock.Clear();

                _shaderBlock.SetFloat("_Gravity", 0.0f);
                _shaderBlock.SetFloat("_TimeScale", 0.0f);
                _shaderBlock.SetFloat("_Width", _muzzleWidth);
                _shaderBlock.SetFloat("_Flare", 0.0f);
                _shaderBlock.SetFloat("_Magnitude", 0.0f);

                _trajectory.SetPropertyBlock(_shaderBlock);
            }
        }

        #endregion Initialization

        #region Local Functions

        public void UpdateTrajectory(
            Weapon weaponInfo,
            Vector2 start,
            float charge,
            float ammoPercent,
            float speed,
            float angle)
        {
            _trajectoryTransform.localPosition = start;
            _trajectoryTransform.localEulerAngles = new Vector3(0.0f, 0.0f, angle);

            float force;

            // When both ForceBase and ForceGravity are positive, charge interpolates between
            // ForceBase and Force. ForceBase 10, Force 30 and charge 0.5 give 10 + 0.5 * 20 = 20
            // before _magnitudeMultiplier. In every other case Force is used alone.
            if (weaponInfo.ForceBase > 0.0f && weaponInfo.ForceGravity > 0.0f)
            {
                force =
                    (weaponInfo.ForceBase + charge * (weaponInfo.Force - weaponInfo.ForceBase)) * _magnitudeMultiplier;
            }
            else
            {
                force = weaponInfo.Force * _magnitudeMultiplier;
            }

            if (weaponInfo.ForceAcceleration > 0.0f)
            {
                // Acceleration is raised to the fourth power, so ForceAcceleration 2 multiplies
                // the force by 16.
                force *= Mathf.Pow(weaponInfo.ForceAcceleration, 4.0f);
            }

            float gravity = weaponInfo.ForceGravity * _gravityMultiplier;
            float time = weaponInfo.ExplodeTime * _timeScaleMultiplier;
            // ShootAmount 3 gives 2, and ShootAmount 1 or less gives 1, so the count never zeroes
            // the flare.
            float castCount = weaponInfo.ShootAmount > 1 ? weaponInfo.ShootAmount - 1 : 1;
            float spread = weaponInfo.ShootInaccuracy + weaponInfo.ShootSway * speed;
            float flare = (spread + weaponInfo.ProjectileSize * 10.0f) * castCount * _flareMultiplier;
            var scaledLength = time * force;

            // Only time is rescaled, so that time * force lands exactly on the limit. Time 0.5 and
            // force 4 give length 2; with _minLength 5, time becomes 0.5 * 2.5 = 1.25.
            if (scaledLength < _minLength)
            {
                time *= _minLength / scaledLength;
            }
            else if (scaledLength > _maxLength)
            {
                time *= _maxLength / scaledLength;
            }

            // An ammoPercent of exactly zero selects _reloadingColor, and any other value selects
            // _readyColor.
            var isWeaponReady = ammoPercent == 0.0f;
            var thisColor = isWeaponReady ? _reloadingColor : _readyColor;

            // Every value is written on each call, because the whole block is reapplied to the
            // renderer.
            _shaderBlock.SetFloat("_Gravity", gravity);
            _shaderBlock.SetFloat("_TimeScale", time);
            _shaderBlock.SetFloat("_Width", _muzzleWidth);
            _shaderBlock.SetFloat("_Flare", flare);
            _shaderBlock.SetFloat("_Magnitude", force);
            _shaderBlock.SetColor("_Color", thisColor);

            _trajectory.SetPropertyBlock(_shaderBlock);
        }

        public void ToggleLaserSight(bool enable)
        {
            if (_trajectory != null)
            {
                _trajectory.enabled = enable;
            }
        }

        #endregion Local Functions
    }
}
