/*
 * Adds nothing to Response, so only the base success, status and error fields apply.
 */
namespace Source.Core.WebServices.Responses.Server
{
    public sealed class ServerDisconnectUserResponse : Response
    {
    }
}
