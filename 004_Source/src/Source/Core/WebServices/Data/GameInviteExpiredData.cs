/*
 * JSON payload for an expired game invite, sharing the id, type, created and expires fields of the
 * inbox and friend-removed payloads and adding a numeric room_id.
 */
using System;

namespace Source.Core.WebServices.Data
{
    public sealed class GameInviteExpiredData
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public String ID { get; set; }

        [Newtonsoft.Json.JsonProperty("type")]
        public String Type { get; set; }

        [Newtonsoft.Json.JsonProperty("created")]
        public Int64 Created { get; set; }

        [Newtonsoft.Json.JsonProperty("expires")]
        public Int64 Expires { get; set; }

        [Newtonsoft.Json.JsonProperty("room_id")]
        public int RoomID { get; set; }
    }
}
