using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses
{
    /// <summary>
    /// The body of an API* call as the server sends it: the common success and error fields with
    /// the typed data under "data". APIService turns it into an APIResponse.
    /// </summary>
    internal sealed class APIResponseBody<TData> : Response where TData : class
    {
        [JsonProperty("data")]
        public TData Data { get; set; }
    }
}
