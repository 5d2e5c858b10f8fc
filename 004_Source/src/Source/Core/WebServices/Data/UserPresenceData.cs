/*
 * Online presence of one user read from JSON, plus UserPresenceUpdate, which wraps a single
 * presence under the presence key.
 */
using System;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public sealed class UserPresenceData
    {
        [Newtonsoft.Json.JsonProperty("user_id")]
        public int UserID { get; set; }

        [Newtonsoft.Json.JsonProperty("game_mode_id")]
        public int GameModeID { get; set; }

        [Newtonsoft.Json.JsonProperty("room_id")]
        public int RoomID { get; set; }

        [Newtonsoft.Json.JsonProperty("is_custom")]
        public Boolean IsCustom { get; set; }

        [Newtonsoft.Json.JsonProperty("is_private")]
        public Boolean IsPrivate { get; set; }

        [Newtonsoft.Json.JsonProperty("offline")]
        public Boolean Offline { get; set; }

        /// <summary>
        /// Not serialized; derived on each read as the inverse of Offline, so a payload without an
        /// offline key reads as online.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Boolean IsOnline
        { 
            get { return !Offline; }
        }
    }

    public sealed class UserPresenceUpdate
    {
        /// <summary>
        /// A public field rather than a property; Newtonsoft.Json binds a public field marked with
        /// JsonProperty the same way.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("presence")]
        public UserPresenceData Presence;
    }
}
