/*
 * Contravariant: a handler for a base Response type can stand in for a handler of a derived type.
 */
using Source.Core.WebServices.Responses;

namespace Source.Core.WebServices
{
	public delegate void ResponseHandler<in T>(T response) where T : Response;
}
