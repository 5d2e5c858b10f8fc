/*
 * Rarity record with a name, an integer color and a max level, read from JSON keys.
 */
using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data
{
	[Serializable]
	public sealed class Rarity : BaseData
	{
		[JsonProperty("name")]
		public string Name
		{
			get;
			set;
		}

		[JsonProperty("color")]
		public int Color
		{
			get;
			set;
		}

		[JsonProperty("max_level")]
		public int MaxLevel
		{
			get;
			set;
		}
	}
}
