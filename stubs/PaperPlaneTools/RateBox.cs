// Stand-in for PaperPlaneTools' RateBox (a store-rating prompt no registry serves): there is no store here, so Show only counts the prompts.
namespace PaperPlaneTools
{
	public class RateBox
	{
		private static RateBox _instance;

		public static RateBox Instance => _instance ?? (_instance = new RateBox());

		private int _shownCount;

		public void Show()
		{
			_shownCount++;
		}
	}
}
