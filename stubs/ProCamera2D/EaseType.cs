// Stand-in for the ProCamera2D camera asset (not served by any registry): the easings the game names.
namespace Com.LuisPedroFonseca.ProCamera2D
{
	public enum EaseType
	{
		EaseInOut,
		EaseOutQuint,
	}
}
