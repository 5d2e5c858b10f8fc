/*
 * Changes the ProCamera2D screen height from a magnitude meant to lie in [0, 1], acting as a
 * size-delta changer. SetMagnitude stores the value and marks it dirty. The next AdjustSize call
 * remaps it onto MinScreenHeight..MaxScreenHeight, SmoothDamps the current height toward it, adds
 * that step to the incoming delta and clears the dirty flag. Each SetMagnitude call therefore
 * yields one adjustment; calls without a pending magnitude pass the delta through unchanged.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

namespace Source.Game.Cameras
{
    public sealed class CameraZoomInfluence : BasePC2D, ISizeDeltaChanger
    {
		public static string ExtensionName = "Magnitude Based Zoom";

		public float ZoomInSmoothness = 1f; // The smoothness for zooming in
		public float ZoomOutSmoothness = 1f; // The smoothness for zooming out
		public float MinScreenHeight = 20f; // The screen height at magnitude 0
		public float MaxScreenHeight = 30f; // The screen height at magnitude 1

		private float _zoomVelocity;
		private float _magnitude;

		private float _previousCamSize;

		private int _sdcOrder = 1000;

		private bool _isDirty;

		private void Start()
		{
			if (ProCamera2D != null)
			{
                ProCamera2D.AddSizeDeltaChanger(this);
                ProCamera2D.OnReset += OnReset;
            }
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

            ProCamera2D.RemoveSizeDeltaChanger(this);
        }

		public float AdjustSize(float deltaTime, float originalDelta)
		{
			if (!enabled || !_isDirty)
                return originalDelta;

			// If the screen height has not changed since the last adjustment, the stored velocity
			// is cleared so SmoothDamp starts again from rest.
			if (_previousCamSize == ProCamera2D.ScreenSizeInWorldCoordinates.y)
			{
				_zoomVelocity = 0;
			}

			float currentCamSize = ProCamera2D.ScreenSizeInWorldCoordinates.y;

			var desiredCamSize = Utils.Remap(_magnitude, 0f, 1f, MinScreenHeight, MaxScreenHeight);

			// A desired height below the current one means zooming in, so ZoomInSmoothness is
			// used; otherwise ZoomOutSmoothness applies.
			float smoothness = desiredCamSize < currentCamSize ? ZoomInSmoothness : ZoomOutSmoothness;

			float newCamSize = Mathf.SmoothDamp(currentCamSize, desiredCamSize, ref _zoomVelocity, smoothness, float.PositiveInfinity, deltaTime);

			float newDelta = newCamSize - currentCamSize;

			_previousCamSize = ProCamera2D.ScreenSizeInWorldCoordinates.y;

			_isDirty = false;

			// Only the smoothed step is added, so any delta passed in as originalDelta is kept.
			return originalDelta + newDelta;
		}

        public int SDCOrder
        {
            get => _sdcOrder;
            set => _sdcOrder = value;
        }

        public override void OnReset()
        {
            _zoomVelocity = 0f;
            _isDirty = false;
            _magnitude = 0f;
            _previousCamSize = 0f;
        }

		public void SetMagnitude(float magnitude)
		{
			_isDirty = true;

            _magnitude = magnitude;
		}
    }
}
