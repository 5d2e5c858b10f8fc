/*
 * Like APIRedirectHandler, but without the includeAuthHeader flag.
 */
namespace Source.Core.WebServices
{
	public delegate void RedirectHandler(WebRequestMethod method, string fullUrl, string payload,
	                                     GeneralResponseHandler handler, int timeoutMS);
}
