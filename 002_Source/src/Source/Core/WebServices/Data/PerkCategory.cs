/*
 * Perk category record that maps the JSON "name" key onto Name.
 */
using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data
{
	[Serializable]
	public sealed class PerkCategory : BaseData
	{
		[JsonProperty("name")]
		public string Name
		{
			get;
			set;
		}
	}
}
