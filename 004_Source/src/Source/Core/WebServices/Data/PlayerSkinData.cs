/*
 * Avatar skin entry from JSON: a skin id and whether the user owns it.
 */
using System;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public sealed class PlayerSkinData
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public int ID { get; set; }

        [Newtonsoft.Json.JsonProperty("is_owned")]
        public Boolean IsOwned { get; set; }
    }
}
