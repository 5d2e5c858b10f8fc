/*
 * Declares the contract for looking up visual data records and for loading and releasing the Unity
 * assets those records point to. Lookups take an int ID, or a SpawnItemType for pickups, and
 * return the record directly. Every Load method except LoadVisualDatas returns nothing and
 * delivers its asset through a handler argument, so callers must wait for that callback before
 * using the asset. Most loads have a matching Release that takes the same record plus the instance
 * the handler delivered. The interface itself enforces no order between LoadVisualDatas, Loaded
 * and the getters.
 */
using System;
using System.Collections.Generic;
using Source.Game.Objects;
using UnityEngine;
using Source.Core.ResourceServices;
using Source.Game.UI.Menus;
using Source.Game.Objects.Pawns.View;
using Source.Game.Objects.Projectiles;
using Source.Game.Objects.Robots.View;
using Source.Game.Objects.Pickups;
using Source.Game.Objects.Weapons;
using Source.Game.VisualEffects.Player;
using SpawnItemType = NorviRio.Core.SpawnItemType;

namespace Source.Game.Data
{
    public interface IVisualDataService : IDisposable
    {
        bool Loaded { get; }

        /// <summary>
        /// Unlike the asset loads below, it takes no handler and returns nothing, so any completion
        /// signal has to come from Loaded or from the implementation.
        /// </summary>
        void LoadVisualDatas();
        /// <summary>
        /// Nothing in this contract fixes what a getter returns for an ID it does not know, so
        /// check the implementation before relying on null.
        /// </summary>
        AvatarVisualData GetAvatar(int id);
        RobotVisualData GetRobot(int id);
        PerkVisualData GetPerk(int id);
        WeaponVisualData GetWeapon(int id);
        /// <summary>
        /// Returns a List rather than a single record, and nothing here says whether each call
        /// gives a fresh list or a shared one.
        /// </summary>
        List<WeaponVisualData> GetSpecialWeapons();
        /// <summary>
        /// Keyed by weapon ID rather than a projectile ID, the same key that LoadProjectile and
        /// ReleaseProjectile use.
        /// </summary>
        ProjectileVisualData GetProjectile(int weaponID);
        /// <summary>
        /// The only lookup keyed by an enum instead of an int, using the SpawnItemType alias from
        /// NorviRio.Core; LoadPickup takes the same key.
        /// </summary>
        PickupVisualData GetPickup(SpawnItemType pickupType);
        StoreVisualData GetStoreVisualData(int id);
        WeaponTypeVisualData GetWeaponType(int id);
        AvatarSkinVisualData GetAvatarSkin(int id);
        AvatarTypeVisualData GetAvatarType(int id);
        JetTrailVisualData GetJetTrail(int id);

        /// <summary>
        /// Load and release come as a pair: the release takes the record and the Sprite the handler
        /// delivered, so callers keep that sprite until they release it.
        /// </summary>
        void LoadWeaponCardSprite(WeaponVisualData asset, AssetLoadedHandler<Sprite> assetLoadedHandler);
        void ReleaseWeaponCardSprite(WeaponVisualData weaponVisualData, Sprite sprite);

        /// <summary>
        /// Menu weapon models come from two sources: this load is keyed by a WeaponVisualData and
        /// the blueprint load by a WeaponTypeVisualData, and each is released through its own
        /// matching method with the same key.
        /// </summary>
        void LoadWeaponMenu(WeaponVisualData weaponVisualData, AssetLoadedHandler<MenuAvatarWeapon> onWeaponLoaded);
        void LoadWeaponMenuBlueprint(WeaponTypeVisualData weaponType, AssetLoadedHandler<MenuAvatarWeapon> onWeaponLoaded);
        void ReleaseWeaponMenuBlueprint(WeaponTypeVisualData weaponType, MenuAvatarWeapon menuAvatarWeapon);
        /// <summary>
        /// Callers that omit releaseMaterial pass true by default; they must pass false explicitly
        /// to ask for anything else.
        /// </summary>
        void ReleaseWeaponMenu(WeaponVisualData weaponVisualData, MenuAvatarWeapon menuAvatarWeapon, bool releaseMaterial = true);

        /// <summary>
        /// Takes two handlers, one for the VisualWeapon and one for a Material, so one request can
        /// produce two callbacks; the matching release takes only the VisualWeapon.
        /// </summary>
        void LoadWeaponInGame(WeaponVisualData weaponVisualData, AssetLoadedHandler<VisualWeapon> assetLoadedHandler, AssetLoadedHandler<Material> materialLoadedHandler);
        void ReleaseWeaponInGame(WeaponVisualData weaponVisualData, VisualWeapon visualWeapon);
        void LoadWeaponCardBackground(WeaponVisualData weaponVisualData, AssetLoadedHandler<Sprite> onCardBackgroundLoaded);
        void ReleaseWeaponCardBackground(WeaponVisualData weaponVisualData, Sprite sprite);
        void LoadWeaponOutline(WeaponTypeVisualData weaponTypeVisual, AssetLoadedHandler<Sprite> onOutlineLoaded);
        void ReleaseWeaponOutline(WeaponTypeVisualData weaponTypeVisual, Sprite sprite);
        void LoadWeaponBlueprintOutline(WeaponTypeVisualData weaponTypeVisual, AssetLoadedHandler<Sprite> onBlueprintOutlineLoaded);
        void ReleaseWeaponBlueprintOutline(WeaponTypeVisualData weaponTypeVisual, Sprite sprite);

        void LoadOutlineSpecialWeapons(WeaponVisualData weaponVisual, AssetLoadedHandler<Sprite> changeWeaponIcon);
        void ReleaseOutlineSpecialWeapons(WeaponVisualData weaponVisual, Sprite sprite);
        /// <summary>
        /// Unlike the other loads, it takes a raw AssetReference instead of a visual data record,
        /// and it has no matching release in this interface.
        /// </summary>
        void LoadWeaponInGameEffect(AssetReference assetReference, AssetLoadedHandler<GameObject> effectLoaded);

        /// <summary>
        /// The perk loads deliver a MenuAvatarWeapon, while both perk model releases accept a
        /// MenuModelView, so the instance handed back is declared with a different type from the
        /// one received.
        /// </summary>
        void LoadPerkMenu(PerkVisualData perkVisualData, AssetLoadedHandler<MenuAvatarWeapon> onPerkLoaded);
        void LoadPerkBlueprint(PerkVisualData perkVisualData, AssetLoadedHandler<MenuAvatarWeapon> onPerkLoaded);
        void ReleasePerkBlueprint(PerkVisualData perkVisualData, MenuModelView menuPerk);
        void ReleasePerkMenu(PerkVisualData perkVisualData, MenuModelView menuPerk);

        void LoadPerkCardSprite(PerkVisualData perkVisualData, AssetLoadedHandler<Sprite> onSpriteLoaded);
        void ReleasePerkCardSprite(PerkVisualData perkVisualData, Sprite sprite);
        void LoadPerkCardBackground(PerkVisualData perkVisualData, AssetLoadedHandler<Sprite> onSpriteLoaded);
        void ReleasePerkCardBackground(PerkVisualData perkVisualData, Sprite sprite);
        void LoadPerkOutline(PerkVisualData perkVisualData, AssetLoadedHandler<Sprite> onSpriteLoaded);
        void ReleasePerkOutline(PerkVisualData perkVisualData, Sprite sprite);
        void LoadPerkBlueprintOutline(PerkVisualData perkVisualData, AssetLoadedHandler<Sprite> onSpriteLoaded);
        void ReleasePerkBlueprintOutline(PerkVisualData perkVisualData, Sprite sprite);

        void LoadRobotInGame(RobotVisualData robotVisualData, AssetLoadedHandler<RobotView> robotLoadedHandler);
        void ReleaseInGameRobot(RobotVisualData robotVisualData, RobotView visualAsset);

        /// <summary>
        /// The skin argument defaults to null, so callers may load the menu avatar without choosing
        /// a skin.
        /// </summary>
        void LoadAvatarMenu(AvatarVisualData avatarVisualData, AssetLoadedHandler<MenuAvatar> assetLoadedHandler, AvatarSkinVisualData avatarSkinVisualData = null);
        void LoadAvatarMenuSkin(AvatarSkinVisualData avatarVisualData, AssetLoadedHandler<Material> assetLoadedHandler);
        void LoadAvatarMenuSkinWipe(AvatarSkinVisualData avatarVisualData, AssetLoadedHandler<Material> assetLoadedHandler);

        void ReleaseMenuAvatarSkinWipe(AvatarSkinVisualData avatarSkinVisualData, Material material);
        /// <summary>
        /// Delivers through two handlers, a PawnView and a Texture2D; ReleaseInGameAvatar takes the
        /// skin record, the PawnView and, optionally, that texture.
        /// </summary>
        void LoadAvatarInGame(AvatarVisualData avatarVisualData, AssetLoadedHandler<PawnView> assetLoadHandler, AssetLoadedHandler<Texture2D> textureLoadedHandler, AvatarSkinVisualData avatarSkinVisualData = null);
        void ReleaseMenuAvatar(AvatarVisualData avatarVisualData, MenuAvatar menuAvatar);

        void ReleaseMenuAvatarSkin(AvatarSkinVisualData avatarSkinVisualData, Material material);

        /// <summary>
        /// The skin record has no default here and must be passed, while skin defaults to null when
        /// omitted.
        /// </summary>
        void ReleaseInGameAvatar(AvatarVisualData avatarVisualData, AvatarSkinVisualData avatarSkinVisualData, PawnView avatar, Texture2D skin = null);

        void LoadAvatarJetTrailMenu(JetTrailVisualData jetTrailVisualData, AssetLoadedHandler<GameObject> jetTrailLoaded);
        /// <summary>
        /// Takes only the record and no instance, unlike the in-game jet trail release, which also
        /// takes the JetpackEffect.
        /// </summary>
        void ReleaseAvatarJetTrailMenu(JetTrailVisualData jetTrailVisualData);
        void LoadAvatarJetTrailInGame(JetTrailVisualData jetTrailVisualData, AssetLoadedHandler<GameObject> jetTrailLoaded);
        void ReleaseAvatarJetTrailInGame(JetTrailVisualData jetTrailVisualData, JetpackEffect asset);

        void LoadAvatarIcon(AvatarVisualData avatarVisualData, AssetLoadedHandler<Sprite> iconLoadedHandler);
        void ReleaseAvatarIcon(AvatarVisualData avatarVisualData, Sprite sprite);
        void LoadAvatarSkinIcon(AvatarSkinVisualData avatarSkinVisualData, AssetLoadedHandler<Sprite> iconLoadedHandler);
        void ReleaseAvatarSkinIcon(AvatarSkinVisualData avatarVisualData, Sprite sprite);
        void LoadAvatarJetTrailIcon(JetTrailVisualData jetTrailVisualData, AssetLoadedHandler<Sprite> jetTrailIconLoaded);
        void ReleaseAvatarJetTrailIcon(JetTrailVisualData jetTrailVisualData, Sprite sprite);

        /// <summary>
        /// Like the pickup and effect loads, it has no release counterpart in this interface.
        /// </summary>
        void LoadStoreItemAsset(StoreVisualData storeVisualData, AssetLoadedHandler<GameObject> storeAssetLoaded);

        void LoadPickup(SpawnItemType spawnItemType, AssetLoadedHandler<ScheduledPickupObject> assetLoadedHandler);
        /// <summary>
        /// The handler receives the requested weapon ID back alongside the ProjectileFacade, so one
        /// handler can serve several weapons.
        /// </summary>
        void LoadProjectile(int weaponID, ProjectileLoadedHandler onProjectileLoaded);
        /// <summary>
        /// Needs only the weapon ID; no prefab instance is passed back.
        /// </summary>
        void ReleaseProjectile(int weaponID);
    }

    public delegate void ProjectileLoadedHandler(int weaponID, ProjectileFacade projectilePrefab);
}
