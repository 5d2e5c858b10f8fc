/*
 * Playlist record deserialized by Newtonsoft.Json from snake_case keys. It holds a name, a key,
 * player and spectator limits, and ranked and visible flags.
 */
using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data
{
	[Serializable]
	public sealed class Playlist : BaseAssetData
	{
		[JsonProperty("name")]
		public string Name
		{
			get;
			set;
		}

		[JsonProperty("key")]
		public string Key
		{
			get;
			set;
		}

		/// <summary>
		/// GameModeList stays one raw string, and ConfigID stays a bare integer. This class parses
		/// neither of them.
		/// </summary>
		[JsonProperty("game_mode_list")]
		public string GameModeList
		{
			get;
			set;
		}

		[JsonProperty("config_id")]
		public int ConfigID
		{
			get;
			set;
		}

		[JsonProperty("min_players")]
		public int MinPlayers
		{
			get;
			set;
		}

		[JsonProperty("max_players")]
		public int MaxPlayers
		{
			get;
			set;
		}

		[JsonProperty("max_spectators")]
		public int MaxSpectators
		{
			get;
			set;
		}

		[JsonProperty("is_ranked")]
		public bool IsRanked
		{
			get;
			set;
		}

		[JsonProperty("is_visible")]
		public bool IsVisible
		{
			get;
			set;
		}
	}
}
