using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.User
{
    /// <summary>
    /// Answer to the perk edit.
    /// </summary>
    public sealed class EditPerkResponse : Response
    {
        [JsonProperty("data")]
        public EditPerkResponseData Data { get; set; }
    }
}
