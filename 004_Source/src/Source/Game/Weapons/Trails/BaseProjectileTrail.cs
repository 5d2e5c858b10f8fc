using SYBEVAN;
using SYBEVAN.DependencyInjection.Factories;
using UnityEngine;

namespace Source.Game.Weapons.Trails
{
    /// <summary>
    ///     A projectile trail effect is rendered behind a projectile as it travels.
    /// </summary>
    public abstract class BaseProjectileTrail : MonoPoolable, IProjectileTrail
    {
        #region Public Events

        /// <summary>
        ///     Invoked when the trail has completed fading.
        /// </summary>
        public event TrailFadeComplete FadeCompleteHandler;

        #endregion


        #region Public Properties

        /// <summary>
        ///     Gets whether the trail has been cleared and is fading out.
        /// </summary>
        public bool Cleared
        {
            get { return _cleared; }
        }

        #endregion

        #region Private Fields

        protected bool _updateTrail;
        protected Vector2 _startPosition;
        private bool _cleared = false;

        /// <summary>
        ///     Indicates this trail should attach to the projectile object via parenting.
        /// </summary>
        [SerializeField]
        private bool _attachToProjectile;

        /// <summary>
        ///     Indicates this trail should attach to the weapon object via parenting.
        /// </summary>
        [SerializeField]
        private bool _attachToWeapon;
        #endregion

        #region Unity Lifecycle

        /// <summary>
        ///     Clean up.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            FadeCompleteHandler = null;
        }

        #endregion

        #region Public Methods

        public void SetTrailState(bool enable)
        {
            // Only enabling resets the cleared flag; disabling leaves it set, so Cleared stays
            // true until the trail is enabled again.
            if (enable == true)
            {
                _cleared = false;
            }
            SetTrailStateImplementation(enable);
        }

        public virtual void SetIsFriendly(bool isFriendly)
        {

        }

        public void UpdateTrail()
        {
            UpdateTrailImplementation();
        }

        public void ResetTrail()
        {
            ResetTrailImplementation();
        }

        public virtual void SetTrailPosition(Vector3 position)
        {
            if (_transform != null)
            {
                _transform.position = position;
            }
        }

        public virtual void SetTrailRotation(Vector3 rotation)
        {
            if (_transform != null)
            {
                // Only the z angle is kept; the trail is always rotated in the 2D plane.
                _transform.localEulerAngles = new Vector3(0f, 0f, rotation.z);
            }
        }

        public void SetTrailScale(Vector3 scale)
        {
            if (_transform != null)
            {
                _transform.localScale = scale;
            }
        }

        /// <summary>
        /// Cleared is set before the subclass starts its fade, so it already reads true while the
        /// fade is running.
        /// </summary>
        public void ClearTrail()
        {
            _cleared = true;
            ClearTrailImplementation();
        }

        public void Travel(float distance, Transform destination, Vector2 destinationPoint)
        {
            DoTravel(distance, destination, destinationPoint);
        }

        /// <summary>
        ///     Attaches the trail to the respective transform object.
        /// </summary>
        /// <param name="anchor">Projectile transform.</param>
        public void AttachTrailToProjectile(Transform anchor)
        {
            if (_transform != null)
            {
                // The projectile takes priority. Weapon-attached trails keep their current parent;
                // all others are detached to world space.
                if (_attachToProjectile)
                {
                    _transform.parent = anchor;
                }
                else if (!_attachToWeapon)
                {
                    _transform.parent = null;
                }
            }
        }

        public void SetStartPosition(Vector2 startPosition)
        {
            _startPosition = startPosition;
        }
        #endregion

        #region Protected Methods

        protected abstract void ResetTrailImplementation();
        protected abstract void ClearTrailImplementation();
        protected abstract void UpdateTrailImplementation();
        protected abstract void SetTrailStateImplementation(bool enable);
        protected abstract void DoTravel(float distance, Transform destination, Vector2 destinationPoint);
        #endregion

    }
}
