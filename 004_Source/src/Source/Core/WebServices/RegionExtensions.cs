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

        /// <summary>
        /// The name a player sees for the region ("North America", "Europe", ...).
        /// </summary>
        public static string GetName(this Region region)
        {
            switch (region)
            {
                case Region.NA: return "North America";
                case Region.SA: return "South America";
                case Region.EU: return "Europe";
                case Region.AP: return "Asia Pacific";
                case Region.AU: return "Australia";
                default: return region.ToString();
            }
        }
    }
}
