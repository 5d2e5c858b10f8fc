using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.User
{
    /// <summary>
    /// Answer to the loadout edit: the loadout as the server keeps it.
    /// </summary>
    public sealed class EditLoadoutResponse : Response
    {
        [JsonProperty("data")]
        public EditLoadoutResponseData Data { get; set; }
    }
}
