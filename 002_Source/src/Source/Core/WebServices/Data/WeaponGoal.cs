using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data
{
	/// <summary>
	/// Used to store a conversion from weapon types to experience
	/// levels that are referenced by WeaponType and its stats
	/// </summary>
	[Serializable]
	public sealed class WeaponGoal
	{
		/// <summary>
		/// One XP threshold for a weapon level of one weapon type; WeaponType.WeaponGoals keys
		/// these by int.
		/// </summary>
		[JsonProperty("weapon_level_id")]
		public int WeaponLevelID { get; set; }

		/// <summary>
		/// Links this goal to a WeaponType by id.
		/// </summary>
		[JsonProperty("weapon_type_id")]
		public int WeaponTypeID { get; set; }

		/// <summary>
		/// A missing key leaves the requirement at 0.
		/// </summary>
		[JsonProperty("xp_required")]
		public int XPRequired { get; set; }
	}
}
