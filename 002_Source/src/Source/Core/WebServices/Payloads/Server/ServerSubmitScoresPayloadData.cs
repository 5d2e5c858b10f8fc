/*
 * JSON payload for one room's match results. Header fields give the server, map, region, mode,
 * room, custom flag and game version, followed by per-entry score lines, per-user stat lines and a
 * list of quits. Score and stat lines both carry a user_id, so one user can appear in both lists.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Server
{
	public struct ServerSubmitScoresPayloadData
	{
        [JsonProperty("server_id")]
        public int ServerID;
        [JsonProperty("map_id")]
        public int MapID;
        [JsonProperty("region")]
        public string Region;
        [JsonProperty("game_mode_id")]
        public int GameModeID;
        [JsonProperty("room_id")]
        public int RoomID;
        [JsonProperty("is_custom")]
        public bool IsCustom;
        [JsonProperty("game_version")]
        public int GameVersion;
        [JsonProperty("scores")]
        public List<ServerSubmitUserScoreInfo> Scores;
        [JsonProperty("stats")]
        public List<ServerSubmitUserStatsInfo> Stats;
        /// <summary>
        /// Plain int values; IAPIService.SubmitScores takes the same List&lt;int&gt; for quits.
        /// </summary>
        [JsonProperty("quits")]
        public List<int> Quits;
	}

	public struct ServerSubmitUserScoreInfo
	{
        /// <summary>
        /// Type and Action are raw ints whose meanings are not defined in this file.
        /// </summary>
        [JsonProperty("type")]
        public int Type;
        [JsonProperty("action")]
        public int Action;
        [JsonProperty("item_id")]
        public int ItemID;
        [JsonProperty("amount")]
        public int Amount;
        [JsonProperty("xp")]
        public int XP;
        [JsonProperty("user_id")]
        public int UserID;
	}

	public struct ServerSubmitUserStatsInfo
	{
        [JsonProperty("user_id")]
        public int UserID;
        [JsonProperty("time_played")]
        public int TimePlayed;
        /// <summary>
        /// Tied and Won are separate bools, and nothing here stops both from being set.
        /// </summary>
        [JsonProperty("tied")]
        public bool Tied;
        [JsonProperty("won")]
        public bool Won;
        [JsonProperty("gold")]
        public int Gold;
        [JsonProperty("score")]
        public int Score;
        [JsonProperty("kills")]
        public int Kills;
        [JsonProperty("assists")]
        public int Assists;
        [JsonProperty("deaths")]
        public int Deaths;
        [JsonProperty("suicides")]
        public int Suicides;
        [JsonProperty("killstreak")]
        public int Killstreak;
        [JsonProperty("medals")]
        public int Medals;
        /// <summary>
        /// Accuracy is an int, so a fractional value has to be scaled or rounded before it is sent.
        /// </summary>
        [JsonProperty("accuracy")]
        public int Accuracy;
        [JsonProperty("valor")]
        public int Valor;
        /// <summary>
        /// valor_delta is sent alongside valor, and nothing here ties one to the other.
        /// </summary>
        [JsonProperty("valor_delta")]
        public int ValorDelta;
        [JsonProperty("has_bounty")]
        public bool HasBounty;
        [JsonProperty("bounty_complete")]
        public bool BountyComplete;
	}
}
