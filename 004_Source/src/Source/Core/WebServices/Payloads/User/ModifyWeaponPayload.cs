using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Authentication;

namespace Source.Core.WebServices.Payloads.User
{
    /// <summary>
    /// Body for crafting or recycling a weapon; the weapon is named in the address.
    /// </summary>
    public sealed class ModifyWeaponPayload : Payload
    {
        [JsonProperty("auth")]
        public AuthPayload Auth { get; set; }
    }
}
