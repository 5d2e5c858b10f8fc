/*
 * Callback for a raw response: the body text and its numeric code.
 */
namespace Source.Core.WebServices
{
	public delegate void GeneralResponseHandler(string response, int responseCode);
}
