/*
 * One inbox entry from JSON: the same id, type, created and expires header as the notification
 * payloads, plus nested profile, presence, clan and member list objects.
 */
using System;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public sealed class InboxData
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public String ID { get; set; }

        [Newtonsoft.Json.JsonProperty("type")]
        public String Type { get; set; }

        [Newtonsoft.Json.JsonProperty("created")]
        public Int64 Created { get; set; }

        [Newtonsoft.Json.JsonProperty("expires")]
        public Int64 Expires { get; set; }

        /// <summary>
        /// Newtonsoft.Json leaves each of these nested properties null when its key is absent, so
        /// readers have to check before using them.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("user")]
        public ProfileData Profile { get; set; }

        [Newtonsoft.Json.JsonProperty("presence")]
        public UserPresenceData Presence { get; set; }

        [Newtonsoft.Json.JsonProperty("clan")]
        public ClanData Clan { get; set; }

        [Newtonsoft.Json.JsonProperty("members")]
        public ProfileData[] Members { get; set; }
    }
}
