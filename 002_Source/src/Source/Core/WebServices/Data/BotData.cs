/*
 * Maps one bot entry, a user id and a display name, from the user_id and name keys.
 */
using System;
using Newtonsoft.Json;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public sealed class BotData
    {
        [JsonProperty("user_id")]
        public int UserID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
