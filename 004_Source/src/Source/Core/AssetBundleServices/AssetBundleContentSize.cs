/*
 * Maps asset bundle names to long values, read from the "data" object of a Contents.json file.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Source.Core.AssetBundleServices
{
    public sealed class AssetBundleContentSize
    {
        public const string FileName = "Contents.json";

        #region Properties

        [JsonProperty("data")]
        public Dictionary<string, long> AssetBundles { get; set; }
        #endregion
    }
}
