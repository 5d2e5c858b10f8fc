/*
 * Adds a JSON description to BaseData, plus an AssetBundleName that JSON skips, so it stays null
 * until code sets it.
 */
using System;
using Newtonsoft.Json;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public abstract class BaseAssetData : BaseData
    {
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonIgnore]
        public string AssetBundleName { get; set; }
    }

}
