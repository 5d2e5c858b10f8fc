/*
 * Maps one medal category record, which is the inherited id plus its name.
 */
using System;
using Newtonsoft.Json;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public sealed class MedalCategory : BaseData
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
