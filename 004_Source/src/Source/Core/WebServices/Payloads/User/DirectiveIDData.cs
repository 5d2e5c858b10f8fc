using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.User
{
    /// <summary>
    /// The directive acted on.
    /// </summary>
    public sealed class DirectiveIDData
    {
        [JsonProperty("directive_id")]
        public int DirectiveID { get; set; }
    }
}
