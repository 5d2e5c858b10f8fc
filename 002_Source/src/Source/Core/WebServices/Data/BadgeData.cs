/*
 * JSON models for badges and badge categories, mapped by JsonProperty names. A category refers to
 * badges only by the int IDs in badge_ids and does not embed Badge objects.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

namespace Source.Core.WebServices.Data
{
	public class Badge
	{
		#region Public

		#region JSON

        [JsonProperty("name")]
        public string name { get; set; }

        [JsonProperty("description")]
        public string description { get; set; }

        /// <summary>
        /// ImageData is read as a nested JSON object; when the key is missing, this stays null.
        /// </summary>
        [JsonProperty("images")]
        public ImageData images { get; set; }

        #endregion

        #endregion
    }

    public class BadgeCategory
    {
        #region Public

        #region JSON

        [JsonProperty("name")]
        public string name { get; set; }

        [JsonProperty("description")]
        public string description { get; set; }

        [JsonProperty("badge_ids")]
        public List<int> badge_ids { get; set; }

        #endregion

        #endregion
    }

}
