/*
 * Plain analytics configuration: an array with one GAPlatforms entry per platform holding its
 * keys, plus cloud project identifiers; every value starts null.
 */
using System;

namespace Source.Core.Settings
{
    [Serializable]
    public class GAPlatforms
    {
        public GAPlatforms() { }

        public string PlatformName { get; set; }
        public string GAGameKey { get; set; }
        public string GASecretKey { get; set; }
    }

    [Serializable]
    public class AnalyticsSettings
    {
        public AnalyticsSettings() { }

        public GAPlatforms[] GAPlatforms { get; set; }
        public string UnityCloudID { get; set; }
        public string UnityCloudName { get; set; }
        public string UnityCloudCompanyName { get; set; }
    }
}
