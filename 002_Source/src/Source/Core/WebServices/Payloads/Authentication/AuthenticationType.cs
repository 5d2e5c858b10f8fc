/*
 * Authentication kinds; desktop is 0, and the names mix lowercase and PascalCase.
 */
namespace Source.Core.WebServices.Payloads.Authentication
{
	public enum AuthenticationType
	{
		desktop,
		ios,
		android,
		none,
		Standard,
		Steam,
		Valorant
	}
}
