using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.User
{
    /// <summary>
    /// The push notification token of this device.
    /// </summary>
    public sealed class RegisterNotificationData
    {
        [JsonProperty("notification_token")]
        public string NotificationToken { get; set; }
    }
}
