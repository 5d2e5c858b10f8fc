/*
 * Binds one avatar type name, read from the avatar_Type key, plus the inherited id.
 */
using Newtonsoft.Json;

namespace Source.Core.WebServices.Data
{
    public sealed class AvatarTypeData : BaseData
    {
        [JsonProperty("avatar_Type")]
        public string AvatarType { get; set; }
    }
}
