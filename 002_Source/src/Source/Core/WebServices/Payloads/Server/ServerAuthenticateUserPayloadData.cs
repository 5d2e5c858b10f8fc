/*
 * Per-user authentication payload: the room, the game mode and a privacy flag, with user ID and
 * token nested under an "auth" JSON object.
 */
using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Server
{
	public struct ServerAuthenticateUserData
	{
        [JsonProperty("room_id")]
        public int RoomID;
        [JsonProperty("game_mode_id")]
        public int GameModeID;
        [JsonProperty("is_private")]
        public bool IsPrivate;
        [JsonProperty("auth")]
        public ServerAuthenticateUserAuth Auth;
	}

	public struct ServerAuthenticateUserAuth
	{
        [JsonProperty("user_id")]
        public int UserID;
        [JsonProperty("user_token")]
        public string UserToken;
	}
}
