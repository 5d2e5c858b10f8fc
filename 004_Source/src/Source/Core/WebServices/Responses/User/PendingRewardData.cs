using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses.User
{
    /// <summary>
    /// A reward waiting for the player. Its details come as a JSON text, read by ParsePayload.
    /// </summary>
    public sealed class PendingRewardData
    {
        [JsonProperty("id")]
        public int ID { get; set; }

        [JsonProperty("payload")]
        public string Payload { get; set; }

        /// <summary>
        /// Returns null when the details are missing or are no reward JSON.
        /// </summary>
        public PendingRewardPayload ParsePayload()
        {
            if (string.IsNullOrEmpty(Payload))
            {
                return null;
            }

            try
            {
                return JsonConvert.DeserializeObject<PendingRewardPayload>(Payload);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
