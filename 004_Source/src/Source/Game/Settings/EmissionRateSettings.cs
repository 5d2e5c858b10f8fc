/*
 * Maps an incoming amount to an emission count through three tier lists, for coins, paragon and
 * XP, all resolved by one shared lookup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Source.Game.Settings
{
	[Serializable]
	public class EmissionRateSettings
	{
		[SerializeField]
		private List<EmissionRateTier> _coinFountainTiers;
		[SerializeField]
		private List<EmissionRateTier> _paragonTiers;
		[SerializeField]
		private List<EmissionRateTier> _xpTiers;

		private const int DefaultAmount = 15;

		public int GetCoinAmount(int amount)
		{
			return GetEmissionRateFromCollection(_coinFountainTiers, amount);
		}

		public int GetParagonAmount(int amount)
		{
			return GetEmissionRateFromCollection(_paragonTiers, amount);
		}

		public int GetXPAmount(int amount)
		{
			return GetEmissionRateFromCollection(_xpTiers, amount);
		}

		/// <summary>
		/// Returns the Amount of the first tier whose inclusive Min..Max contains amount, else 15.
		/// Example: tiers 0..9→5 and 10..99→20 give 20 for 50, and 15 for 150 or an empty list.
		/// </summary>
		int GetEmissionRateFromCollection(List<EmissionRateTier> tiers, int amount)
		{
			int result = DefaultAmount;

			for (int i = 0; i < tiers.Count; i++)
			{
				EmissionRateTier data = tiers[i];
				if (amount >= data.Min && amount <= data.Max)
				{
					result = data.Amount;
					break;
				}
			}

			return result;
		}
	}
}
