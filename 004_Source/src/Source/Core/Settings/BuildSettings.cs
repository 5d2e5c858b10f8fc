/*
 * Holds the build-time configuration sections, read and written with Newtonsoft.Json, plus an
 * Invalid flag that never goes through JSON. The full constructor only assigns its arguments, and
 * the two shorter ones chain to it and then fill in defaults.
 */
using Newtonsoft.Json;
using SYBEVAN.Logging;
using System;

namespace Source.Core.Settings
{
    [Serializable]
    public sealed class BuildSettings
    {
        private bool _invalidSettings = false;

        /// <summary>
        /// The only constructor that sets Invalid. It also replaces the null log settings with a
        /// default that logs every level with stack traces, leaving the other sections null.
        /// </summary>
        public BuildSettings(bool invalidSettings, APISettings APISettings) : this(null, null, APISettings, null, null, null, null)
        {
            _invalidSettings = invalidSettings;
            LogSettings = new LogSettings{ LogLevel = LogLevel.All, Host = "203.0.113.10", Facility = "UnityClient", Port = 12203, PrintStackTrace = true };
        }

        /// <summary>
        /// Every section is null except APISettings, a placeholder with empty strings, port -1 and
        /// no authentication.
        /// </summary>
        public BuildSettings() : this(null, null, null, null, null, null, null)
        {
            APISettings = new APISettings(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, -1, WebServices.Payloads.Authentication.AuthenticationType.none);
        }

        public BuildSettings(RealTimeServerSettings realTimeSettings, LogSettings logSettings, APISettings apiSettings, 
            FeatureSettings featureSettings, AnalyticsSettings analyticsSettings, 
            string oneSignalAPIKey, PublishingSettings publishingSettings)
        {
            ServerSettings = realTimeSettings;
            LogSettings = logSettings;
            APISettings = apiSettings;
            FeatureSettings = featureSettings;
            AnalyticsSettings = analyticsSettings;
            OneSignalAPIKey = oneSignalAPIKey;
            PublishingSettings = publishingSettings;
        }

        /// <summary>
        /// JsonIgnore keeps this out of JSON, and deserialization goes through the parameterless
        /// constructor, so a deserialized instance reads false.
        /// </summary>
        [JsonIgnore] public bool Invalid { get { return _invalidSettings; } }
        /// <summary>
        /// No constructor sets this, so it starts as the enum's default value.
        /// </summary>
        public EnvironmentTarget EnvironmentTarget { get; set; }
        public RealTimeServerSettings ServerSettings { get; set; }
        public LogSettings LogSettings { get; set; }
        // Replaced, not filled in, when read from JSON: the placeholder set by the parameterless
        // constructor has read-only addresses.
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public APISettings APISettings { get; set; }
        public FeatureSettings FeatureSettings { get; set; }
        public AnalyticsSettings AnalyticsSettings { get; set; }
        public string OneSignalAPIKey { get; set; }
        public PublishingSettings PublishingSettings { get; set; }
    }
}
