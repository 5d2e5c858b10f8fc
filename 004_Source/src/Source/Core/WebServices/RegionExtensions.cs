namespace Source.Core.WebServices
{
    /// <summary>
    /// The code a region goes by on the backend and on match servers ("NA", "EU", ...).
    /// </summary>
    public static class RegionExtensions
    {
        public static string GetCode(this Region region)
        {
            return region.ToString();
        }
    }
}
