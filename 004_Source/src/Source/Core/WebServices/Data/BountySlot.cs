/*
 * Bounty slot read from JSON that keeps its slot number in the ID inherited from BaseData.
 */
using System;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public sealed class BountySlot : BaseData
    {
        public BountySlot() { }

        /// <summary>
        /// Reads and writes the inherited ID, so slot_id in JSON and ID are one and the same value.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("slot_id")]
        public int SlotID { get { return ID; } set { ID = value; } }

        [Newtonsoft.Json.JsonProperty("ready_by")]
        public long ReadyBy { get; set; }

        [Newtonsoft.Json.JsonProperty("is_full")]
        public Boolean IsFull { get; set; }

        /// <summary>
        /// Bound to the is_unlocking key.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("is_unlocking")]
        public Boolean IsDecrypting { get; set; }

        [Newtonsoft.Json.JsonProperty("pack_id")]
        public int PackID { get; set; }
    }
}
