using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.User
{
    /// <summary>
    /// The new alias asked for.
    /// </summary>
    public sealed class EditData
    {
        [JsonProperty("alias")]
        public string Alias { get; set; }
    }
}
