/*
 * Contract for the player's cached state: user data and tokens, plus queries and updates for
 * weapons, ingredients, loadouts, bounty slots, perks, avatars, skins and jets. Inventory changes
 * come in as InventoryUpdate arrays through ProcessInventoryUpdates, and single items are looked
 * up by integer ID.
 */
using System.Collections.Generic;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Server;

namespace Source.Core.Caches
{
    public interface IPlayerCache
    {
        UserData UserData { get; set; }
        string UserToken { get; set; }
        string UserJWT { get; set; }
        string NotificationChannel { get; set; }

        /// <summary>
        /// CanCraftWeapons checks a whole recipe, while HasWeaponIngredient checks one weapon ID
        /// against an amount.
        /// </summary>
        bool CanCraftWeapons(WeaponRecipe weaponRecipe);
        bool HasWeaponIngredient(int weaponID, int amount);
        void UpdateWeaponTypeXP(int weaponTypeID, int xp);
        void UpdateWeaponTotal(int weaponID, int amount);

        int GetWeaponIngredient(int weaponID);

        void ProcessInventoryUpdates(InventoryUpdate[] updates);
        LoadoutData GetLoadout(int loadoutID);
        void SetLoadout(LoadoutData loadout);
        /// <summary>
        /// Takes the currency array as an argument, so it searches whatever array the caller
        /// passes.
        /// </summary>
        int FindCurrency(CurrencyData[] currencies, CurrencyType type);
        PlayerWeaponType GetWeaponType(int weaponTypeID);
        PlayerWeaponData GetPlayerWeaponData(int id);
        BountySlot GetBountySlot(int slotID);
        PlayerPerkData GetPlayerPerk(int id);
        AvatarData GetAvatarData(int avatarID);
        Source.Core.WebServices.Data.PlayerSkinData GetSkinData(int skinID);
        Source.Core.WebServices.Data.PlayerJetData GetJetData(int jetID);
        bool IsAvatarOwned(int avatarID);
        /// <summary>
        /// Returns a list of per-rarity totals for one weapon type.
        /// </summary>
        List<PlayerWeaponRarityData> GetPlayerWeaponTotals(int weaponTypeID);
    }
}
