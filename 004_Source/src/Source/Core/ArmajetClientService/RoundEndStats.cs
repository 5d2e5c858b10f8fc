/*
 * Serializable end-of-round record. The first group holds this round's results, and the Previous
 * group holds the account values as they stood before them, so both can be read side by side.
 */
using System;
using System.Collections.Generic;
using Source.Core.WebServices.Data;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A set of data transafer objects that details a player's end game statistics.
	/// </summary>
	[Serializable]
	public sealed class RoundEndStats
	{
		//Round stats
		public RoundResult RoundResult;
		public int Kills;
		public int Deaths;
		public int Assists;
		public int Suicides;
		public int Medals;
		public int Score;
		public int Accuracy;
		public int BestKillStreak;
		/// <summary>
		/// Named as a delta, unlike the counts above it.
		/// </summary>
		public int ValorDelta;
		public bool HasBounty;
		public bool KilledBounty;

		//Account stats
		public int PreviousGold;
		public int PreviousXP;
		public int PreviousLevelID;
		/// <summary>
		/// Unity's own serializer skips Dictionary fields, so these two survive only serializers
		/// that support dictionaries.
		/// </summary>
		public Dictionary<int, PlayerWeaponType> PreviousWeaponTypes;
		public Dictionary<int, BountySlot> PreviousBounties;
		/// <summary>
		/// Previous averages are floats and bests are ints, except the kill/death ratio, which is a
		/// float in both.
		/// </summary>
		public float PreviousAverageScore;
		public float PreviousAverageKills;
		public float PreviousAverageDeaths;
		public float PreviousAverageKillDeathRatio;
		public float PreviousAverageKillStreak;
		public float PreviousAverageMedals;
		public int PreviousBestScore;
		public int PreviousBestKills;
		public float PreviousBestKillDeathRatio;
		public int PreviousBestKillStreak;
		public int PreviousBestMedals;
	}
}
