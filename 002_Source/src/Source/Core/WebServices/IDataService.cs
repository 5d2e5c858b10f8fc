/*
 * Declares read access to the game's static content: lists of avatars, weapons, medals, perks,
 * challenges, store bundles and more, each with a lookup by int ID. Configure takes a StaticData.
 * Every list property and both totals are get-only; CDNURL is the only property that can also be
 * set.
 */
using Source.Core.WebServices.Data;

using System;
using System.Collections.Generic;

using SYBEVAN.WebServices.Data;

namespace Source.Core.WebServices
{
    public interface IDataService : IDisposable
    {
        List<Avatar> Avatars { get; }
        List<AvatarTypeData> AvatarTypes { get; }
        List<AvatarSkinData> AvatarSkins { get; }
        List<JetTrailData> JetpackTrails { get; }
        List<BotData> Bots { get; }
        List<Badge> Badges { get; }
        List<BadgeCategory> BadgeCategtories { get; }
        List<Challenge> Challenges { get; }
        /// <summary>
        /// Stored as its own int, separate from the level lists in ChallengeCategories.
        /// </summary>
        int TotalChallengeLevelCount { get; }
        List<ChallengeCategory> ChallengeCategories { get; }
        List<DirectiveData> Directives { get; }
        List<RoomConfig> RoomConfigs { get; }
        List<GameMode> GameModes { get; }
        List<Level> Levels { get; }
        List<Map> Maps { get; }
        List<Medal> Medals { get; }
        List<MedalCategory> MedalCategories { get; }
        List<Perk> Perks { get; }
        List<PerkCategory> PerkCategories { get; }
        List<Playlist> Playlists { get; }
        List<Rarity> Rarities { get; }
        List<StoreBundleData> StoreBundles { get; }
        List<StoreBundleCategoryData> StoreBundleCategories { get; }
        int TotalArmoryCount { get; }
        List<Weapon> Weapons { get; }
        List<WeaponCategory> WeaponCategories { get; }
        List<Pack> Packs { get; }
        List<WeaponType> WeaponTypes { get; }

        string ClientIP { get; }
        string CDNURL { get; set; }

        void Configure(StaticData staticData);

        Avatar GetAvatar(int id);
        /// <summary>
        /// Keyed by avatar type ID, not avatar ID; GetBaseWeapon likewise takes a weapon type ID.
        /// </summary>
        Avatar GetBaseAvatar(int avatarTypeID);

        /// <summary>
        /// Keyed by avatar ID, while GetAvatarSkin takes a skin ID.
        /// </summary>
        AvatarSkinData GetBaseSkin(int avatarID);
        Badge GetBadge(int id);
        BadgeCategory GetBadgeCategory(int id);
        Challenge GetChallenge(int id);
        ChallengeCategory GetChallengeCategory(int id);
        DirectiveData GetDirectiveData(int directiveID);
        RoomConfig GetRoomConfig(int id);
        GameMode GetGameMode(int id);
        Level GetLevel(int id);
        Map GetMap(int id);
        Medal GetMedal(int id);
        MedalCategory GetMedalCategory(int id);
        Perk GetPerk(int id);
        PerkCategory GetPerkCategory(int id);
        Playlist GetPlaylist(int id);
        Rarity GetRarity(int id);
        StoreBundleData GetStoreBundleData(int id);
        StoreBundleCategoryData GetStoreBundleCategoryData(int id);
        Weapon GetWeapon(int id);
        WeaponCategory GetWeaponCategory(int id);
        WeaponType GetWeaponType(int id);
        Weapon GetBaseWeapon(int weaponTypeID);
        /// <summary>
        /// WeaponRecipe has no list property here, so this lookup is the only way to reach it.
        /// </summary>
        WeaponRecipe GetWeaponRecipe(int weaponRecipeID);
        Pack GetPack(int packID);
        AvatarTypeData GetAvatarType(int avatarTypeID);
        AvatarSkinData GetAvatarSkin(int skinID);
        JetTrailData GetJetTrail(int jetTrailID);
    }
}
