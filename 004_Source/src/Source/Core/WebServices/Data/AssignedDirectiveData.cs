/*
 * Deserialization target for one directive assigned to a user, each property bound by
 * Newtonsoft.Json to a snake_case key such as progress_amount.
 */
using System;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public sealed class AssignedDirectiveData
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public int ID { get; set; }

        [Newtonsoft.Json.JsonProperty("difficulty")]
        public int Difficulty { get; set; }

        /// <summary>
        /// IsComplete and IsCollected are separate flags; nothing in this class ties one to the
        /// other.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("completed")]
        public Boolean IsComplete { get; set; }

        [Newtonsoft.Json.JsonProperty("is_collected")]
        public Boolean IsCollected { get; set; }

        [Newtonsoft.Json.JsonProperty("progress_amount")]
        public int ProgressAmount { get; set; }

        [Newtonsoft.Json.JsonProperty("is_active")]
        public Boolean IsActive { get; set; }

        [Newtonsoft.Json.JsonProperty("times_completed")]
        public int TimesCompleted { get; set; }

        [Newtonsoft.Json.JsonProperty("times_skipped")]
        public int TimesSkipped { get; set; }

        [Newtonsoft.Json.JsonProperty("times_unlocked")]
        public int TimesUnlocked { get; set; }

        /// <summary>
        /// Stored as a long from the next_directive key; no conversion happens in this class.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("next_directive")]
        public long NextDirectiveTime { get; set; }
    }
}
