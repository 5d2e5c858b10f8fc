/*
 * Groups two API paths, the CDN URL lookup and the static data fetch, each in its own nested
 * static class.
 */
namespace Source.Core.WebServices
{
    public abstract class SharedEndpoints
    {
        public static class CDNEndPoints
        {
            internal static readonly string GetURL = "/api/cdn/get-url";
        }

        public static class StaticDataEndPoints
        {
            public static readonly string StaticData = "/api/static/data";
        }
    }
}
