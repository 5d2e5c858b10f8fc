/*
 * The four request verbs, with Post at 0, used by the redirect callbacks.
 */
namespace Source.Core.WebServices
{
    public enum WebRequestMethod
    {
        Post,
        Put,
        Get,
        Delete
    }
}
