/*
 * Medal entry from JSON: a medal id and the amount the user holds.
 */
using System;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public sealed class UserMedalData
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public int ID { get; set; }

        [Newtonsoft.Json.JsonProperty("amount")]
        public int Amount { get; set; }
    }
}
