// Stand-in for PaperPlaneTools' Alert (a native-dialog plugin no registry serves): the alert an adapter shows.
namespace PaperPlaneTools
{
	public class Alert
	{
	}
}
