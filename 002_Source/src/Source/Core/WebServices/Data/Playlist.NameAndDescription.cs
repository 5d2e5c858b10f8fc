/*
 * JSON model for a playlist's name and description, mapped through explicit JsonProperty keys.
 */
using Newtonsoft.Json;


namespace Source.Core.WebServices.Data
{
	public class Playlist
	{
		#region Public
        #region JSON

        [JsonProperty("name")]
        public string name { get; set; }

        [JsonProperty("description")]
        public string description { get; set; }
        #endregion
        #endregion
    }
}
