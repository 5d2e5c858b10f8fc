using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices
{
    /// <summary>
    /// The account switched to and whether it needs an ID login.
    /// </summary>
    public sealed class AccountSwitchResponseData
    {
        [JsonProperty("account_status")]
        public AccountStatus AccountStatus { get; set; }

        [JsonProperty("requires_midator_id")]
        public bool RequiresMidatorID { get; set; }
    }
}
