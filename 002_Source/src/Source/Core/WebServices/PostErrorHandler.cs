/*
 * Signature of IAPIService.PostError: the endpoint plus the ErrorResponse for it.
 */
using Source.Core.WebServices.Responses;

namespace Source.Core.WebServices
{
	public delegate void PostErrorHandler(string endPoint, ErrorResponse errorResponse);
}
