// Stand-in for PaperPlaneTools' RateBox (a store-rating prompt no registry serves): there is no store here, so Show only counts the prompts.
namespace PaperPlaneTools
{
	public class RateBox
	{
		private static RateBox _instance;

		public static RateBox Instance => _instance ?? (_instance = new RateBox());

		public int ShownCount { get; private set; }

		public void Show()
		{
			ShownCount++;
		}
	}
}
