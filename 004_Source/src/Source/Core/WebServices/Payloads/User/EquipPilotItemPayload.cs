/*
 * Request body for equipping one or more pilot items.
 */
using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Core.WebServices.Data;

namespace Source.Core.WebServices.Payloads.User
{
    /// <summary>
    /// Body of equipping pilot items.
    /// </summary>
    public sealed class EquipPilotItemPayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }

        /// <summary>
        /// Unlike the other edit bodies, "data" is a JSON array, so several pilot items go in one
        /// request.
        /// </summary>
        [JsonProperty("data")]
        public EquipPilotItemData[] Data { get; set; }
    }
}
