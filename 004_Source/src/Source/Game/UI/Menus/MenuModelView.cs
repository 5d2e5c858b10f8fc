/*
 * Shows a menu model that the player can spin by dragging. Drags add to a spin speed that Update
 * applies and decays each frame, and releasing starts a coroutine that waits and then slerps back
 * to a stored origin rotation. When the spin has stopped, the model can sway with a small
 * sine-driven weave. It can also be fitted into a display volume by uniform scaling with centers
 * aligned, either once or every LateUpdate against a collider. SetLockedColor greys it out through
 * a property block.
 */
using System.Collections;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using UnityEngine;

namespace Source.Game.UI.Menus
{
    public class MenuModelView : SYBEVANBehaviour
    {
        /// <summary>
        /// Default wait in seconds after release before the model eases back to its origin;
        /// UpdateReleaseTime can replace it.
        /// </summary>
        const float WaitForSecondsTime = 5f;
        const float RotationSpeed = 2f;
        const float RotationMaxSpeed = 10f;
        /// <summary>
        /// Applied per frame, not per second: a speed of 10 falls below the 0.05 cutoff after about
        /// 51 frames, so spin time depends on frame rate.
        /// </summary>
        const float RotationDeceleration = 0.9f;
        /// <summary>
        /// Peak weave step in degrees per frame; the step follows sin(Time.time), so it swings
        /// between -0.1 and 0.1.
        /// </summary>
        const float WeavingAmount = 0.1f;
        const float ResetDuration = 2f;

        /// <summary>
        /// Rotation the reset coroutines slerp back to; it is set from the starting local rotation
        /// in Awake or by the SetOrigin methods.
        /// </summary>
        protected Quaternion _originRotation;

        WaitForSeconds _waitDuration;
        SYBEVANCoroutine _resetRoutine;
        Vector3 _lastDragPosition;
        float _resetDuration;
        /// <summary>
        /// Set to true in Awake, so OnEnable resets the model's own local rotation each time it is
        /// enabled, unless a subclass clears it.
        /// </summary>
        protected bool _resetAnchorRotation;

        /// <summary>
        /// Keeps per-renderer colour overrides on a property block, so the shared material is left
        /// unchanged.
        /// </summary>
        MaterialPropertyBlock _levelLockedProperty;

        float _rotationSpeed;
        float _weaveSpeed;
        bool _isWeaving;

        BoxCollider _autoScaleCollider;
        protected bool _show;

        Material _loadedMaterial;
        public Renderer ModelRenderer => _renderer;

        [SerializeField] protected Renderer _renderer;

        [SerializeField]
        [Header("Used to determine the bounds. Falls back to Renderer if left null.")]
        protected Renderer _boundsOverrideRenderer;

        [SerializeField] protected Transform _anchor;
        [SerializeField] float _scaleMultiplier = 1f;

        [SerializeField] GameObject _weaponEffects;

        [SerializeField] protected HRListPlacement _storePlacement;

        public Transform Anchor
        {
            get => _anchor;
            set => _anchor = value;
        }

        public Material LoadedMaterial => _loadedMaterial;

        protected override void Awake()
        {
            base.Awake();

            _resetAnchorRotation = true;
            // Cached once so each reset doesn't allocate a new wait object.
            _waitDuration = new WaitForSeconds(WaitForSecondsTime);
            _resetDuration = ResetDuration;
            _originRotation = _transform.localRotation;

            if (_boundsOverrideRenderer == null)
            {
                // With no override assigned, fitting uses the main renderer's bounds.
                _boundsOverrideRenderer = _renderer;
            }
        }

		void OnEnable()
		{
			if (_resetAnchorRotation)
			{
				_transform.localRotation = Quaternion.identity;
			}
		}

		void Update()
        {
            // Snaps small leftover speeds to zero so the spin stops and weaving can take over.
            if (Mathf.Abs(_rotationSpeed) < 0.05f)
            {
                _rotationSpeed = 0f;
            }

            if (_rotationSpeed != 0)
            {
                _transform.Rotate(Vector3.up, _rotationSpeed, Space.World);
                _rotationSpeed *= RotationDeceleration;
            }
            else if (_isWeaving)
            {
                _transform.Rotate(Vector3.up, _weaveSpeed, Space.World);
                // Weave speed is recomputed after it is used, so each frame turns by the value
                // from the previous frame.
                _weaveSpeed = Mathf.Sin(Time.time) * WeavingAmount;
            }
        }

        public void LateUpdate()
        {
            // Once ShowAutoScaleToBounds has set a collider, the model is fitted again every
            // frame, so changes to the collider are followed.
            if (_autoScaleCollider != null)
            {
                Bounds bounds = _autoScaleCollider.GetWorldSpaceBounds();
                ScaleToBounds(bounds);
            }
        }

        public virtual void SetMaterial(Material material)
        {
            _loadedMaterial = material;
            if (_renderer != null && _loadedMaterial != null)
            {
                _renderer.material = _loadedMaterial;
            }
        }

        IEnumerator ResetRoutine()
        {
            // Waits the release delay first; a new drag can stop the routine during this wait.
            yield return _waitDuration;

            float elapsed = 0f;
            Quaternion startRotation = _transform.localRotation;

            // The loop ends with t below 1, so Reset snaps the rotation exactly to the origin
            // afterwards; a duration of 0 skips the loop and snaps at once.
            while (elapsed < _resetDuration)
            {
                float t = elapsed / _resetDuration;
                _transform.localRotation = Quaternion.Slerp(startRotation, _originRotation, t);

                elapsed += Time.deltaTime;
                yield return null;
            }

            Reset();
        }

        IEnumerator CustomResetRoutine(float waitDuration, float spinDuration)
        {
            if (waitDuration > 0f)
            {
                // A wait of zero or less starts the ease back in the same frame.
                yield return new WaitForSeconds(waitDuration);
            }

            float elapsed = 0f;
            Quaternion startRotation = _transform.localRotation;

            while (elapsed < spinDuration)
            {
                float t = elapsed / spinDuration;
                _transform.localRotation = Quaternion.Slerp(startRotation, _originRotation, t);

                elapsed += Time.deltaTime;
                yield return null;
            }

            Reset();
        }

        void Reset()
        {
            _transform.localRotation = _originRotation;
            _resetRoutine = null;
        }

        internal void SetLockedColor(Color color)
        {
            _levelLockedProperty = new MaterialPropertyBlock();
            // Existing overrides are read first so only the colour and grayscale values below
            // change.
            _renderer.GetPropertyBlock(_levelLockedProperty);
            _levelLockedProperty.SetColor("_Color", color);
            _levelLockedProperty.SetFloat("_GrayScalePercentage", 1f);
            _renderer.SetPropertyBlock(_levelLockedProperty);

            if (_weaponEffects != null)
            {
                _weaponEffects.SetActive(false);
            }
        }

        public void UpdateReleaseTime(float waitTime, float resetDuration)
        {
            // Affects only reset routines started after this call.
            _waitDuration = new WaitForSeconds(waitTime);
            _resetDuration = resetDuration;
        }

        public void BeginVisualRotation(Vector3 currentPosition)
        {
            // Stops a pending or running reset so it doesn't fight the new drag.
            if (_resetRoutine != null && _resetRoutine.IsRunning)
            {
                _resetRoutine.Stop();
            }

            _lastDragPosition = currentPosition;
        }

        public void DragVisualRotation(Vector3 currentPosition)
        {
            // Horizontal drag movement scaled by 2 and deltaTime, negated; for example, 50 units
            // right at deltaTime 0.016 adds -1.6 to the speed.
            float rotationSpeed = Time.deltaTime * -((currentPosition - _lastDragPosition).x * RotationSpeed);
            // The limit is checked before adding, so the speed can go one step past 10 in
            // magnitude.
            if (Mathf.Abs(_rotationSpeed) < RotationMaxSpeed)
            {
                _rotationSpeed += rotationSpeed;
            }

            _lastDragPosition = currentPosition;
        }

        public void EndVisalRotation()
        {
            _lastDragPosition = Vector3.zero;

            if (_resetRoutine != null && _resetRoutine.IsRunning)
            {
                _resetRoutine.Stop();
            }

            // A reset coroutine is started only while the component is active and enabled.
            if (isActiveAndEnabled)
            {
                _resetRoutine = SYBEVANStartCoroutine(ResetRoutine());
            }
        }

        public void ForceResetRotation(float waitDuration = 0, float resetDuration = ResetDuration)
        {
            _lastDragPosition = Vector3.zero;

            if (_resetRoutine != null && _resetRoutine.IsRunning)
            {
                _resetRoutine.Stop();
            }

            _resetRoutine = SYBEVANStartCoroutine(CustomResetRoutine(waitDuration, resetDuration));
        }

        public void SetOriginRotation(Quaternion origin)
        {
            _originRotation = origin;
        }

        public void SetStoreOriginRotation()
        {
            _originRotation = _storePlacement.Rotation;
        }

        public void StartWeaving()
        {
            // Weaving only shows once any drag spin has decayed to zero, since Update gives spin
            // priority.
            if (!_isWeaving)
            {
                _isWeaving = true;
            }
        }

        public void StopWeaving()
        {
            if (_isWeaving)
            {
                _isWeaving = false;

                if (_resetRoutine != null && _resetRoutine.IsRunning)
                {
                    _resetRoutine.Stop();
                }

                // Ending a weave starts the normal delayed ease back to the origin.
                _resetRoutine = SYBEVANStartCoroutine(ResetRoutine());
            }
        }

        public virtual void ShowAutoScaleToBounds(BoxCollider colliderToMatch)
        {
            _anchor.Reset();
            _show = true;
            _autoScaleCollider = colliderToMatch;
            // The display rotation from _storePlacement is applied before fitting.
            _transform.localRotation = _storePlacement.Rotation;
        }

        public virtual void ShowScaledToBounds(Bounds worldSpaceDisplayAreaBounds)
        {
            _anchor.Reset();
            _show = true;
            _transform.localRotation = _storePlacement.Rotation;
            ScaleToBounds(worldSpaceDisplayAreaBounds);
        }

        void ScaleToBounds(Bounds worldSpaceDisplayAreaBounds)
        {
            Transform parent = _transform.parent;
            // Detached from its parent so the measured bounds are not affected by the parent's
            // transform; setting parent again later keeps the world placement.
            _transform.parent = null;
            Quaternion modelOriginalRotation = _transform.localRotation;
			// Measured with the display rotation, unit scale and the anchor at identity, so the
			// size doesn't depend on the current spin.
			_transform.localRotation = _storePlacement.Rotation;
			_transform.localScale = Vector3.one;
            _transform.localPosition = Vector3.zero;

            Quaternion anchorOriginalRotation = _anchor.localRotation;
            _anchor.localRotation = Quaternion.identity;

            Vector3 modelSize = _boundsOverrideRenderer.bounds.extents;
            Vector3 displaySize = worldSpaceDisplayAreaBounds.extents;

            float xSize = displaySize.x / modelSize.x;
            float ySize = displaySize.y / modelSize.y;
            float zSize = displaySize.z / modelSize.z;

            // The smallest axis ratio keeps the whole model inside the area: display extents
            // (2,1,1) and model extents (1,0.5,2) give ratios 2, 2 and 0.5, so the scale is 0.5.
            float smallestScale = Mathf.Min(Mathf.Min(xSize, ySize), zSize);
            Vector3 scale = new Vector3(smallestScale, smallestScale, smallestScale);
            _transform.localScale = scale * _scaleMultiplier;
            _transform.localRotation = modelOriginalRotation;
            _anchor.localRotation = anchorOriginalRotation;

            // The parent is detached and the position was zeroed, so this local offset moves the
            // model's bounds center onto the display-area center in world space.
            _transform.localPosition = worldSpaceDisplayAreaBounds.center - _boundsOverrideRenderer.bounds.center;

            _transform.parent = parent;

        }
    }
}
