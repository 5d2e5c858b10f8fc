// Stand-in for the ProCamera2D camera asset (not served by any registry): an extension that moves the camera after it followed its targets, in PMOrder order.
namespace Com.LuisPedroFonseca.ProCamera2D
{
	public interface IPostMover
	{
		void PostMove(float deltaTime);

		int PMOrder { get; set; }
	}
}
