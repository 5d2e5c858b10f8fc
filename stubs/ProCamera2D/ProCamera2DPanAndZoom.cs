// Stand-in for the ProCamera2D camera asset (not served by any registry): the touch pan and zoom extension: holds what it is allowed to do; no touch gestures reach it here, so it changes no size.
namespace Com.LuisPedroFonseca.ProCamera2D
{
	public class ProCamera2DPanAndZoom : BasePC2D, ISizeDeltaChanger
	{
		public bool AllowPan = true;
		public bool AllowZoom = true;

		public float PreviousZoomAmount { get; private set; }

		public int SDCOrder { get; set; } = 0;

		public float AdjustSize(float deltaTime, float originalDelta)
		{
			PreviousZoomAmount = 0f;
			return originalDelta;
		}

		public void TogglePan(bool value)
		{
			AllowPan = value;
		}

		public void RefreshPanAndZoomState()
		{
			PreviousZoomAmount = 0f;
		}
	}
}
