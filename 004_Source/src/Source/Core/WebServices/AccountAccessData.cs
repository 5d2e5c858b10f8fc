using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices
{
    /// <summary>
    /// The session: user credentials, the web token, the notification channel and the server's clock.
    /// </summary>
    public sealed class AccountAccessData
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        [JsonProperty("jwt")]
        public string JWT { get; set; }

        [JsonProperty("notification_channel")]
        public string NotificationChannel { get; set; }

        [JsonProperty("current_time")]
        public long CurrentTime { get; set; }

        [JsonProperty("account_status")]
        public AccountStatus AccountStatus { get; set; }
    }
}
