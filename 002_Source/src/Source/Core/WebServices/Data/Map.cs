/*
 * Maps one map record: a name, an asset, a size kept as a string and a visibility flag, with the
 * id from BaseData.
 */
using System;
using Newtonsoft.Json;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public sealed class Map : BaseData
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("asset")]
        public string Asset { get; set; }

        [JsonProperty("size")]
        public string Size { get; set; }

        [JsonProperty("is_visible")]
        public bool IsVisible { get; set; }

    }

}
