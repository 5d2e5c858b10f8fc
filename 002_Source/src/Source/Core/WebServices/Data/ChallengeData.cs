/*
 * Newtonsoft JSON models for challenges and challenge categories. A challenge holds its text, a
 * directive ID, three separate rewards (gold, paragon and score), a required count and a time
 * limit. A category lists its levels as int IDs.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

namespace Source.Core.WebServices.Data
{
	public class Challenge
	{
		#region Public

        #region JSON

        [JsonProperty("name")]
        public string name { get; set; }

        [JsonProperty("description")]
        public string description { get; set; }

        /// <summary>
        /// A plain int ID of the same kind that IDataService.GetDirectiveData takes.
        /// </summary>
        [JsonProperty("directive_id")]
        public int directive_id { get; set; }

        [JsonProperty("gold_reward")]
        public int gold_reward { get; set; }

        [JsonProperty("paragon_reward")]
        public int paragon_reward { get; set; }

        [JsonProperty("score_reward")]
        public int score_reward { get; set; }

        [JsonProperty("count_required")]
        public int count_required { get; set; }

        /// <summary>
        /// The unit of time_limit is not fixed by this class; it is stored as the int received.
        /// </summary>
        [JsonProperty("time_limit")]
        public int time_limit { get; set; }

        #endregion

        #endregion
    }

    public class ChallengeCategory
    {
        #region Public

        #region JSON

        [JsonProperty("name")]
        public string name { get; set; }

        [JsonProperty("description")]
        public string description { get; set; }

        [JsonProperty("image_url")]
        public string image_url { get; set; }

        /// <summary>
        /// level_count is read separately from levels, and nothing here checks it against
        /// levels.Count.
        /// </summary>
        [JsonProperty("level_count")]
        public int level_count { get; set; }

        [JsonProperty("levels")]
        public List<int> levels { get; set; }

        #endregion

        #endregion
    }
}
