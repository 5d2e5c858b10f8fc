/*
 * JSON payload listing rooms to destroy, wrapped as room_list; each entry is a room ID with an int
 * destroy value.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Server
{
    public struct ServerDestroyRoomInfo
	{
        [JsonProperty("room_id")]
        public int RoomID;
        [JsonProperty("destroy")]
        public int Destroy;
    }

	public struct ServerDestroyRoomsPayloadData
	{
        [JsonProperty("room_list")]
        public List<ServerDestroyRoomInfo> RoomList;
	}
}
