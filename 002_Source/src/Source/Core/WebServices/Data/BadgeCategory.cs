/*
 * Maps one badge category record, which is the inherited id plus its name.
 */
using System;
using Newtonsoft.Json;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public sealed class BadgeCategory : BaseData
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
