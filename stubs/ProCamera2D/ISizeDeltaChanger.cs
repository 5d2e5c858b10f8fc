// Stand-in for the ProCamera2D camera asset (not served by any registry): an extension that changes the screen height each frame, in SDCOrder order.
namespace Com.LuisPedroFonseca.ProCamera2D
{
	public interface ISizeDeltaChanger
	{
		float AdjustSize(float deltaTime, float originalDelta);

		int SDCOrder { get; set; }
	}
}
