using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data
{
	/// <summary>
	/// Used to better classify weapons into more general groupings
	/// </summary>
	[Serializable]
	public sealed class WeaponCategory : BaseData
	{
		/// <summary>
		/// Category Name
		/// </summary>
		[JsonProperty("name")]
		public string Name { get; set; }
	}
}
