/*
 * Keeps the game's visual catalogs for avatars, robots, perks, weapons, pickups, store items,
 * weapon types, skins, avatar types and jet trails, all read from the data asset bundle. It hands
 * out the sprites, materials and prefabs those entries reference. LoadVisualDatas requests every
 * catalog at once, and each load callback fills its own list or ID-keyed dictionary. The Get
 * methods then look entries up by ID, some resolving a weapon's or avatar's type through the data
 * service. Load methods start a coroutine or resource callback that fetches an asset, usually
 * instantiates it, and reports it through an AssetLoadedHandler whose bool marks the final result.
 * Matching Release methods destroy the instance and unload the bundle, and sprite bundles are also
 * recorded in lists for bulk release.
 */
#region

using System.Collections;
using System.Collections.Generic;
using Neon;
using Source.Core;
using Source.Core.AssetBundleServices;
using Source.Core.Connectivity;
using Source.Core.Overlays;
using Source.Core.ResourceServices;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Objects.Pawns.View;
using Source.Game.Objects.Pickups;
using Source.Game.Objects.Projectiles;
using Source.Game.Objects.Robots.View;
using Source.Game.Objects.Weapons;
using Source.Game.UI.Menus;
using Source.Game.VisualEffects.Player;
using NorviRio.Core;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;
using UnityEngine;
using UnityEngine.U2D;

#endregion // using

namespace Source.Game.Data
{
    /// <summary>
    /// MessageBox and ApplicationReloadSignal arrive through [Inject] properties, while the other
    /// services come through the constructor. Every catalog stays null until its own load callback
    /// runs. Lookups that null-check their collection (GetData) return null before that point.
    /// GetPickup and the three dictionary getters, which do not check, throw NullReferenceException
    /// instead.
    /// </summary>
    public sealed class VisualDataService : IVisualDataService, System.IDisposable
    {
        private const int EpicRarity = 3;

        /// <summary>
        /// Read only by InternalLoadAsyncOperation, which uses it to offer a restart after repeated
        /// download failures.
        /// </summary>
        [Inject]
        private IMessageBox MessageBox { get; set; }

        /// <summary>
        /// Fired with SceneLocation.Boot when the user picks the restart button in that
        /// download-error message box.
        /// </summary>
        [Inject]
        private ApplicationReloadSignal ApplicationReloadSignal { get; set; }

        /// <summary>
        /// Data Service used to retrieve weapon information
        /// </summary>
        private IDataService _dataService;

        /// <summary>
        /// Resource service use to retrieve addressable assets
        /// </summary>
        private IResourceService _resourceService;

        /// <summary>
        /// Catalog lists are searched linearly by GetData. Weapons are also indexed by ID in
        /// _weaponMap, and GetWeapon, GetSpecialWeapons and the projectile lookups read only that
        /// map.
        /// </summary>
        private List<AvatarVisualData> _avatars;
        private List<RobotVisualData> _robots;
        private List<PerkVisualData> _perks;
        private List<WeaponVisualData> _weapons;
        private Dictionary<int, WeaponVisualData> _weaponMap;
        private ISBMLog _logger;
        private List<PickupVisualData> _pickups;
        private List<StoreVisualData> _storeItems;
        private ICoroutine _coroutineService;
        private List<WeaponTypeVisualData> _weaponTypes;
        /// <summary>
        /// Skins, avatar types and jet trails are kept only as ID-keyed dictionaries, so their
        /// lookups are direct and have no list form.
        /// </summary>
        private Dictionary<int, AvatarSkinVisualData> _avatarSkins;
        private Dictionary<int, AvatarTypeVisualData> _avatarTypes;
        private Dictionary<int, JetTrailVisualData> _jetTrails;
        /// <summary>
        /// Perk bundle references recorded when perk assets are requested, so that
        /// ReleasePerksSprites can unload them together. Only ReleasePerkBlueprint and
        /// ReleasePerkMenu remove single entries. The card, background and outline releases leave
        /// their entries in place.
        /// </summary>
        private List<AssetReference> _loadedPerks = new List<AssetReference>();
        /// <summary>
        /// Avatar atlas and jet trail icon references, unloaded in bulk by ReleaseAvatarIcons.
        /// OnAvatarDataLoaded also empties this list, without unloading the bundles.
        /// </summary>
        private List<AssetReference> _loadedAvatarSprites = new List<AssetReference>();
        /// <summary>
        /// Weapon sprite bundle references, unloaded in bulk by ReleaseWeaponSprites. List.Add does
        /// not check for an existing entry, so a sprite requested three times is recorded three
        /// times.
        /// </summary>
        private List<AssetReference> _loadedWeaponSprites = new List<AssetReference>();
        /// <summary>
        /// Material references whose skin-load coroutine has not finished. An entry is added when a
        /// menu skin or wipe load is requested and removed when its coroutine ends.
        /// </summary>
        private List<AssetReference> _loadingMaterials = new List<AssetReference>();

        /// <summary>
        /// Checks only _weapons. A true value says nothing about skins, avatar types or any other
        /// catalog, which arrive through separate callbacks. Dispose sets _weapons to null, so this
        /// reads false again afterwards.
        /// </summary>
        public bool Loaded => _weapons != null;

        public VisualDataService(IDataService dataService, IResourceService resourceService, ISBMLog logger,
            ICoroutine coroutineService)
        {
            _logger = logger;
            _dataService = dataService;
            _resourceService = resourceService;
            _coroutineService = coroutineService;
        }

        /// <summary>
        /// Empties every collection, then drops the service references and the collections
        /// themselves. After this, Load and Release methods that reach a list or service without a
        /// null guard throw NullReferenceException. Guarded ones, such as ReleaseWeaponOutline,
        /// skip their unload step.
        /// </summary>
        public void Dispose()
        {
            if (_avatars != null && _avatars.Count > 0)
            {
                _avatars.Clear();
            }

            if (_robots != null && _robots.Count > 0)
            {
                _robots.Clear();
            }

            if (_perks != null && _perks.Count > 0)
            {
                _perks.Clear();
            }

            if (_weapons != null && _weapons.Count > 0)
            {
                _weapons.Clear();
            }

            if (_pickups != null && _pickups.Count > 0)
            {
                _pickups.Clear();
            }

            if (_weaponMap != null && _weaponMap.Count > 0)
            {
                _weaponMap.Clear();
            }

            if (_weaponTypes != null && _weaponTypes.Count > 0)
            {
                _weaponTypes.Clear();
            }

            if (_storeItems?.Count > 0)
            {
                _storeItems.Clear();
            }

            if (_avatarSkins?.Count > 0)
            {
                _avatarSkins.Clear();
            }

            if (_avatarTypes?.Count > 0)
            {
                _avatarTypes.Clear();
            }

            if (_jetTrails?.Count > 0)
            {
                _jetTrails.Clear();
            }

            // These four lists are created with the object and set to null only further down, so
            // on a first Dispose they need no null check.
            _loadedPerks.Clear();
            _loadedAvatarSprites.Clear();
            _loadedWeaponSprites.Clear();
            _loadingMaterials.Clear();

            // Release References
            _dataService = null;
            _resourceService = null;
            _coroutineService = null;

            // Null lists
            _avatars = null;
            _robots = null;
            _perks = null;
            _weapons = null;
            _logger = null;
            _pickups = null;
            _weaponMap = null;
            _weaponTypes = null;
            _storeItems = null;
            _avatarSkins = null;
            _avatarTypes = null;
            _jetTrails = null;
            _loadedPerks = null;
            _loadedAvatarSprites = null;
            _loadedWeaponSprites = null;
            _loadingMaterials = null;
        }

        /// <summary>
        /// Asks for all ten catalog types from the same data bundle, one request per type. Nothing
        /// waits between requests, so each callback fills its own field independently. No catalog
        /// can rely on another having arrived first.
        /// </summary>
        public void LoadVisualDatas()
        {
            if (_resourceService != null)
            {
                // The bundle name depends only on the data bundle type; the second argument is
                // empty.
                var bundleName = AssetBundleUtility.GetAssetBundleName(AssetBundleType.data, string.Empty);
                _resourceService.GetAllAssets<AvatarVisualData>(bundleName, OnAvatarDataLoaded);
                _resourceService.GetAllAssets<RobotVisualData>(bundleName, OnRobotDataLoaded);
                _resourceService.GetAllAssets<PerkVisualData>(bundleName, OnPerkDataLoaded);
                _resourceService.GetAllAssets<WeaponVisualData>(bundleName, OnWeaponsLoaded);
                _resourceService.GetAllAssets<PickupVisualData>(bundleName, OnPickupLoaded);
                _resourceService.GetAllAssets<StoreVisualData>(bundleName, OnStoreVisualDataLoaded);
                _resourceService.GetAllAssets<WeaponTypeVisualData>(bundleName, OnWeaponTypeVisualDataLoaded);
                _resourceService.GetAllAssets<AvatarSkinVisualData>(bundleName, OnAvatarSkinVisualDataLoaded);
                _resourceService.GetAllAssets<AvatarTypeVisualData>(bundleName, OnAvatarTypesVisualDataLoaded);
                _resourceService.GetAllAssets<JetTrailVisualData>(bundleName, OnJetTrailsVisualDataLoaded);
            }
            else
            {
                // With no resource service, no catalog is requested, so Loaded stays false and
                // every getter sees null collections.
                _logger.LogError("unable to get resource service!");
            }
        }

        /// <summary>
        /// Linear scan that returns the first entry whose ID matches. A null list, an empty list,
        /// null entries and no match all lead to null. With duplicate IDs the earlier entry wins.
        /// For example, IDs [5, 7, 5] with id 5 return the entry at index 0.
        /// </summary>
        private T GetData<T>(List<T> collection, int id) where T : VisualInfo
        {
            T result = null;
            if (collection != null && collection.Count > 0)
            {
                for (int index = 0; index < collection.Count; index++)
                {
                    T data = collection[index];
                    if (data != null && data.ID == id)
                    {
                        result = data;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A null dictionary, or a missing key, returns null. On a miss, TryGetValue sets the out
        /// value to its default, which is null for these reference types.
        /// </summary>
        private T GetData<T>(Dictionary<int, T> collection, int id) where T : VisualInfo
        {
            T result = null;
            if (collection != null)
            {
                collection.TryGetValue(id, out result);
            }

            return result;
        }

        public AvatarVisualData GetAvatar(int id)
        {
            return GetData(_avatars, id);
        }

        public RobotVisualData GetRobot(int id)
        {
            return GetData(_robots, id);
        }

        public PerkVisualData GetPerk(int id)
        {
            return GetData(_perks, id);
        }

        /// <summary>
        /// Reads _weaponMap, which is null until OnWeaponsLoaded runs. Until then GetData returns
        /// null for every ID.
        /// </summary>
        public WeaponVisualData GetWeapon(int id)
        {
            return GetData(_weaponMap, id);
        }

        /// <summary>
        /// Prefers the weapon's own Projectile and otherwise falls back to the BaseProjectile of
        /// its weapon type. The type comes from the data service's weapon info. For example, weapon
        /// 12 with no Projectile and WeaponTypeID 3 returns weapon type 3's BaseProjectile. An ID
        /// with no visual weapon returns null without consulting the data service.
        /// </summary>
        public ProjectileVisualData GetProjectile(int id)
        {
            ProjectileVisualData projectileVisualData = null;
            var weapon = GetWeapon(id);
            if (weapon != null)
            {
                projectileVisualData = weapon.Projectile;
                if (projectileVisualData == null)
                {
                    // Precondition for the fallback: the data service must know this weapon ID and
                    // its type must be in _weaponTypes. Neither weaponInfo nor weaponTypeVisual is
                    // checked for null.
                    var weaponInfo = _dataService.GetWeapon(id);
                    var weaponTypeVisual = GetWeaponType(weaponInfo.WeaponTypeID);
                    projectileVisualData = weaponTypeVisual.BaseProjectile;
                }
            }

            return projectileVisualData;
        }

        /// <summary>
        /// Matches on pickup type rather than ID: the first match wins, and no match returns null.
        /// Unlike GetData it reads _pickups.Count directly, so the pickup catalog must already be
        /// loaded.
        /// </summary>
        public PickupVisualData GetPickup(SpawnItemType pickupType)
        {
            PickupVisualData result = null;
            for (int index = 0; index < _pickups.Count; index++)
            {
                PickupVisualData pickup = _pickups[index];
                if (pickup != null && pickup.PickupType == pickupType)
                {
                    result = pickup;
                    break;
                }
            }

            return result;
        }

        public StoreVisualData GetStoreVisualData(int id)
        {
            return GetData(_storeItems, id);
        }

        public WeaponTypeVisualData GetWeaponType(int weaponTypeID)
        {
            return GetData(_weaponTypes, weaponTypeID);
        }

        /// <summary>
        /// Builds its list from the data service's weapons, in their order, keeping those whose
        /// WeaponTypeID is 0. Each such ID must exist in _weaponMap, because the indexer throws
        /// KeyNotFoundException for a missing key.
        /// </summary>
        public List<WeaponVisualData> GetSpecialWeapons()
        {
            var specials = new List<WeaponVisualData>();
            var weapons = _dataService.Weapons;
            int count = weapons.Count;
            for (int i = 0; i < count; i++)
            {
                var weapon = weapons[i];
                if (weapon.WeaponTypeID == 0)
                {
                    var visualWeapon = _weaponMap[weapon.ID];
                    specials.Add(visualWeapon);
                }
            }

            return specials;
        }

        /// <summary>
        /// These three getters call TryGetValue on their dictionary directly, so they need the
        /// catalog loaded. An unknown ID returns null.
        /// </summary>
        public AvatarSkinVisualData GetAvatarSkin(int id)
        {
            AvatarSkinVisualData visualData = null;
            _avatarSkins.TryGetValue(id, out visualData);
            return visualData;
        }

        public AvatarTypeVisualData GetAvatarType(int id)
        {
            AvatarTypeVisualData visualData = null;
            _avatarTypes.TryGetValue(id, out visualData);
            return visualData;
        }

        public JetTrailVisualData GetJetTrail(int id)
        {
            JetTrailVisualData visualData = null;
            _jetTrails.TryGetValue(id, out visualData);
            return visualData;
        }

        /// <summary>
        /// Calls the handler twice. The first call, (null, false), comes right after the request
        /// starts and before the first yield. The second, (sprite, true), comes once the operation
        /// completes. Handlers must therefore accept a null sprite on the first call. The final
        /// sprite is passed on without a null check.
        /// </summary>
        private IEnumerator InternalLoadSprite(AssetReference spriteReference,
            AssetLoadedHandler<Sprite> onSpriteLoaded)
        {
            var spriteLoadOperation = _resourceService.GetAsset<Sprite>(spriteReference);
            onSpriteLoaded?.Invoke(null, false);
            yield return spriteLoadOperation;
            var sprite = spriteLoadOperation.Asset;

            onSpriteLoaded?.Invoke(sprite, true);
        }

        /// <summary>
        /// Same two-call pattern as InternalLoadSprite, but the bundle loaded is the atlas. The
        /// sprite is picked from it by the sprite reference's AssetName. The atlas is used
        /// directly, so a load that yields no atlas throws at GetSprite.
        /// </summary>
        private IEnumerator InternalLoadSpriteFromAtlas(AssetReference spriteAtlasReference,
            AssetReference spriteReference, AssetLoadedHandler<Sprite> onSpriteLoaded)
        {
            var spriteAtlasOperation = _resourceService.GetAsset<SpriteAtlas>(spriteAtlasReference);
            onSpriteLoaded?.Invoke(null, false);
            yield return spriteAtlasOperation;
            var spriteAtlas = spriteAtlasOperation.Asset;
            var sprite = spriteAtlas.GetSprite(spriteReference.AssetName);
            onSpriteLoaded?.Invoke(sprite, true);
        }

        /// <summary>
        /// Instantiates a clone of the loaded prefab and passes the clone to the callback with
        /// true. If the prefab is null, it logs the reference and does not call the callback.
        /// </summary>
        private IEnumerator InternalLoadPrefab(AssetReference assetReference, AssetLoadedHandler<GameObject> callback)
        {
            var operation = _resourceService.GetAsset<GameObject>(assetReference);
            yield return operation;
            var asset = operation.Asset;
            if (asset != null)
            {
                var instance = Object.Instantiate(operation.Asset);
                callback?.Invoke(instance, true);
            }
            else
            {
                _logger.LogError("Unable to create instance from reference: {0}", assetReference);
            }
        }

        /// <summary>
        /// Waits frame by frame until the operation is done, then yields the asset itself as the
        /// enumerator's current value. A null asset is logged with its attempt number and the
        /// download is retried through ReattemptDownload. The loop ends after the third null
        /// result: downloadCount goes 1, 2, 3, then 4, and 4 fails the check against 3.
        /// </summary>
        private IEnumerator<T> InternalLoadAsyncOperation<T>(AssetReference assetReference) where T : Object
        {
            AssetBundleLoadAsyncOperation<T> operation = _resourceService.GetAsset<T>(assetReference);
            T asset = null;
            int downloadCount = 1;
            do
            {
                while (!operation.IsDone())
                {
                    yield return null;
                }

                // The assignment inside the yield both stores the asset and hands it out. Anyone
                // iterating this enumerator sees null while waiting, and then the asset, or null,
                // at the end of each attempt.
                yield return (asset = operation.Asset);
                if (asset == null)
                {
                    _logger.LogError("Unable to download asset. Reattempting. {0} Attempt: {1}", assetReference,
                        downloadCount);
                    downloadCount++;
                    operation = _resourceService.ReattemptDownload<T>(assetReference);
                }
            } while (asset == null && downloadCount <= 3);

            // Only the restart button has an action, which fires the reload signal to the boot
            // scene. The cancel choice has no callback here.
            if (asset == null)
            {
                MessageBox.Show("Download error", "We are unable to retrieve assets. Please try again.",
                    MessageBoxType.Confirm, "Restart", "CANCEL",
                    () => { ApplicationReloadSignal.Fire(SceneLocation.Boot); });
            }
        }

        /// <summary>
        /// The sprite comes from the weapon's card atlas, so the card atlas reference is what
        /// gets recorded for ReleaseWeaponSprites. An invalid card sprite logs an error and the
        /// handler never fires.
        /// </summary>
        public void LoadWeaponCardSprite(WeaponVisualData asset, AssetLoadedHandler<Sprite> onAssetLoaded)
        {
            if (asset.CardSprite.IsValid())
            {
                _loadedWeaponSprites.Add(asset.CardSpriteAtlas);
                _coroutineService.StartCoroutine(InternalLoadSpriteFromAtlas(asset.CardSpriteAtlas, asset.CardSprite,
                    onAssetLoaded));
            }
            else
            {
                _logger.LogError("Unable to get the weapon card sprite for asset ID: {0}", asset.ID);
            }
        }

        /// <summary>
        /// The background is a standalone sprite, not an atlas entry, so its own reference is both
        /// recorded for ReleaseWeaponSprites and loaded. An invalid reference logs the weapon ID
        /// and the handler is never called.
        /// </summary>
        public void LoadWeaponCardBackground(WeaponVisualData weaponVisualData,
            AssetLoadedHandler<Sprite> onCardBackgroundLoaded)
        {
            if (weaponVisualData.CardBackground.IsValid())
            {
                _loadedWeaponSprites.Add(weaponVisualData.CardBackground);
                _coroutineService.StartCoroutine(
                    InternalLoadSprite(weaponVisualData.CardBackground, onCardBackgroundLoaded));
            }
            else
            {
                _logger.LogError("Unable to get the weapon card background for asset ID: {0}", weaponVisualData.ID);
            }
        }

        /// <summary>
        /// Started through SYBEVANStartCoroutine, unlike the sprite loads, which use StartCoroutine.
        /// </summary>
        public void LoadWeaponMenu(WeaponVisualData weaponVisualData, AssetLoadedHandler<MenuAvatarWeapon> onWeaponLoaded)
        {
            _coroutineService.SYBEVANStartCoroutine(InternalLoadMenuWeapon(weaponVisualData, onWeaponLoaded));
        }

        /// <summary>
        /// The prefab depends on the weapon type, not the weapon. The visual weapon's ID is looked
        /// up in the data service to get WeaponTypeID, and that type's MenuPrefab is instantiated.
        /// The weapon's own MaterialHighRes is then cloned onto the instance. The handler is called
        /// once, with true, only after both loads finish.
        /// </summary>
        private IEnumerator InternalLoadMenuWeapon(WeaponVisualData weaponVisualData,
            AssetLoadedHandler<MenuAvatarWeapon> onWeaponLoaded)
        {
            var weaponData = _dataService.GetWeapon(weaponVisualData.ID);
            var weaponTypeID = weaponData.WeaponTypeID;
            var weaponTypeVisualData = GetWeaponType(weaponTypeID);
            var menuPrefab = weaponTypeVisualData.MenuPrefab;
            var menuPrefabOperation = _resourceService.GetAsset<GameObject>(menuPrefab);
            yield return menuPrefabOperation;
            var prefab = menuPrefabOperation.Asset;
            // Relies on Unity's implicit bool conversion for objects, so a destroyed object counts
            // as missing as well as a null one.
            if (prefab)
            {
                var instance = Object.Instantiate(menuPrefabOperation.Asset);
                var menuAvatarWeapon = instance.GetComponent<MenuAvatarWeapon>();
                var material = weaponVisualData.MaterialHighRes;
                var materialOperation = _resourceService.GetAsset<Material>(material);
                yield return materialOperation;
                // Cloning gives each menu weapon its own material instance. ReleaseWeaponMenu
                // destroys menuAvatarWeapon.Material when releaseMaterial is true.
                var materialInstance = Object.Instantiate(materialOperation.Asset);
                menuAvatarWeapon.SetMaterial(materialInstance);
                onWeaponLoaded?.Invoke(menuAvatarWeapon, true);
            }
            else
            {
                _logger.LogError("Unable to load asset for Weapon: {0} WeaponTypePrefab: {1}", weaponVisualData?.name,
                    weaponTypeVisualData.MenuPrefab);
            }
        }

        /// <summary>
        /// This would take the weapon type so as to be able to instantiate the prefab associated with the weapon type menu blueprint prefab which is separate from the normal menu prefab.
        /// </summary>
        public void LoadWeaponMenuBlueprint(WeaponTypeVisualData weaponType, AssetLoadedHandler<MenuAvatarWeapon> onWeaponLoaded)
        {
            // Uses the resource service's callback overload instead of a coroutine. The
            // fullyLoaded flag is passed through unchanged. onWeaponLoaded is invoked without the
            // null-conditional operator, so callers must supply one.
            _resourceService.GetAsset<GameObject>(weaponType.BlueprintPrefab, (asset, fullyLoaded) =>
            {
                var instance = Object.Instantiate(asset);
                var menuAvatarWeapon = instance.GetComponent<MenuAvatarWeapon>();
                onWeaponLoaded.Invoke(menuAvatarWeapon, fullyLoaded);
            });
        }
        
        /// <summary>
        /// The instance is destroyed first. The bundle is unloaded only when an instance was passed
        /// in, so a failed or repeated release does not unload a bundle that something else still
        /// holds. Note that the BlueprintPrefab bundle is unloaded here, not MenuPrefab.
        /// </summary>
        public void ReleaseWeaponMenuBlueprint(WeaponTypeVisualData weaponType, MenuAvatarWeapon menuAvatarWeapon)
        {
            bool hasInstance = menuAvatarWeapon != null;
            // Destroy instance
            if (hasInstance)
            {
                var material = menuAvatarWeapon.Material;
                Object.Destroy(menuAvatarWeapon.gameObject);
            }
            else
            {
                _logger.LogError("Cannot release WeaponMenuBlueprint without a menuAvatarWeapon");
            }
            
            // Release Bundle
            if (weaponType != null && _dataService != null && _resourceService != null && hasInstance)
            {
                _resourceService.UnloadAssetBundle(weaponType.BlueprintPrefab);
            }
        }

        /// <summary>
        /// Called when deciding what weapon to select
        /// </summary>
        public void ReleaseWeaponMenu(WeaponVisualData weaponVisualData, MenuAvatarWeapon menuAvatarWeapon, bool releaseMaterial = true)
        {
            // Undoes InternalLoadMenuWeapon. It destroys the instance, and also its material when
            // releaseMaterial is true. It then unloads the weapon type's MenuPrefab bundle, plus
            // the weapon's MaterialHighRes bundle when releaseMaterial is true. Bundles are
            // unloaded only when an instance was passed.
            bool hasInstance = menuAvatarWeapon != null;
            // Destroy instance
            if (hasInstance)
            {
                // Object.Destroy takes effect at the end of the frame, so reading
                // menuAvatarWeapon.Material on the next lines is still valid.
                Object.Destroy(menuAvatarWeapon.gameObject);
                if (releaseMaterial)
                {
                    var material = menuAvatarWeapon.Material;
                    Object.Destroy(material);
                }
            }
            else
            {
                _logger.LogError("Cannot release ReleaseWeaponMenu without a menuAvatarWeapon");
            }

            // Release Bundle
            if (weaponVisualData != null && _dataService != null && _resourceService != null && hasInstance)
            {
                // The weapon type is resolved again through the data service, as in the load, so
                // the MenuPrefab unloaded is the one that was loaded. A weapon ID unknown to the
                // data service skips both unloads.
                var weaponData = _dataService.GetWeapon(weaponVisualData.ID);
                if (weaponData != null)
                {
                    var weaponTypes = GetWeaponType(weaponData.WeaponTypeID);
                    _resourceService.UnloadAssetBundle(weaponTypes.MenuPrefab);
                    if (releaseMaterial)
                    {
                        _resourceService.UnloadAssetBundle(weaponVisualData.MaterialHighRes);
                    }
                }
            }
        }

        public void LoadWeaponInGame(WeaponVisualData weaponVisualData,
            AssetLoadedHandler<VisualWeapon> assetLoadedHandler, AssetLoadedHandler<Material> materialLoadedHandler)
        {
            _coroutineService.SYBEVANStartCoroutine(InternalLoadWeaponInGame(weaponVisualData, assetLoadedHandler,
                materialLoadedHandler));
        }

        /// <summary>
        /// Reports in two phases. The handler gets the VisualWeapon with false as soon as the
        /// type's InGamePrefab is cloned, before any material is loaded. The weapon's
        /// MaterialLowRes is then cloned, applied, and sent to materialLoadedHandler with true.
        /// assetLoadedHandler never receives a true call from this routine.
        /// </summary>
        private IEnumerator InternalLoadWeaponInGame(WeaponVisualData weaponVisualData,
            AssetLoadedHandler<VisualWeapon> assetLoadedHandler, AssetLoadedHandler<Material> materialLoadedHandler)
        {
            var weaponData = _dataService.GetWeapon(weaponVisualData.ID);
            var weaponTypeID = weaponData.WeaponTypeID;
            var weaponTypeVisualData = GetWeaponType(weaponTypeID);
            var inGamePrefab = weaponTypeVisualData.InGamePrefab;
            var ingamePrefabOperation = _resourceService.GetAsset<GameObject>(inGamePrefab);
            yield return ingamePrefabOperation;
            var prefab = ingamePrefabOperation.Asset;
            if (prefab != null)
            {
                var inGameInstance = Object.Instantiate(ingamePrefabOperation.Asset);
                var visualWeapon = inGameInstance.GetComponent<VisualWeapon>();
                assetLoadedHandler?.Invoke(visualWeapon, false);
                var material = weaponVisualData.MaterialLowRes;
                var materialOperation = _resourceService.GetAsset<Material>(material);
                yield return materialOperation;
                var materialInstance = Object.Instantiate(materialOperation.Asset);
                visualWeapon.SetMaterial(materialInstance);
                materialLoadedHandler?.Invoke(materialInstance, true);
            }
            else
            {
                // With no prefab, neither handler is called, and only this log records the
                // failure.
                _logger.LogError("Unable to load LR prefab from WeaponVisualData: {0}", weaponVisualData);
            }
        }

        public void ReleaseWeaponInGame(VisualWeapon visualWeapon)
        {
            var material = visualWeapon.Material;
        }

        /// <summary>
        /// Records the weapon type's Outline sprite for ReleaseWeaponSprites and loads it as a
        /// standalone sprite. ReleaseWeaponOutline can also release it on its own.
        /// </summary>
        public void LoadWeaponOutline(WeaponTypeVisualData weaponTypeVisual, AssetLoadedHandler<Sprite> onOutlineLoaded)
        {
            _loadedWeaponSprites.Add(weaponTypeVisual.Outline);
            _coroutineService.StartCoroutine(InternalLoadSprite(weaponTypeVisual.Outline, onOutlineLoaded));
        }

        /// <summary>
        /// Unloads the type's Outline bundle only when a sprite is handed back. A null sprite is
        /// logged, if the logger still exists, and nothing is unloaded. The recorded entry stays in
        /// _loadedWeaponSprites, so ReleaseWeaponSprites later passes the same reference to
        /// UnloadAssetBundle as well.
        /// </summary>
        public void ReleaseWeaponOutline(WeaponTypeVisualData weaponTypeVisual, Sprite sprite)
        {
            bool hasSprite = sprite != null;
            if (!hasSprite && _logger != null)
            {
                _logger.LogError("Cannot release WeaponOutline without a sprite");
            }

            if (_resourceService != null && hasSprite)
            {
                _resourceService.UnloadAssetBundle(weaponTypeVisual.Outline);
            }
        }

        /// <summary>
        /// Same record-then-load pattern as LoadWeaponOutline, using the type's BlueprintOutline.
        /// Its single release is ReleaseWeaponBlueprintOutline, which also needs a non-null sprite
        /// before it unloads.
        /// </summary>
        public void LoadWeaponBlueprintOutline(WeaponTypeVisualData weaponTypeVisual,
            AssetLoadedHandler<Sprite> onBlueprintOutlineLoaded)
        {
            _loadedWeaponSprites.Add(weaponTypeVisual.BlueprintOutline);
            _coroutineService.StartCoroutine(InternalLoadSprite(weaponTypeVisual.BlueprintOutline,
                onBlueprintOutlineLoaded));
        }

        public void ReleaseWeaponBlueprintOutline(WeaponTypeVisualData weaponTypeVisual, Sprite sprite)
        {
            bool hasSprite = sprite != null;
            if (!hasSprite && _logger != null)
            {
                _logger.LogError("Cannot release WeaponOutline without a sprite");
            }

            if (_resourceService != null && hasSprite)
            {
                _resourceService.UnloadAssetBundle(weaponTypeVisual.BlueprintOutline);
            }
        }

        /// <summary>
        /// Loads the weapon's CardSprite reference as a standalone sprite, not through the card
        /// atlas as LoadWeaponCardSprite does. It records nothing for bulk release, so
        /// ReleaseOutlineSpecialWeapons is the only path that unloads it.
        /// </summary>
        public void LoadOutlineSpecialWeapons(WeaponVisualData weaponVisualData,
            AssetLoadedHandler<Sprite> onSpecialLoaded)
        {
            _coroutineService.StartCoroutine(InternalLoadSprite(weaponVisualData.CardSprite, onSpecialLoaded));
        }

        public void ReleaseOutlineSpecialWeapons(WeaponVisualData weaponVisualData, Sprite sprite)
        {
            bool hasSprite = sprite != null;
            if (!hasSprite && _logger != null)
            {
                _logger.LogError("Cannot release OutlineSpecialWeapons without a sprite");
            }

            if (_resourceService != null && hasSprite)
            {
                _resourceService.UnloadAssetBundle(weaponVisualData.CardSprite);
            }
        }

        /// <summary>
        /// The effect prefab is instantiated by InternalLoadPrefab, and its reference is not added
        /// to any release list.
        /// </summary>
        public void LoadWeaponInGameEffect(AssetReference assetReference, AssetLoadedHandler<GameObject> effectLoaded)
        {
            _coroutineService.StartCoroutine(InternalLoadPrefab(assetReference, effectLoaded));
        }

        /// <summary>
        /// Unloads every recorded weapon sprite bundle in insertion order, duplicates included,
        /// then empties the list. With no resource service, or nothing recorded, it does nothing
        /// and keeps the records.
        /// </summary>
        public void ReleaseWeaponSprites()
        {
            if (_resourceService != null && _loadedWeaponSprites != null && _loadedWeaponSprites.Count > 0)
            {
                int count = _loadedWeaponSprites.Count;
                for (int index = 0; index < count; index++)
                {
                    var loadedWeaponSprite = _loadedWeaponSprites[index];
                    _resourceService.UnloadAssetBundle(loadedWeaponSprite);
                }

                _loadedWeaponSprites.Clear();
            }
        }
        
        /// <summary>
        /// Returns early on null data, because the CardBackground reference is needed for the
        /// unload. The logger is used in that branch without a null check. Otherwise the bundle is
        /// unloaded only when a sprite is handed back, and the record made by
        /// LoadWeaponCardBackground stays for ReleaseWeaponSprites.
        /// </summary>
        public void ReleaseWeaponCardBackground(WeaponVisualData weaponVisualData, Sprite sprite)
        {
            if (weaponVisualData == null)
            {
                _logger.LogError($"{nameof(weaponVisualData)} reference is invalid. Aborting {nameof(ReleaseWeaponCardBackground)}");
                return;
            }
            bool hasSprite = sprite != null;
            if (!hasSprite && _logger != null)
            {
                _logger.LogError("Cannot release weapon card background without a sprite");
            }

            if (_resourceService != null && hasSprite)
            {
                _resourceService.UnloadAssetBundle(weaponVisualData.CardBackground);
            }
        }

        /// <summary>
        /// Unloads the atlas because LoadWeaponCardSprite loaded the sprite from CardSpriteAtlas.
        /// The CardSpriteAtlas entry in _loadedWeaponSprites stays until ReleaseWeaponSprites runs.
        /// </summary>
        public void ReleaseWeaponCardSprite(WeaponVisualData weaponVisualData, Sprite sprite)
        {
            if (weaponVisualData == null)
            {
                _logger.LogError($"{nameof(weaponVisualData)} reference is invalid. Aborting {nameof(ReleaseWeaponCardSprite)}");
                return;
            }
            bool hasSprite = sprite != null;
            if (!hasSprite && _logger != null)
            {
                _logger.LogError("Cannot release weapon card sprite without a sprite");
            }

            if (_resourceService != null && hasSprite)
            {
                _resourceService.UnloadAssetBundle(weaponVisualData.CardSpriteAtlas);
            }
        }

        /// <summary>
        /// Counterpart of InternalLoadWeaponInGame. It destroys the instance, then unloads both
        /// bundles the load used: the weapon type's InGamePrefab and the weapon's MaterialLowRes.
        /// When an instance is given, weaponVisualData and the data service's record for its ID
        /// must both be non-null, since neither is checked.
        /// </summary>
        public void ReleaseWeaponInGame(WeaponVisualData weaponVisualData, VisualWeapon visualWeapon)
        {
            bool hasInstance = visualWeapon != null;
            if (hasInstance)
            {
                Object.Destroy(visualWeapon.gameObject);
            }
            else if (_logger != null)
            {
                _logger.LogError("Cannot release weapon in game without a visual weapon");
            }

            // Release Bundle
            if (_dataService != null && _resourceService != null && hasInstance)
            {
                var weaponData = _dataService.GetWeapon(weaponVisualData.ID);
                var weaponTypes = GetWeaponType(weaponData.WeaponTypeID);

                _resourceService.UnloadAssetBundle(weaponTypes.InGamePrefab);
                _resourceService.UnloadAssetBundle(weaponVisualData.MaterialLowRes);
            }
        }

        /// <summary>
        /// Called when deciding what perk to select
        /// </summary>
        public void LoadPerkMenu(PerkVisualData perkVisualData, AssetLoadedHandler<MenuAvatarWeapon> onPerkLoaded)
        {
            // Loads through the resource service callback, which completes in the local function
            // below. That function instantiates the perk's MenuPrefab and takes its
            // MenuAvatarWeapon component. It records the prefab bundle before invoking the
            // handler, so a request that never completes leaves nothing for ReleasePerksSprites.
            _resourceService.GetAsset<GameObject>(perkVisualData.MenuPrefab, Complete);

            void Complete(GameObject asset, bool fullyLoaded)
            {
                var instance = Object.Instantiate(asset);
                var menuPerk = instance.GetComponent<MenuAvatarWeapon>();
                _loadedPerks.Add(perkVisualData.MenuPrefab);
                onPerkLoaded?.Invoke(menuPerk, fullyLoaded);
            }
        }

        /// <summary>
        /// Retrieves the blueprint version of the perk. 
        /// </summary>
        public void LoadPerkBlueprint(PerkVisualData perkVisualData, AssetLoadedHandler<MenuAvatarWeapon> onPerkLoaded)
        {
            // Same as LoadPerkMenu, but with the perk's BlueprintPrefab. The instance still
            // carries a MenuAvatarWeapon component.
            _resourceService.GetAsset<GameObject>(perkVisualData.BlueprintPrefab, Complete);

            void Complete(GameObject asset, bool fullyLoaded)
            {
                var instance = Object.Instantiate(asset);
                var menuPerk = instance.GetComponent<MenuAvatarWeapon>();
                _loadedPerks.Add(perkVisualData.BlueprintPrefab);
                onPerkLoaded?.Invoke(menuPerk, fullyLoaded);
            }
        }

        /// <summary>
        /// Removes the BlueprintPrefab record before unloading, so ReleasePerksSprites does not
        /// unload the bundle a second time. List.Remove drops only the first matching entry, so a
        /// blueprint loaded twice keeps one record. A null menuPerk is logged and leaves both the
        /// record and the bundle.
        /// </summary>
        public void ReleasePerkBlueprint(PerkVisualData perkVisualData, MenuModelView menuPerk)
        {
            bool hasInstance = menuPerk != null;
            if (hasInstance)
            {
                Object.Destroy(menuPerk.gameObject);
            }
            else
            {
                _logger.LogError("Cannot release perk blueprint without a menuPerk");
            }

            if (hasInstance)
            {
                _loadedPerks.Remove(perkVisualData.BlueprintPrefab);
                _resourceService.UnloadAssetBundle(perkVisualData.BlueprintPrefab);
            }
        }

        /// <summary>
        /// Release the perk that is given back to the pool 
        /// </summary>
        public void ReleasePerkMenu(PerkVisualData perkVisualData, MenuModelView menuPerk)
        {
            bool hasInstance = menuPerk != null;
            if (hasInstance)
            {
                Object.Destroy(menuPerk.gameObject);
            }
            else
            {
                _logger.LogError("Cannot release perk blueprint without a menuPerk");
            }

            if (hasInstance)
            {
                _loadedPerks.Remove(perkVisualData.MenuPrefab);
                _resourceService.UnloadAssetBundle(perkVisualData.MenuPrefab);
            }
        }

        /// <summary>
        /// Returns the card sprite for the perk.
        /// </summary>
        public void LoadPerkCardSprite(PerkVisualData perkVisualData, AssetLoadedHandler<Sprite> onSpriteLoaded)
        {
            // Records the atlas, not the card, because the sprite is picked from CardSpriteAtlas
            // by the Card reference's asset name.
            _loadedPerks.Add(perkVisualData.CardSpriteAtlas);
            _coroutineService.StartCoroutine(InternalLoadSpriteFromAtlas(perkVisualData.CardSpriteAtlas,
                perkVisualData.Card, onSpriteLoaded));
        }

        /// <summary>
        /// Unloads the atlas bundle but leaves its _loadedPerks entry, so ReleasePerksSprites
        /// passes it to UnloadAssetBundle as well. The null-sprite branch uses the logger without
        /// checking it.
        /// </summary>
        public void ReleasePerkCardSprite(PerkVisualData perkVisualData, Sprite sprite)
        {
            bool hasSprite = sprite != null;
            if (!hasSprite)
            {
                _logger.LogError("Cannot release PerkCardSprite without a sprite");
            }

            if (_resourceService != null && hasSprite)
            {
                _resourceService.UnloadAssetBundle(perkVisualData.CardSpriteAtlas);
            }
        }

        /// <summary>
        /// Returns the card background image for the perk
        /// </summary>
        public void LoadPerkCardBackground(PerkVisualData perkVisualData, AssetLoadedHandler<Sprite> onSpriteLoaded)
        {
            // Both calls use the null-conditional operator, so after Dispose this method silently
            // does nothing. The other perk loaders throw at that point.
            _loadedPerks?.Add(perkVisualData.CardBackground);
            _coroutineService?.StartCoroutine(InternalLoadSprite(perkVisualData.CardBackground, onSpriteLoaded));
        }

        public void ReleasePerkCardBackground(PerkVisualData perkVisualData, Sprite sprite)
        {
            bool hasSprite = sprite != null;
            if (!hasSprite)
            {
                _logger.LogError("Cannot release PerkCardBackground without a sprite");
            }

            if (_resourceService != null && hasSprite)
            {
                _resourceService.UnloadAssetBundle(perkVisualData.CardBackground);
            }
        }

        /// <summary>
        /// Loads the perk outline
        /// </summary>
        public void LoadPerkOutline(PerkVisualData perkVisualData, AssetLoadedHandler<Sprite> onSpriteLoaded)
        {
            // The outline and blueprint-outline loaders follow the standalone-sprite pattern:
            // record the reference in _loadedPerks, then load it through InternalLoadSprite. Each
            // has a single release that unloads only when handed a non-null sprite.
            _loadedPerks.Add(perkVisualData.Outline);
            _coroutineService.StartCoroutine(InternalLoadSprite(perkVisualData.Outline, onSpriteLoaded));
        }

        public void ReleasePerkOutline(PerkVisualData perkVisualData, Sprite sprite)
        {
            bool hasSprite = sprite != null;
            if (!hasSprite)
            {
                _logger.LogError("Cannot release PerkOutline without a sprite");
            }

            if (_resourceService != null && hasSprite)
            {
                _resourceService.UnloadAssetBundle(perkVisualData.Outline);
            }
        }

        /// <summary>
        /// Returns the blueprint icon of the perk
        /// </summary>
        public void LoadPerkBlueprintOutline(PerkVisualData perkVisualData, AssetLoadedHandler<Sprite> onSpriteLoaded)
        {
            _loadedPerks.Add(perkVisualData.BlueprintOutline);
            _coroutineService.StartCoroutine(InternalLoadSprite(perkVisualData.BlueprintOutline, onSpriteLoaded));
        }

        public void ReleasePerkBlueprintOutline(PerkVisualData perkVisualData, Sprite sprite)
        {
            bool hasSprite = sprite != null;
            if (!hasSprite)
            {
                _logger.LogError("Cannot release PerkBlueprintOutline without a sprite");
            }

            if (_resourceService != null && hasSprite)
            {
                _resourceService.UnloadAssetBundle(perkVisualData.BlueprintOutline);
            }
        }

        /// <summary>
        /// Unlike ReleaseWeaponSprites, this does not check _resourceService, so it needs a live
        /// resource service whenever entries are recorded. The list is cleared only when it held
        /// entries.
        /// </summary>
        public void ReleasePerksSprites()
        {
            if (_loadedPerks != null && _loadedPerks.Count > 0)
            {
                int count = _loadedPerks.Count;
                for (int index = 0; index < count; index++)
                {
                    var loadedPerk = _loadedPerks[index];
                    _resourceService.UnloadAssetBundle(loadedPerk);
                }

                _loadedPerks.Clear();
            }
        }

        public void LoadRobotInGame(RobotVisualData robotVisualData, AssetLoadedHandler<RobotView> robotLoadedHandler)
        {
            _coroutineService.StartCoroutine(InternalLoadRobotView(robotVisualData, robotLoadedHandler));
        }

        /// <summary>
        /// Loads in a single phase. The robot's InGameModel prefab is instantiated and its
        /// RobotView is reported with true. A missing prefab is logged and the handler is not
        /// called.
        /// </summary>
        private IEnumerator InternalLoadRobotView(RobotVisualData robotVisualData,
            AssetLoadedHandler<RobotView> robotLoadedHandler)
        {
            var robotOperation = _resourceService.GetAsset<GameObject>(robotVisualData.InGameModel);
            yield return robotOperation;
            var prefab = robotOperation.Asset;
            if (prefab != null)
            {
                GameObject instance = Object.Instantiate(robotOperation.Asset);
                RobotView robot = instance.GetComponent<RobotView>();
                robotLoadedHandler?.Invoke(robot, true);
            }
            else
            {
                _logger.LogError("Unable to load prefab from: {0}", robotVisualData);
            }
        }

        /// <summary>
        /// Unloads the InGameModel bundle even when no view is passed. Most release methods here
        /// skip the unload when there is no instance.
        /// </summary>
        public void ReleaseInGameRobot(RobotVisualData robotVisualData, RobotView visualAsset)
        {
            if (visualAsset != null)
            {
                Object.Destroy(visualAsset.gameObject);
            }

            _resourceService.UnloadAssetBundle(robotVisualData.InGameModel);
        }
        
        public void LoadAvatarMenu(AvatarVisualData avatarVisualData, AssetLoadedHandler<MenuAvatar> assetLoadedHandler,
            AvatarSkinVisualData avatarSkinVisualData = null)
        {
            _coroutineService.StartCoroutine(InternalLoadAvatarMenu(avatarVisualData, assetLoadedHandler,
                avatarSkinVisualData));
        }

        /// <summary>
        /// Marks the material as loading before starting the coroutine, which removes the mark when
        /// it ends. avatarSkinVisualData is used here before the coroutine's own null check, so it
        /// must not be null.
        /// </summary>
        public void LoadAvatarMenuSkin(AvatarSkinVisualData avatarSkinVisualData,
            AssetLoadedHandler<Material> assetLoadedHandler)
        {
            _loadingMaterials.Add(avatarSkinVisualData.MaterialHighRes);
            _coroutineService.StartCoroutine(InternalLoadAvatarMenuSkin(avatarSkinVisualData, assetLoadedHandler));
        }

        private IEnumerator InternalLoadAvatarMenuSkin(AvatarSkinVisualData avatarSkinVisualData,
            AssetLoadedHandler<Material> assetLoadedHandler)
        {
            // The coroutine waits two frames before requesting the material, so the handler runs
            // no earlier than the third frame.
            yield return null;
            yield return null;
            // Load avatar material
            if (avatarSkinVisualData != null)
            {
                if (avatarSkinVisualData.MaterialHighRes.IsValid())
                {
                    var skinOperation = _resourceService.GetAsset<Material>(avatarSkinVisualData.MaterialHighRes);
                    yield return skinOperation;
                    // The handler gets a clone, so ReleaseMenuAvatarSkin both destroys that clone
                    // and unloads the MaterialHighRes bundle.
                    Material material = Object.Instantiate(skinOperation.Asset);
                    assetLoadedHandler?.Invoke(material, true);

                }
                else
                {
                    _logger.LogError("Unable to load Menu Skin for Avatar Skin: {0} {1}",
                        avatarSkinVisualData.name, avatarSkinVisualData.ID);
                }

                // Removed whether or not the reference was valid, so an invalid skin does not stay
                // marked as loading.
                _loadingMaterials.Remove(avatarSkinVisualData.MaterialHighRes);
            }
        }

        /// <summary>
        /// Wipe variant of LoadAvatarMenuSkin. It follows the same flow with MaterialHighResWipe,
        /// and its coroutine waits one frame instead of two.
        /// </summary>
        public void LoadAvatarMenuSkinWipe(AvatarSkinVisualData avatarSkinVisualData,
            AssetLoadedHandler<Material> assetLoadedHandler)
        {
            _loadingMaterials.Add(avatarSkinVisualData.MaterialHighResWipe);
            _coroutineService.StartCoroutine(
                InternalLoadAvatarMenuSkinWipe(avatarSkinVisualData, assetLoadedHandler));
        }

        private IEnumerator InternalLoadAvatarMenuSkinWipe(AvatarSkinVisualData avatarSkinVisualData,
            AssetLoadedHandler<Material> assetLoadedHandler)
        {
            yield return null;
            if (avatarSkinVisualData != null)
            {
                if (avatarSkinVisualData.MaterialHighResWipe.IsValid())
                {
                    var skinOperation = _resourceService.GetAsset<Material>(avatarSkinVisualData.MaterialHighResWipe);
                    yield return skinOperation;
                    var material = Object.Instantiate(skinOperation.Asset);
                    assetLoadedHandler?.Invoke(material, true);
                }
                else
                {
                    _logger.LogError("Unable to load Menu Skin Wipe for Avatar Skin: {0} {1}",
                        avatarSkinVisualData.name, avatarSkinVisualData.ID);
                }

                _loadingMaterials.Remove(avatarSkinVisualData.MaterialHighResWipe);
            }
        }

        /// <summary>
        /// Waits two frames, then instantiates the avatar's MenuPrefab. With a skin, it reports the
        /// avatar twice: (menuAvatar, false) before the skin loads, then (menuAvatar, true) after
        /// the cloned MaterialHighRes is applied. Without a skin it makes one call with true.
        /// Handlers should treat only the true call as final.
        /// </summary>
        private IEnumerator InternalLoadAvatarMenu(AvatarVisualData avatarVisualData,
            AssetLoadedHandler<MenuAvatar> assetLoadedHandler, AvatarSkinVisualData avatarSkinVisualData)
        {
            yield return null;
            yield return null;

            var avatarOperation = _resourceService.GetAsset<GameObject>(avatarVisualData.MenuPrefab);
            yield return avatarOperation;
            var avatarPrefab = avatarOperation.Asset;
            // Uses the same implicit bool test as InternalLoadMenuWeapon, so a destroyed prefab
            // object also takes the error branch.
            if (avatarPrefab)
            {
                var avatar = Object.Instantiate(avatarOperation.Asset);
                var menuAvatar = avatar.GetComponent<MenuAvatar>();
                if (avatarSkinVisualData != null)
                {
                    assetLoadedHandler?.Invoke(menuAvatar, false);
                    // Load skin
                    var skinOperation =
                        _resourceService.GetAsset<Material>(avatarSkinVisualData.MaterialHighRes);
                    yield return skinOperation;
                    var material = Object.Instantiate(skinOperation.Asset);
                    menuAvatar.SetMaterial(material);
                    assetLoadedHandler?.Invoke(menuAvatar, true);
                }
                else
                {
                    assetLoadedHandler?.Invoke(menuAvatar, true);
                }
            }
            else
            {
                _logger.LogError("Unable to load menu avatar for: {0}", avatarVisualData.MenuPrefab);
            }
        }

        public void LoadAvatarInGame(AvatarVisualData avatarVisualData, AssetLoadedHandler<PawnView> assetLoadHandler,
            AssetLoadedHandler<Texture2D> skinLoadedHandler, AvatarSkinVisualData avatarSkinVisualData = null)
        {
            _coroutineService.StartCoroutine(InternalLoadAvatarInGame(avatarVisualData, assetLoadHandler,
                skinLoadedHandler,
                avatarSkinVisualData));
        }

        /// <summary>
        /// Checks that InGamePrefab is a valid reference before loading, then passes the loaded
        /// prefab straight to Instantiate. With a skin, the PawnView is reported with false and the
        /// LowRes texture is set on it. Completion is then signalled through skinLoadedHandler, not
        /// a second assetLoadHandler call. Without a skin, assetLoadHandler gets true.
        /// </summary>
        private IEnumerator InternalLoadAvatarInGame(AvatarVisualData avatarVisualData, AssetLoadedHandler<PawnView> assetLoadHandler,
            AssetLoadedHandler<Texture2D> skinLoadedHandler, AvatarSkinVisualData avatarSkinVisualData)
        {
            var inGamePrefab = avatarVisualData.InGamePrefab;
            if (inGamePrefab.IsValid())
            {
                var operation = _resourceService.GetAsset<GameObject>(inGamePrefab);
                yield return operation;
                var prefab = operation.Asset;
                var avatar = Object.Instantiate(operation.Asset);
                var pawnView = avatar.GetComponent<PawnView>();
                if (avatarSkinVisualData != null)
                {
                    assetLoadHandler?.Invoke(pawnView, false);
                    var skinOperation = _resourceService.GetAsset<Texture2D>(avatarSkinVisualData.LowRes);
                    yield return skinOperation;
                    var texture = skinOperation.Asset;
                    if (texture != null)
                    {
                        pawnView.SetTexture(texture);
                        skinLoadedHandler?.Invoke(texture, true);
                    }
                    else
                    {
                        // When the texture is missing, the pawn already exists and was reported
                        // with false, but no completion call follows on either handler.
                        _logger.LogError("Unable to load in Game skin for {0} AvatarID: {1} SkinID: {2}", avatarSkinVisualData?.LowRes, avatarVisualData.ID, avatarSkinVisualData?.ID);
                    }
                }
                else
                {
                    assetLoadHandler?.Invoke(pawnView, true);
                }
            }
            else
            {
                _logger.LogError("No asset found for InGame Avatar! ID: {0} Prefab: {1}", avatarVisualData.ID,
                    avatarVisualData.InGamePrefab);
            }
        }

        /// <summary>
        /// Jet trail prefabs go through InternalLoadPrefab, so the handler receives an instantiated
        /// GameObject or is not called at all.
        /// </summary>
        public void LoadAvatarJetTrailMenu(JetTrailVisualData jetTrailVisualData,
            AssetLoadedHandler<GameObject> jetTrailLoaded)
        {
            _coroutineService.StartCoroutine(InternalLoadPrefab(jetTrailVisualData.MenuPrefab, jetTrailLoaded));
        }

        /// <summary>
        /// Only this in-game variant checks the jet trail data for null; the menu variant
        /// dereferences it directly.
        /// </summary>
        public void LoadAvatarJetTrailInGame(JetTrailVisualData jetTrailVisualData,
            AssetLoadedHandler<GameObject> jetTrailLoaded)
        {
            if (jetTrailVisualData != null)
            {
                _coroutineService.StartCoroutine(
                    InternalLoadPrefab(jetTrailVisualData.InGamePrefab, jetTrailLoaded));
            }
            else
            {
                _logger.LogError("Jet trail data is invalid!");
            }
        }

        /// <summary>
        /// Icons come from the avatar type's shared atlas. The avatar's gameplay data gives
        /// AvatarTypeID, whose AvatarsSpriteAtlas is recorded and loaded. The avatar's
        /// AvatarTypeIcon asset name then selects the sprite. Both the data service avatar and the
        /// avatar type must exist.
        /// </summary>
        public void LoadAvatarIcon(AvatarVisualData avatarVisualData, AssetLoadedHandler<Sprite> iconLoadedHandler)
        {
            var avatar = _dataService.GetAvatar(avatarVisualData.ID);
            var avatarType = GetAvatarType(avatar.AvatarTypeID);
            _loadedAvatarSprites.Add(avatarType.AvatarsSpriteAtlas);
            _coroutineService.StartCoroutine(InternalLoadSpriteFromAtlas(avatarType.AvatarsSpriteAtlas,
                avatarVisualData.AvatarTypeIcon, iconLoadedHandler));
        }

        /// <summary>
        /// Resolves the same atlas as LoadAvatarIcon. The lookups run even when the sprite is null,
        /// so the avatar and its type must still be resolvable. The recorded atlas entry stays for
        /// ReleaseAvatarIcons.
        /// </summary>
        public void ReleaseAvatarIcon(AvatarVisualData avatarVisualData, Sprite sprite)
        {
            bool hasSprite = sprite != null;
            if (!hasSprite)
            {
                _logger.LogError("Cannot release ReleaseAvatarIcon without a sprite");
            }

            var avatar = _dataService.GetAvatar(avatarVisualData.ID);
            var avatarType = GetAvatarType(avatar.AvatarTypeID);

            if (_resourceService != null && hasSprite)
            {
                _resourceService.UnloadAssetBundle(avatarType.AvatarsSpriteAtlas);
            }
        }

        /// <summary>
        /// Same route as LoadAvatarIcon, but the avatar comes from the skin's AvatarID. The sprite
        /// is taken from the type's AvatarSkinSpriteAtlas by the skin's SkinIcon.
        /// </summary>
        public void LoadAvatarSkinIcon(AvatarSkinVisualData avatarSkinVisualData,
            AssetLoadedHandler<Sprite> iconLoadedHandler)
        {
            var avatar = _dataService.GetAvatar(avatarSkinVisualData.AvatarID);
            var avatarType = GetAvatarType(avatar.AvatarTypeID);
            _loadedAvatarSprites.Add(avatarType.AvatarSkinSpriteAtlas);
            _coroutineService.StartCoroutine(InternalLoadSpriteFromAtlas(avatarType.AvatarSkinSpriteAtlas,
                avatarSkinVisualData.SkinIcon, iconLoadedHandler));
        }

        public void ReleaseAvatarSkinIcon(AvatarSkinVisualData avatarSkinVisualData, Sprite sprite)
        {
            bool hasSprite = sprite != null;
            if (!hasSprite)
            {
                _logger.LogError("Cannot release AvatarSkinIcon without a sprite");
            }

            var avatar = _dataService.GetAvatar(avatarSkinVisualData.AvatarID);
            var avatarType = GetAvatarType(avatar.AvatarTypeID);
            if (_resourceService != null && hasSprite)
            {
                _resourceService.UnloadAssetBundle(avatarType.AvatarSkinSpriteAtlas);
            }
        }

        /// <summary>
        /// Jet trail icons are standalone sprites. They are recorded alongside the avatar atlases,
        /// so ReleaseAvatarIcons unloads them too.
        /// </summary>
        public void LoadAvatarJetTrailIcon(JetTrailVisualData jetTrailVisualData,
            AssetLoadedHandler<Sprite> jetTrailIconLoaded)
        {
            _loadedAvatarSprites.Add(jetTrailVisualData.Icon);
            _coroutineService.StartCoroutine(InternalLoadSprite(jetTrailVisualData.Icon, jetTrailIconLoaded));
        }

        public void ReleaseAvatarJetTrailIcon(JetTrailVisualData jetTrailVisualData, Sprite sprite)
        {
            bool hasSprite = sprite != null;
            if (!hasSprite)
            {
                _logger.LogError("Cannot release AvatarJetTrailIcon without a sprite");
            }

            if (_resourceService != null && hasSprite)
            {
                _resourceService.UnloadAssetBundle(jetTrailVisualData.Icon);
            }
        }

        /// <summary>
        /// Releases through a coroutine so the bundle unload happens a frame after Destroy. If the
        /// coroutine service is gone, as after Dispose, nothing is destroyed or unloaded.
        /// </summary>
        public void ReleaseMenuAvatar(AvatarVisualData avatarVisualData, MenuAvatar menuAvatar)
        {
            if (_coroutineService != null)
            {
                _coroutineService.StartCoroutine(ReleaseMenuAvatarCoroutine(avatarVisualData, menuAvatar));
            }
        }

        private IEnumerator ReleaseMenuAvatarCoroutine(AvatarVisualData avatarVisualData, MenuAvatar menuAvatar)
        {
            bool hasInstance = menuAvatar != null;
            // Destroy instance
            if (hasInstance)
            {
                Object.Destroy(menuAvatar.gameObject);
            }

            // Object.Destroy takes effect at the end of the frame, so after this wait the instance
            // is gone before its bundle is unloaded.
            yield return null;

            // Release Bundle
            if (_resourceService != null && hasInstance)
            {
                _resourceService.UnloadAssetBundle(avatarVisualData.MenuPrefab);
            }
        }

        /// <summary>
        /// Destroys the cloned material from InternalLoadAvatarMenuSkin and unloads
        /// MaterialHighRes. A null material is logged and leaves the bundle loaded. Null skin data
        /// only skips the unload.
        /// </summary>
        public void ReleaseMenuAvatarSkin(AvatarSkinVisualData avatarSkinVisualData, Material material)
        {
            bool hasMaterial = material != null;
            if (hasMaterial)
            {
                Object.Destroy(material);
            }
            else
            {
                _logger.LogError("Cannot release MenuAvatarSkin without a material");
            }

            if (_resourceService != null && avatarSkinVisualData != null && hasMaterial)
            {
                _resourceService.UnloadAssetBundle(avatarSkinVisualData.MaterialHighRes);
            }
        }

        /// <summary>
        /// Wipe counterpart of ReleaseMenuAvatarSkin, unloading MaterialHighResWipe under the same
        /// conditions.
        /// </summary>
        public void ReleaseMenuAvatarSkinWipe(AvatarSkinVisualData avatarSkinVisualData, Material material)
        {
            bool hasMaterial = material != null;
            if (hasMaterial)
            {
                Object.Destroy(material);
            }
            else
            {
                _logger.LogError("Cannot release MenuAvatarSkinWipe without a material");
            }

            if (_resourceService != null && avatarSkinVisualData != null && hasMaterial)
            {
                _resourceService.UnloadAssetBundle(avatarSkinVisualData.MaterialHighResWipe);
            }
        }

        /// <summary>
        /// Every part is optional. The instance is destroyed if present, and each bundle is unloaded
        /// when its data object is given. The skin texture is the bundle's own, shared by every pawn
        /// with that skin, so only the bundle unload releases it.
        /// </summary>
        public void ReleaseInGameAvatar(AvatarVisualData avatarVisualData, AvatarSkinVisualData avatarSkinVisualData,
            PawnView avatar,
            Texture2D skin = null)
        {
            // Release Instance
            if (avatar != null)
            {
                Object.Destroy(avatar.gameObject);
            }

            if (_resourceService != null)
            {
                if (avatarVisualData != null)
                {
                    _resourceService.UnloadAssetBundle(avatarVisualData.InGamePrefab);
                }

                if (avatarSkinVisualData != null)
                {
                    _resourceService.UnloadAssetBundle(avatarSkinVisualData.LowRes);
                }
            }
        }

        /// <summary>
        /// Unloads the menu jet trail bundle only. It destroys no instance, so the GameObject from
        /// LoadAvatarJetTrailMenu is not touched here.
        /// </summary>
        public void ReleaseAvatarJetTrailMenu(JetTrailVisualData jetTrailVisualData)
        {
            if (_resourceService != null)
            {
                _resourceService.UnloadAssetBundle(jetTrailVisualData.MenuPrefab);
            }
        }

        /// <summary>
        /// Destroys the GameObject that holds the JetpackEffect. The InGamePrefab bundle is
        /// unloaded even when no effect is passed.
        /// </summary>
        public void ReleaseAvatarJetTrailInGame(JetTrailVisualData jetTrailVisualData, JetpackEffect asset)
        {
            if (asset != null)
            {
                Object.Destroy(asset.gameObject);
            }

            if (_resourceService != null)
            {
                _resourceService.UnloadAssetBundle(jetTrailVisualData.InGamePrefab);
            }
        }

        /// <summary>
        /// Same bulk pattern as ReleaseWeaponSprites, covering the avatar atlases, skin atlases and
        /// jet trail icons recorded by the icon loaders.
        /// </summary>
        public void ReleaseAvatarIcons()
        {
            if (_resourceService != null && _loadedAvatarSprites != null && _loadedAvatarSprites.Count > 0)
            {
                int count = _loadedAvatarSprites.Count;
                for (int index = 0; index < count; index++)
                {
                    var loadedPerkIcon = _loadedAvatarSprites[index];
                    _resourceService.UnloadAssetBundle(loadedPerkIcon);
                }

                _loadedAvatarSprites.Clear();
            }
        }

        /// <summary>
        /// The store item's AssetName reference is loaded and instantiated by InternalLoadPrefab.
        /// </summary>
        public void LoadStoreItemAsset(StoreVisualData storeVisualData, AssetLoadedHandler<GameObject> storeAssetLoaded)
        {
            _coroutineService.StartCoroutine(InternalLoadPrefab(storeVisualData.AssetName, storeAssetLoaded));
        }

        /// <summary>
        /// Destroys the GameObject it is given. The AssetName bundle is unloaded only when an
        /// object was passed.
        /// </summary>
        public void ReleaseStoreItemAsset(StoreVisualData storeVisualData, GameObject storeAsset)
        {
            bool hasInstance = storeAsset != null;
            // Destroy instance
            if (hasInstance)
            {
                Object.Destroy(storeAsset);
            }
            else
            {
                _logger.LogError("Cannot release WeaponMenuBlueprint without a menuAvatarWeapon");
            }

            // Release Bundle
            if (_resourceService != null && hasInstance)
            {
                _resourceService.UnloadAssetBundle(storeVisualData.AssetName);
            }
        }
        
        /// <summary>
        /// Resolves the pickup entry by type first. A type with no entry yields null, which the
        /// coroutine dereferences, so only types present in the pickup catalog can be loaded.
        /// </summary>
        public void LoadPickup(SpawnItemType spawnItemType, AssetLoadedHandler<ScheduledPickupObject> assetLoadedHandler)
        {
            var pickupData = GetPickup(spawnItemType);
            _coroutineService.StartCoroutine(InternalLoadPickup(pickupData, assetLoadedHandler));
        }

        /// <summary>
        /// Instantiates the PickupPreviewObject prefab and reports its ScheduledPickupObject
        /// component with true.
        /// </summary>
        private IEnumerator InternalLoadPickup(PickupVisualData pickUpVisualData,
            AssetLoadedHandler<ScheduledPickupObject> assetLoadedHandler)
        {
            var pickUpOperation = _resourceService.GetAsset<GameObject>(pickUpVisualData.PickupPreviewObject);
            yield return pickUpOperation;
            var pickupPrefab = Object.Instantiate(pickUpOperation.Asset);
            var pickup = pickupPrefab.GetComponent<ScheduledPickupObject>();

            assetLoadedHandler?.Invoke(pickup, true);
        }

        public void LoadProjectile(int weaponID, ProjectileLoadedHandler onProjectileLoaded)
        {
            _coroutineService.StartCoroutine(InternalLoadProjectile(weaponID, onProjectileLoaded));
        }

        /// <summary>
        /// Chooses the projectile with the same fallback as GetProjectile, written with ??. It
        /// differs in one case: a weapon with no visual entry still falls back to its type's
        /// BaseProjectile. The prefab is not instantiated here. The handler receives the weapon ID
        /// and the ProjectileFacade found on the prefab asset itself.
        /// </summary>
        private IEnumerator InternalLoadProjectile(int weaponID, ProjectileLoadedHandler onProjectileLoaded)
        {
            var weaponData = _dataService.GetWeapon(weaponID);
            var weaponVisualData = GetWeapon(weaponID);
            var weaponTypeVisualData = GetWeaponType(weaponData.WeaponTypeID);
            // Example: weapon 12 whose visual entry has Projectile P uses P. With no Projectile
            // and WeaponTypeID 3, it uses type 3's BaseProjectile. If both are null, the last
            // error branch logs.
            var projectileVisualData = weaponVisualData?.Projectile ?? weaponTypeVisualData?.BaseProjectile;
            if (projectileVisualData != null)
            {
                var projectileAsset = projectileVisualData.InGamePrefab;
                // The reference is validated before any bundle request, so an empty reference is
                // logged instead of being loaded.
                if (projectileAsset.IsValid())
                {
                    var projectileOperation = _resourceService.GetAsset<GameObject>(projectileAsset);
                    yield return projectileOperation;
                    var prefab = projectileOperation.Asset;
                    if (prefab != null)
                    {
                        ProjectileFacade facade = prefab.GetComponent<ProjectileFacade>();
                        if (facade != null)
                        {
                            onProjectileLoaded?.Invoke(weaponID, facade);
                        }
                        else
                        {
                            _logger.LogError("Unable to find {0} on instance: {1}", typeof(ProjectileFacade), prefab.name);
                        }
                    }
                    else
                    {
                        _logger.LogError("Unable to get projectile prefab for WeaponID: {0} WeaponVisualData: {1} WeaponTypeVisaulData: {2}", weaponID, weaponVisualData?.Projectile, weaponTypeVisualData?.BaseProjectile);
                    }
                }
                else
                {
                    _logger.LogError("No valid AB location found: WeaponID: {0} AssetReference: {1}", weaponID, projectileAsset);
                }
            }
            else
            {
                _logger.LogError("No projectile set for WeaponID: {0} WeaponVisualData: {1} WeaponTypeVisaulData: {2}", weaponID, weaponVisualData?.Projectile, weaponTypeVisualData?.BaseProjectile);
            }
        }

        /// <summary>
        /// Resolves the projectile by the same fallback as the load, so the bundle unloaded matches
        /// the one LoadProjectile requested. The result is dereferenced, so the weapon must get a
        /// projectile from one of the two sources.
        /// </summary>
        public void ReleaseProjectile(int weaponID)
        {
            var weaponData = _dataService.GetWeapon(weaponID);
            var weaponVisualData = GetWeapon(weaponID);
            var weaponTypeVisualData = GetWeaponType(weaponData.WeaponTypeID);
            var projectileVisualData = weaponVisualData?.Projectile ?? weaponTypeVisualData?.BaseProjectile;

            _resourceService.UnloadAssetBundle(projectileVisualData.InGamePrefab);
        }

        /// <summary>
        /// Copies the delivered array into a new list, replacing any earlier catalog. The recorded
        /// avatar sprite references are emptied without being unloaded.
        /// </summary>
        private void OnAvatarDataLoaded(AvatarVisualData[] data)
        {
            _avatars = new List<AvatarVisualData>(data);
            _loadedAvatarSprites.Clear();
        }

        private void OnRobotDataLoaded(RobotVisualData[] data)
        {
            _robots = new List<RobotVisualData>(data);
        }

        private void OnPerkDataLoaded(PerkVisualData[] data)
        {
            _perks = new List<PerkVisualData>(data);
        }

        /// <summary>
        /// Sets the list first and then builds the ID map, sized to the array. Dictionary.Add
        /// throws ArgumentException on a duplicate ID. In that case the map is left partly filled
        /// while _weapons is already set, so Loaded reads true.
        /// </summary>
        private void OnWeaponsLoaded(WeaponVisualData[] data)
        {
            _weapons = new List<WeaponVisualData>(data);
            _weaponMap = new Dictionary<int, WeaponVisualData>(data.Length);
            int count = data.Length;
            for (int index = 0; index < count; index++)
            {
                WeaponVisualData weaponVisualData = data[index];
                _weaponMap.Add(weaponVisualData.ID, weaponVisualData);
            }
        }

        /// <summary>
        /// Besides storing the pickups, this empties the recorded perk bundle list without
        /// unloading those bundles.
        /// </summary>
        private void OnPickupLoaded(PickupVisualData[] data)
        {
            _pickups = new List<PickupVisualData>(data);
            _loadedPerks.Clear();
        }

        private void OnStoreVisualDataLoaded(StoreVisualData[] assetsFound)
        {
            _storeItems = new List<StoreVisualData>(assetsFound);
        }

        private void OnWeaponTypeVisualDataLoaded(WeaponTypeVisualData[] assetsFound)
        {
            _weaponTypes = new List<WeaponTypeVisualData>(assetsFound);
        }

        /// <summary>
        /// Duplicate skin IDs are tolerated: the first asset in the array keeps the ID, and each
        /// later one only logs. For example, IDs [4, 9, 4] give a map with keys 4 and 9, where 4
        /// holds the first asset.
        /// </summary>
        private void OnAvatarSkinVisualDataLoaded(AvatarSkinVisualData[] assetsFound)
        {
            _avatarSkins = new Dictionary<int, AvatarSkinVisualData>();
            int count =  assetsFound.Length;
            for (int index = 0; index < count; index++)
            {
                var avatarSkinData = assetsFound[index];
                if(!_avatarSkins.ContainsKey(avatarSkinData.ID)) {
                    _avatarSkins.Add(avatarSkinData.ID, avatarSkinData);
                }
                else {
                    _logger.LogError($"Duplicate ID found for Type: {typeof(AvatarSkinVisualData)} for ID: {avatarSkinData.ID}");
                }
            }
        }

        /// <summary>
        /// Unlike the skin loader, a duplicate avatar type ID makes Add throw ArgumentException and
        /// stops the fill at that entry.
        /// </summary>
        private void OnAvatarTypesVisualDataLoaded(AvatarTypeVisualData[] assetsFound)
        {
            _avatarTypes = new Dictionary<int, AvatarTypeVisualData>();
            int count = assetsFound.Length;
            for (int index = 0; index < count; index++)
            {
                var avatarTypeData = assetsFound[index];
                _avatarTypes.Add(avatarTypeData.ID, avatarTypeData);
            }
        }

        /// <summary>
        /// Jet trails are filled the same way as avatar types, so a duplicate ID here also throws
        /// ArgumentException and stops the fill.
        /// </summary>
        private void OnJetTrailsVisualDataLoaded(JetTrailVisualData[] assetsFound)
        {
            _jetTrails = new Dictionary<int, JetTrailVisualData>();
            int count = assetsFound.Length;
            for (int index = 0; index < count; index++)
            {
                var jetTrailVisualData = assetsFound[index];
                _jetTrails.Add(jetTrailVisualData.ID, jetTrailVisualData);
            }
        }
    }
}
