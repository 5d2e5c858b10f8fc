/*
 * Account states; the first three names are lowercase, the rest PascalCase.
 */
namespace Source.Core.WebServices.Payloads.Authentication
{
	public enum AccountStatus
	{
		register,
		consolidated,
		existing,
        Current,
        Anonymous,
        New,
        Loaded,
        AccountNeedsSwitch
	}
}
