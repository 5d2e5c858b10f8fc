/*
 * Recipe records for crafting and recycling weapons, deserialized by Newtonsoft.Json. WeaponRecipe
 * combines a CraftingIngredients recipe, an integer recycle reward and a RecycleCost. Both of
 * those hold CurrencyData arrays, and the recipe also lists weapon ingredients.
 */
using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data
{
	/// <summary>
	/// Describes the recipe and resulting reward of recycling a weapon
	/// </summary>
	[Serializable]
	public sealed class WeaponRecipe : BaseData
	{
		/// <summary>
		/// Recipe
		/// </summary>
		[JsonProperty("recipe")]
		public CraftingIngredients Recipe { get; set; }

		/// <summary>
		/// RecycleReward
		/// </summary>
		[JsonProperty("recycle_reward")]
		public int RecycleReward { get; set; }

		/// <summary>
		/// RecycleCost
		/// </summary>
		[JsonProperty("recycle_cost")]
		public RecycleCost RecycleCost { get; set; }
	}

	/// <summary>
	/// RecycleCost has the same pair of currency arrays that CraftingIngredients uses. Either array
	/// stays null if its key is absent, so check for null before iterating.
	/// </summary>
	[Serializable]
	public sealed class RecycleCost
	{
		[JsonProperty("currencies")]
		public CurrencyData[] Currencies { get; set; }

		[JsonProperty("buy_now_currencies")]
		public CurrencyData[] BuyNowCurrencies { get; set; }
	}

	/// <summary>
	/// WeaponIngredient pairs an integer id with an amount. The id is not looked up here.
	/// </summary>
	[Serializable]
	public sealed class WeaponIngredient
	{
		[JsonProperty("id")]
		public int ID { get; set; }

		[JsonProperty("amount")]
		public int Amount { get; set; }
	}

	[Serializable]
	public sealed class CraftingIngredients
	{
		[JsonProperty("currencies")]
		public CurrencyData[] Currencies { get; set; }

		[JsonProperty("weapons")]
		public WeaponIngredient[] Weapons { get; set; }

		/// <summary>
		/// IsBuyNow is a separate flag. Nothing here ties it to whether BuyNowCurrencies is
		/// present.
		/// </summary>
		[JsonProperty("is_buy_now")]
		public bool IsBuyNow { get; set; }

		[JsonProperty("buy_now_currencies")]
		public CurrencyData[] BuyNowCurrencies { get; set; }

		[JsonProperty("breakage")]
		public int Breakage { get; set; }
	}
}
