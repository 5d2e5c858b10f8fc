using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Game
{
    /// <summary>
    /// The playlist and the region code.
    /// </summary>
    public sealed class GameRegion
    {
        [JsonProperty("playlist_id")]
        public int PlaylistID { get; set; }

        [JsonProperty("region")]
        public string Region { get; set; }
    }
}
