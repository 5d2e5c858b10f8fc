/*
 * JSON payload for a friend removal: a string id and type, created and expires as 64-bit numbers,
 * and a numeric user_id.
 */
using System;

namespace Source.Core.WebServices.Data
{
    public sealed class FriendRemovedData
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public String ID { get; set; }

        [Newtonsoft.Json.JsonProperty("type")]
        public String Type { get; set; }

        [Newtonsoft.Json.JsonProperty("created")]
        public Int64 Created { get; set; }

        [Newtonsoft.Json.JsonProperty("expires")]
        public Int64 Expires { get; set; }

        [Newtonsoft.Json.JsonProperty("user_id")]
        public int UserID { get; set; }
    }
}
