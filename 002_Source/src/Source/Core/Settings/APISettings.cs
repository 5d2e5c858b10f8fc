using System;
using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.Settings
{
    /// <summary>
    /// Web API part of the build settings: where the API, store and CDN are, the static data cache
    /// file, and the game version and authentication the client reports.
    /// </summary>
    [Serializable]
    public sealed class APISettings
    {
        /// <summary>
        /// JSON build settings fill the constructor by parameter name.
        /// </summary>
        public APISettings(string cdnURL, string staticDataFileName, string apiURL, string storeURL, string apiVersion, int gameVersion, AuthenticationType authenticationType)
        {
            CDNURL = cdnURL;
            StaticDataFileName = staticDataFileName;
            APIURL = apiURL;
            StoreURL = storeURL;
            APIVersion = apiVersion;
            GameVersion = gameVersion;
            AuthenticationType = authenticationType;
        }

        public string CDNURL { get; }
        public string StaticDataFileName { get; }
        public string APIURL { get; }
        public string StoreURL { get; }
        public string APIVersion { get; }
        public int GameVersion { get; }
        public AuthenticationType AuthenticationType { get; set; }

        /// <summary>
        /// Where the real-time notification server is; the client connects to it after the login
        /// </summary>
        public string RTNURL { get; set; }

        /// <summary>
        /// How the API's JSON treats null values
        /// </summary>
        public NullValueHandling JsonNullValueHandling { get; set; }
    }
}
