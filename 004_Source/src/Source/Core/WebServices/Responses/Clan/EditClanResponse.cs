using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.Clan
{
    /// <summary>
    /// Answer to editing the player's clan.
    /// </summary>
    public sealed class EditClanResponse : Response
    {
        [JsonProperty("data")]
        public ClanResponseData Data { get; set; }
    }
}
