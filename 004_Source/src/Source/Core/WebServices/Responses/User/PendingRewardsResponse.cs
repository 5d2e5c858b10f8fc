using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.User
{
    /// <summary>
    /// Answer to asking for the rewards waiting for the player.
    /// </summary>
    public sealed class PendingRewardsResponse : Response
    {
        [JsonProperty("data")]
        public PendingRewardsResponseData Data { get; set; }
    }
}
