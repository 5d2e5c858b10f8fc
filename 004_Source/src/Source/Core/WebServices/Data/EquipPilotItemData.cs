using Newtonsoft.Json;

namespace Source.Core.WebServices.Data
{
    /// <summary>
    /// One pilot item to equip: its store item type and its ID.
    /// </summary>
    public sealed class EquipPilotItemData
    {
        [JsonProperty("item_type_id")]
        public int ItemTypeID { get; set; }

        [JsonProperty("item_id")]
        public int ItemID { get; set; }
    }
}
