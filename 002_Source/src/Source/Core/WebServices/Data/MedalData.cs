/*
 * JSON models for medals and medal categories. A category refers to medals only by int IDs, and
 * any missing key leaves its property null.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

namespace Source.Core.WebServices.Data
{
    public class Medal
	{
		#region Data

        [JsonProperty("name")]
        public string name { get; set; }

        [JsonProperty("description")]
        public string description { get; set; }

        /// <summary>
        /// Nested ImageData object; it stays null when the JSON has no images key.
        /// </summary>
        [JsonProperty("images")]
        public ImageData images { get; set; }

        #endregion
    }
    public class MedalCategory
    {
        #region Public

        #region JSON

        [JsonProperty("name")]
        public string name { get; set; }

        [JsonProperty("description")]
        public string description { get; set; }

        [JsonProperty("medal_ids")]
        public List<int> medal_ids { get; set; }

        #endregion

        #endregion
    }
}
