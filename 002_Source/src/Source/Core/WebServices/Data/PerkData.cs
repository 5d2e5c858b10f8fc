/*
 * Newtonsoft JSON models for perks and perk categories. A perk holds its name, description,
 * images, an equip cost and a raw int flags field, and a category lists its perks only by the int
 * IDs in perk_ids.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

namespace Source.Core.WebServices.Data
{
	public class Perk
	{
		#region Public

        #region JSON

        [JsonProperty("name")]
        public string name { get; set; }

        [JsonProperty("description")]
        public string description { get; set; }

        [JsonProperty("images")]
        public ImageData images { get; set; }

        [JsonProperty("equip_cost")]
        public int equip_cost { get; set; }

        /// <summary>
        /// Kept as a plain int; no bit meanings are defined here.
        /// </summary>
        [JsonProperty("flags")]
        public int flags { get; set; }

        #endregion

        #endregion
    }

    public class PerkCategory
    {
        #region Public

        #region JSON

        [JsonProperty("name")]
        public string name { get; set; }

        [JsonProperty("description")]
        public string description { get; set; }

        [JsonProperty("perk_ids")]
        public List<int> perk_ids { get; set; }

        #endregion

        #endregion
    }
}
