/*
 * Builds one store tile from a bundle record: name, subtitle, price, rarity colours and a 3D or
 * badge preview. A static bundle arrives ready-made through PopulateStatic, while a dynamic slot
 * is copied from the player's cached slot data into one shared scratch bundle by PopulateDynamic.
 * Both paths end in PopulateImpl, which skips work when the bundle is unchanged, prices it, then
 * picks a per-type display path that starts an asynchronous asset load. The load callbacks store
 * the instance and parent it under a type-specific anchor, and CleanUpAsset later releases it
 * through the matching service call, so the type and visual data set during population must still
 * be in place at release.
 */
using System.Collections.Generic;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Factories;
using SYBEVAN.WebServices.Data;
using Source.Core.Util;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using Source.Game.Data;
using Source.Game.UI.Menus.BountyBoxOpen;
using Source.Game.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BaseData = Source.Core.WebServices.Data.BaseData;
using ProfileData = Source.Core.WebServices.Data.ProfileData;
using Avatar = Source.Core.WebServices.Data.Avatar;

using Source.Core.ResourceServices;

namespace Source.Game.UI.Menus.Store
{
  /// <summary>
  /// Pooled store tile; every lookup goes through the StoreView property, so it must be assigned
  /// before any populate, refresh or click call.
  /// </summary>
  public class StoreEntry : MonoPoolable
  {
    // used to obviate some code-golfing below
    private static readonly StoreBundleData TempStoreBundle
      = new StoreBundleData
      {
        Items = new List<StoreBundleItemData>{ new StoreBundleItemData() }
      };

    /// <summary>
    /// Cache key of the last populated bundle: the hash of its first item (-1 when it has none) and
    /// its ID. A _bundleID of 0 means nothing is shown, which is why CleanUpAsset is skipped for
    /// it.
    /// </summary>
    private int _itemHash = 0, _bundleID = 0;
    
    [SerializeField] private PressedButton _button;
    /// <summary>
    /// One anchor per preview kind; only the anchor in use is activated, and CleanUpAsset
    /// deactivates all four.
    /// </summary>
    [SerializeField] private Transform _storeItemParent, _weaponParent, _perkParent, _avatarParent;
    [SerializeField] private BountyBoxBadge _badgeVisualizer;
    [SerializeField] private GameObject _badgeVisualizerGraphics;
    [SerializeField] private TMP_Text _nameText, _subtitleText, _costText, _itemCountText, _ownedBlueprintCountText;
    [SerializeField] private Image _glowBackingImage, _costBackingImage;
    [SerializeField] private GameObject _headerBackingObj;
    [SerializeField] private UIRenderable _uiRenderable;
    [SerializeField] private Image _currencyImage;
    [SerializeField] private GameObject _standaloneSpinnerObj;
    [SerializeField] private BoxCollider _boundsCollider;

    public StoreView StoreView { get; set; }
    public UIRenderable UIRenderable => _uiRenderable;

    /// <summary>
    /// The instantiated preview now parented under one of the anchors; set only by the load
    /// callbacks and cleared by CleanUpAsset.
    /// </summary>
    private GameObject _previewObject;

    /// <summary>
    /// How the shown price is paid; chosen by PopulateCost and read by OnCurrencyUpdated and the
    /// can't-afford dialog.
    /// </summary>
    private enum PurchaseType
    {
      Paragon = 0,
      Gold = 1,
      Money = 2,
    }

    private PurchaseType _purchaseType;
    /// <summary>
    /// Price in gold or paragon for the chosen PurchaseType, or -1 for a real-money bundle, which
    /// OnCurrencyUpdated treats as always affordable.
    /// </summary>
    private int _inGameCurrencyCost;
    private bool _isAffordable;
    /// <summary>
    /// True only for a dynamic slot the player has already bought; it replaces the price with a
    /// checkmark, turns the cost backing green and makes clicks do nothing.
    /// </summary>
    private bool _isPurchasedDynamic;

    /// <summary>
    /// Which display path and anchor the current preview uses; -1 means none, which
    /// Parent3DDisplayObject maps to the generic store-item anchor.
    /// </summary>
    private StoreBundleItemType _3DDisplayObjectType = (StoreBundleItemType)(- 1);
    /// <summary>
    /// Visual data passed to the load call, kept so CleanUpAsset can hand the same record back to
    /// the matching release call.
    /// </summary>
    private Source.Game.Data.Visual _visualData;

    // Pooled stuff
    private MenuAvatar _menuAvatar;
    /// <summary>
    /// _menuAvatarWeapon is set when the preview came from a weapon, blueprint or perk load,
    /// _menuAvatar when it came from an avatar load; CleanUpAsset picks its release path by which
    /// one is set.
    /// </summary>
    private MenuAvatarWeapon _menuAvatarWeapon;
    private readonly AssetLoadedHandler<UnityEngine.GameObject> _prefabLoadedHandler;
    private readonly AssetLoadedHandler<MenuAvatarWeapon> _weaponLoadedHandler;
    private readonly AssetLoadedHandler<MenuAvatar> _avatarLoadedHandler;

    private StoreEntry()
    {
      // The method groups become delegates once here, so every load reuses the same handler
      // instance instead of creating a new delegate per call.
      _prefabLoadedHandler = OnAssetLoaded;
      _avatarLoadedHandler = OnAvatarLoaded;
      _weaponLoadedHandler = OnWeaponAssetLoadedAndInstantiated;
    }

    protected override void Awake()
    {
      base.Awake();
      // Subscribed here and removed in OnDestroy, so the listener lives exactly as long as the
      // component.
      if (_button != null) _button.onClick.AddListener(OnClicked);
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
      if (_button != null) _button.onClick.RemoveListener(OnClicked);
    }

    // IPoolableObject
    public override void Create() => _active = true;
    public override void Release()
    {
      base.Release();
      // Drops the preview model when the tile goes back to the pool, so a reused tile starts with
      // empty anchors.
      CleanUpAsset();
    }
    // ~IPoolableObject

    public void PopulateDynamic(int dynamicBundleIndex)
    {
      // While the store is waiting for new dynamic slots the cached slot data may be stale, so the
      // tile keeps whatever it shows.
      if (StoreView.WaitingForDynamicStoreRefresh) return;

      var dynamicData = StoreView.PlayerCache.UserData.DynamicStoreSlots[dynamicBundleIndex];
      var bundle = StoreView.DataService.GetStoreBundleData(dynamicData.BundleID);
      // TempStoreBundle is one static object shared by every entry: the bundle's header fields and
      // the slot's single item are written into it and PopulateImpl reads it at once, so its
      // contents mean nothing after this call returns.
      TempStoreBundle.ID = bundle.ID;
      TempStoreBundle.Name = bundle.Name;
      TempStoreBundle.AssetID = bundle.AssetID;
      TempStoreBundle.PriceGold = bundle.PriceGold;
      TempStoreBundle.PriceParagon = bundle.PriceParagon;
      TempStoreBundle.PriceUSD = bundle.PriceUSD;
      var item = TempStoreBundle.Items[0];
      item.ItemID = dynamicData.ItemID;
      item.ItemTypeID = dynamicData.ItemTypeID;
      item.Amount = dynamicData.Amount;
      // Runs before PopulateImpl so _isPurchasedDynamic already reflects the slot when
      // PopulateCost and SetColors read it.
      RefreshDynamicBundleDisplay(dynamicBundleIndex);

      PopulateImpl(TempStoreBundle);
    }

    public void PopulateStatic(StoreBundleData bundle)
    {
      // A static bundle is never shown as purchased, so a flag left by an earlier dynamic slot is
      // cleared before pricing.
      _isPurchasedDynamic = false;
      PopulateImpl(bundle);
    }

    private void PopulateImpl(StoreBundleData bundle)
    {
      // this is used to avoid unnecessary reloading of effects below
      int bundleItemHash;
      // Only the first item identifies the bundle for the cache check; items past the first are
      // not looked at here.
      if (bundle.Items.Count > 0)
      {
        bundleItemHash = bundle.Items[0].GetHashCode();
      }
      else
      {
        bundleItemHash = -1;
      }

      // this will prevent recreate / reload of effects with basically no ui impact
      if (_itemHash == bundleItemHash && _bundleID == bundle.ID) return;
      
      // Same bundle ID and same first-item hash means the tile already shows this bundle, so the
      // method returns above before anything is released or reloaded. Otherwise the old preview is
      // released here, unless the tile was empty, before the new key is stored.
      if (_bundleID != 0) CleanUpAsset();
      _bundleID = bundle.ID;
      _itemHash = bundleItemHash;

      // Pricing comes first so cost text and affordability are set whichever display path follows.
      PopulateCost(bundle);

      // turn off all the optional elements; will be turned on below if necessary
      _itemCountText.enabled = false;
      // Reset on every populate so a tile reused from another bundle type doesn't keep an item
      // count, owned count or spinner; the blueprint and perk paths turn their texts back on.
      _ownedBlueprintCountText.enabled = false;
      _standaloneSpinnerObj.SetActive(false);
      _costBackingImage.gameObject.SetActive(true);
      _headerBackingObj.SetActive(true);

      // visualData or non-visualData path?
      if (bundle.AssetID != 0)
      {
        // Bundles with an AssetID show a dedicated store prefab and take their name from the
        // bundle. Its callback is OnAssetLoaded, and _3DDisplayObjectType is left at -1 here, so
        // the prefab goes under the generic anchor and CleanUpAsset destroys it directly.
        var data = StoreView.VisualDataService.GetStoreVisualData(bundle.AssetID);
        StoreView.VisualDataService.LoadStoreItemAsset(data, _prefabLoadedHandler);
        _nameText.text = bundle.Name;

        // specialize for Bounty Coins, Paragon, etc
        if (bundle.Items.Count == 1)
        {
          // Only single-item currency bundles get an amount subtitle and gold or paragon colours
          // on this path.
          var bundleItem = bundle.Items[0];
          var itemType = (StoreBundleItemType) bundleItem.ItemTypeID;
          switch (itemType)
          {
            case StoreBundleItemType.GearStore:
            case StoreBundleItemType.ParagonCurrency:
              PopulateAsCurrency(bundleItem, itemType);
              break;
          }
        }
      }
      else if (bundle.Items.Count > 0)
      {
        // Without an AssetID the first item's type picks both the texts and which model loads;
        // currency types need an AssetID, so reaching them here is logged as a data error.
        var bundleItem = bundle.Items[0];
        var itemID = bundleItem.ItemID;

        switch ((StoreBundleItemType) bundleItem.ItemTypeID)
        {
          case StoreBundleItemType.Weapon:
            PopulateAsWeaponMod(bundleItem);
            break;

          case StoreBundleItemType.WeaponBlueprint:
            PopulateAsWeaponBlueprint(bundleItem);
            break;

          case StoreBundleItemType.Perk:
            PopulateAsPerk(bundleItem);
            break;

          case StoreBundleItemType.Avatar:
            PopulateAsAvatar(itemID);
            break;

          case StoreBundleItemType.Badge:
            PopulateAsBadge(itemID);
            break;

          case StoreBundleItemType.GearStore:
          case StoreBundleItemType.ParagonCurrency:
            LogError($"{nameof(StoreBundleData)} without {nameof(StoreBundleData.AssetID)} has item with type that doesn't have visual data!");
            break;

          default:
            LogError($"{nameof(StoreBundleData)} without {nameof(StoreBundleData.AssetID)} has an item with invalid type!");
            break;
        }
      }
      else
      {
        LogError($"{nameof(StoreBundleData)} does not have an {nameof(StoreBundleData.AssetID)} or any {nameof(StoreBundleData.Items)}!");
      }
    }

    private void PopulateAsWeaponMod(StoreBundleItemData item)
    {
      var dataService = StoreView.DataService;
      var visualDataService = StoreView.VisualDataService;
      // Set before the load call so the callback parents the model under the weapon anchor and
      // CleanUpAsset releases it with ReleaseWeaponMenu.
      _3DDisplayObjectType = StoreBundleItemType.Weapon;
      int itemID = item.ItemID;

      Weapon weapon = dataService.GetWeapon(itemID);
      if (weapon != null)
      {
        WeaponType weaponType = dataService.GetWeaponType(weapon.WeaponTypeID);
        _nameText.text = weaponType != null ? weaponType.Name : string.Empty;
        _subtitleText.text = weapon.Name;
      }
      else
      {
        _nameText.text = string.Empty;
        _subtitleText.text = string.Empty;
      }

      _itemCountText.text = $"x{item.Amount}";
      _itemCountText.enabled = true;

      // The weapon's rarity ID is cast straight to a colour set; when the weapon record is
      // missing, 1 is cast instead.
      SetColors((StoreBundleColorSet) (weapon?.RarityID ?? 1) );
      _visualData = visualDataService.GetWeapon(itemID);
      // With no visual data nothing is loaded and the tile shows text only.
      if (_visualData != null) visualDataService.LoadWeaponMenu((WeaponVisualData) _visualData, _weaponLoadedHandler);
    }

    private void PopulateAsWeaponBlueprint(StoreBundleItemData item)
    {
      var dataService = StoreView.DataService;
      var visualDataService = StoreView.VisualDataService;

      _3DDisplayObjectType = StoreBundleItemType.WeaponBlueprint;
      WeaponType weaponType = dataService.GetWeaponType(item.ItemID);
      if (weaponType != null)
      {
        _nameText.text = weaponType.Name;
        _subtitleText.text = weaponType.IsPrimary ? "PRIMARY BLUEPRINT" : "SECONDARY BLUEPRINT";
      }
      else
      {
        _nameText.text = string.Empty;
        _subtitleText.text = string.Empty;
      }

      if (weaponType != null) PopulateWeaponBlueprintText(weaponType);
      _itemCountText.text = $"x{item.Amount}";
      _itemCountText.enabled = true;

      // Blueprint colours are fixed whatever the weapon's rarity.
      SetColors(StoreBundleColorSet.Blueprint); // Store is color agnostic on Weapon Blueprint

      Weapon activeWeapon = null;
      List<Weapon> weapons = dataService.Weapons;
      // The loop has no break, so if several weapons of this type have rarity 0 the last one in
      // the list is used; with none, no model loads. The visual data is then looked up by weapon
      // type, not by the weapon found.
      for (int i = 0; i < weapons.Count; i++)
      {
        var weapon = weapons[i];
        if (weapon.WeaponTypeID == item.ItemID && weapon.RarityID == 0) { activeWeapon = weapon; } // show all weapon blueprints as the common weapon
      }

      if (activeWeapon != null)
      {
        _visualData = visualDataService.GetWeaponType(activeWeapon.WeaponTypeID);
        if (_visualData != null) visualDataService.LoadWeaponMenuBlueprint((WeaponTypeVisualData) _visualData, _weaponLoadedHandler);
      }
    }

    private void PopulateAsPerk(StoreBundleItemData item)
    {
      var dataService = StoreView.DataService;
      var visualDataService = StoreView.VisualDataService;

      _3DDisplayObjectType = StoreBundleItemType.Perk;
      Perk perk = dataService.GetPerk(item.ItemID);
      _nameText.text = perk?.Name ?? string.Empty;
      _subtitleText.text = "ULTIMATE BLUEPRINT";

      if (perk != null) PopulatePerkBlueprintText(perk);
      _itemCountText.text = $"x{item.Amount}";
      _itemCountText.enabled = true;

      SetColors(StoreBundleColorSet.Blueprint);

      _visualData = visualDataService.GetPerk(item.ItemID);
      // Perks reuse the weapon handler, so the loaded perk is held in _menuAvatarWeapon and
      // released through ReleasePerkBlueprint, selected by the Perk type set above.
      if (_visualData != null) visualDataService.LoadPerkBlueprint((PerkVisualData) _visualData, _weaponLoadedHandler);
    }

    private void PopulateAsAvatar(int avatarID)
    {
      var dataService = StoreView.DataService;
      var visualDataService = StoreView.VisualDataService;

      _3DDisplayObjectType = StoreBundleItemType.Avatar;
      Avatar avatar = dataService.GetAvatar(avatarID);
      _nameText.text = avatar?.Name ?? string.Empty;
      _subtitleText.text = "AVATAR";

      SetColors(StoreBundleColorSet.Paragon);

      _visualData = visualDataService.GetAvatar(avatarID);
      // The avatar callback stores the MenuAvatar and calls DisplayInStore on it before parenting.
      if (_visualData != null) visualDataService.LoadAvatarMenu((AvatarVisualData) _visualData, _avatarLoadedHandler, null);
    }

    private void PopulateAsBadge(int badgeID)
    {
      var dataService = StoreView.DataService;
      var badgeAtlas = StoreView.BadgeAtlas;
      _3DDisplayObjectType = StoreBundleItemType.Badge;

      // Badges use no 3D load: the tile fills a 2D badge visual from the atlas sprite. If the
      // atlas has no sprite for the ID nothing else is set; if the sprite exists but the badge
      // record is missing, Common colours and an empty subtitle are used.
      Sprite badgeNameSprite = badgeAtlas.GetSprite(badgeID);
      if (badgeNameSprite != null)
      {
        Badge badge = dataService.GetBadge(badgeID);
        if (badge != null)
        {
          SetColors((StoreBundleColorSet)badge.RarityID);
          _badgeVisualizerGraphics.SetActive(true);
          // CleanUpAsset hides these graphics again, and SetPreviewObjectActive toggles them for
          // badge tiles.
          _badgeVisualizer.Populate(badgeNameSprite, badge.RarityID);
          _nameText.text = badge.Name;
          _subtitleText.text = "BADGE";
        }
        else
        {
          SetColors(StoreBundleColorSet.Common);
          _subtitleText.text = string.Empty;
        }
      }
    }

    private void PopulateAsCurrency(StoreBundleItemData bundleItem, StoreBundleItemType itemType)
    {
      // The subtitle shows the amount, e.g. an item with Amount 500 reads "500".
      _subtitleText.text = bundleItem.Amount.ToString();
      if (itemType == StoreBundleItemType.GearStore)
      {
        SetColors(StoreBundleColorSet.Gold);
      }
      else if (itemType == StoreBundleItemType.ParagonCurrency)
      {
        SetColors(StoreBundleColorSet.Paragon);
      }
      else
      {
        LogError($"{nameof(PopulateAsCurrency)} called with non-currency {nameof(itemType)}: {itemType}");
      }
    }
    
    private void PopulateCost(StoreBundleData bundle)
    {
      // Gold wins when both prices are set. PriceGold 0 with PriceParagon 50 gives Paragon, cost
      // 50 and text "50"; both at 0 make a real-money bundle shown as "$" followed by PriceUSD,
      // e.g. "$4.99".
      if (bundle.PriceGold > 0)
      {
        _purchaseType = PurchaseType.Gold;
        _inGameCurrencyCost = bundle.PriceGold;
      }
      else if (bundle.PriceParagon > 0)
      {
        _purchaseType = PurchaseType.Paragon;
        _inGameCurrencyCost = bundle.PriceParagon;
      }
      else
      {
        _purchaseType = PurchaseType.Money;
        _inGameCurrencyCost = -1;
      }

      // A purchased slot still stores its purchase type and cost, but its label becomes
      // "Purchased" with a checkmark.
      if (!_isPurchasedDynamic)
      {
        switch (_purchaseType)
        {
          case PurchaseType.Paragon:
            _costText.text = _inGameCurrencyCost.ToString();
            _currencyImage.sprite = StoreView.ParagonSprite;
            _currencyImage.gameObject.SetActive(true);
            break;

          case PurchaseType.Gold:
            _costText.text = _inGameCurrencyCost.ToString();
            _currencyImage.sprite = StoreView.GoldSprite;
            _currencyImage.gameObject.SetActive(true);
            break;

          case PurchaseType.Money:
            _costText.text = $"${bundle.PriceUSD}";
            _currencyImage.gameObject.SetActive(false);
            break;

          default:
            _logger.LogWarning($"{nameof(PopulateCost)} called with invalid {nameof(_purchaseType)} ({_purchaseType})");
            break;
        }
      }
      else
      {
        _costText.text = "Purchased";
        _currencyImage.sprite = StoreView.CheckmarkSprite;
        _currencyImage.gameObject.SetActive(true);
      }

      // Affordability is recomputed right away from the cached profile so the cost colour matches
      // the new price.
      UpdateAffordability();
    }

    private void PopulatePerkBlueprintText (Perk perk)
    {
      // A perk the player has never collected counts as 0, e.g. with BlueprintsNeeded 10 the text
      // reads "0/10 owned".
      int blueprintCount = StoreView.PlayerCache.GetPlayerPerk(perk.ID)?.BlueprintsCollected ?? 0;
      _ownedBlueprintCountText.text = $"{blueprintCount}/{perk.BlueprintsNeeded} owned";
      _ownedBlueprintCountText.enabled = true;
    }

    private void PopulateWeaponBlueprintText (WeaponType weaponType)
    {
      // Same as the perk text, read from the player's cached weapon type; a missing entry counts
      // as 0.
      int blueprintCount = StoreView.PlayerCache.GetWeaponType(weaponType.ID)?.BluePrintsCollected ?? 0;
      _ownedBlueprintCountText.text = $"{blueprintCount}/{weaponType.BlueprintsNeeded} owned";
      _ownedBlueprintCountText.enabled = true;
    }

    private void SetColors(StoreBundleColorSet storeBundleColorSet)
    {
      // Rarity sets map one step up in sprite and palette names: Uncommon uses the Rare assets,
      // Rare the Epic ones and Epic the Legendary ones.
      var palette = StoreView.CustomColors;
      StoreEntryPalette entryPalette;
      switch (storeBundleColorSet)
      {
        case StoreBundleColorSet.Common:
          _glowBackingImage.sprite = StoreView.GlowBackingCommon;
          entryPalette = palette.StoreEntryCommon;
          break;

        case StoreBundleColorSet.Uncommon:
          _glowBackingImage.sprite = StoreView.GlowBackingRare;
          entryPalette = palette.StoreEntryRare;
          break;

        case StoreBundleColorSet.Rare:
          _glowBackingImage.sprite = StoreView.GlowBackingEpic;
          entryPalette = palette.StoreEntryEpic;
          break;

        case StoreBundleColorSet.Epic:
          _glowBackingImage.sprite = StoreView.GlowBackingLegendary;
          entryPalette = palette.StoreEntryLegendary;
          break;

        case StoreBundleColorSet.Blueprint:
          _glowBackingImage.sprite = StoreView.GlowBackingBlueprint;
          entryPalette = palette.StoreEntryBlueprint;
          break;

        case StoreBundleColorSet.Gold:
          _glowBackingImage.sprite = StoreView.GlowBackingGold;
          entryPalette = palette.StoreEntryGold;
          break;

        case StoreBundleColorSet.Paragon:
          _glowBackingImage.sprite = StoreView.GlowBackingParagon;
          entryPalette = palette.StoreEntryParagon;
          break;

        default:
          // An unknown set, such as a rarity ID outside the enum, logs an error and uses the
          // Common palette while leaving the glow sprite as it was.
          entryPalette = palette.StoreEntryCommon;
          LogError($"{nameof(SetColors)} called with invalid {nameof(storeBundleColorSet)}: {storeBundleColorSet}!");
          break;
      }

      _subtitleText.color = entryPalette.TextColor;
      // A purchased dynamic slot gets the green cost backing whatever its rarity; the subtitle
      // colour still follows the palette.
      if (_isPurchasedDynamic)
      {
        _costBackingImage.color = palette.Green;
      }
      else
      {
        _costBackingImage.color = entryPalette.BackingColor;
      }
    }

    private void Prepare3DDisplayObject()
    {
      // The preview is moved to the 3D UI layer, parented, and the renderable is given the stencil
      // info of the store's valid render area.
      _previewObject.SetLayerRecursively(LayerMaskIDs.ThreeDUI);

      Transform previewObjectTransform = _previewObject.transform;
      Parent3DDisplayObject(previewObjectTransform);

      _uiRenderable.SetStencilInfo(StoreView.ValidRenderArea.RenderStencilInfo);
    }

    private void Parent3DDisplayObject(Transform previewObjectTransform)
    {
      // set preview object parent transform
      switch (_3DDisplayObjectType)
      {
        // Weapon and perk previews keep their world position when reparented (SetParent with
        // true), while avatars and generic store prefabs take the anchor's local space (false).
        case StoreBundleItemType.Weapon:
        case StoreBundleItemType.WeaponBlueprint:
          previewObjectTransform.SetParent(_weaponParent, true);
          _weaponParent.gameObject.SetActive(true);
          break;

        case StoreBundleItemType.Perk:
          previewObjectTransform.SetParent(_perkParent, true);
          _perkParent.gameObject.SetActive(true);
          break;

        case StoreBundleItemType.Avatar:
          previewObjectTransform.SetParent(_avatarParent, false);
          _avatarParent.gameObject.SetActive(true);
          break;

        default:
          previewObjectTransform.SetParent(_storeItemParent, false);
          _storeItemParent.gameObject.SetActive(true);
          break;
      }
    }

    public void CleanUpAsset()
    {
      // Weapon-type handles are released through the call matching _3DDisplayObjectType with the
      // stored _visualData, avatars through ReleaseMenuAvatar, and anything else (store prefab or
      // badge) is destroyed directly. That is why the type and visual data are reset only after
      // this.
      if (_menuAvatarWeapon != null)
      {
        if (_3DDisplayObjectType == StoreBundleItemType.Perk)
        {
          StoreView.VisualDataService.ReleasePerkBlueprint((PerkVisualData) _visualData, _menuAvatarWeapon);
        }
        else if (_3DDisplayObjectType == StoreBundleItemType.WeaponBlueprint)
        {
          StoreView.VisualDataService.ReleaseWeaponMenuBlueprint((WeaponTypeVisualData) _visualData, _menuAvatarWeapon);
        }
        else
        {
          StoreView.VisualDataService.ReleaseWeaponMenu((WeaponVisualData) _visualData, _menuAvatarWeapon, true);
        }
        _menuAvatarWeapon = null;
        _previewObject = null;
      }
      else if (_menuAvatar != null)
      {
        StoreView.VisualDataService.ReleaseMenuAvatar((AvatarVisualData) _visualData, _menuAvatar);
        _menuAvatar = null;
        _previewObject = null;
      }
      else
      {
        // Badge graphics are hidden in this branch since badges have no handle.
        _badgeVisualizerGraphics.SetActive(false);
        
        // Normal object
        Destroy(_previewObject);
        _previewObject = null;
      }

      if (_uiRenderable != null)
        _uiRenderable.CleanUpRenderable();
      // The type and visual data go back to their empty values and every anchor is deactivated so
      // the next populate starts clean.
      _3DDisplayObjectType = (StoreBundleItemType) (-1);
      _visualData = null;
      _storeItemParent.gameObject.SetActive(false);
      _weaponParent.gameObject.SetActive(false);
      _perkParent.gameObject.SetActive(false);
      _avatarParent.gameObject.SetActive(false);
    }

    public void SetPreviewObjectActive(bool newActive)
    {
      if (_previewObject != null)
      {
        _previewObject.SetActive(newActive);
        // Hiding the preview also swaps the renderable to the don't-render stencil; showing it
        // restores the valid-area stencil.
        _uiRenderable.SetStencilInfo(newActive ? StoreView.ValidRenderArea.RenderStencilInfo : StoreView.ValidRenderArea.DontRenderStencilInfo);
      }

      if (_3DDisplayObjectType == StoreBundleItemType.Badge)
      {
        // Badge tiles have no preview object, so their badge graphics are toggled here instead.
        _badgeVisualizerGraphics.SetActive(newActive);
      }
    }

    private void UpdateAffordability()
    {
      ProfileData playerProfile = StoreView.PlayerCache.UserData.Profile;
      // Feeds the cached profile balances through the same path as live currency updates.
      OnCurrencyUpdated(playerProfile.Paragon, playerProfile.Gold);
    }

    public void RefreshDynamicBundleDisplay(int dynamicBundleIndex)
    {
      // Reads the slot from the cached user data rather than the scratch bundle, so it can be
      // called on its own when only the slot's purchased state or blueprint counts change.
      DynamicStoreSlotData dynamicItemSlot = StoreView.PlayerCache.UserData.DynamicStoreSlots[dynamicBundleIndex];
      StoreBundleData bundle = StoreView.DataService.GetStoreBundleData(dynamicItemSlot.BundleID);
      var bundleType = (StoreBundleItemType) dynamicItemSlot.ItemTypeID;

      // refresh display elements
      if (bundleType == StoreBundleItemType.WeaponBlueprint)
      {
        WeaponType weaponType = StoreView.DataService.GetWeaponType(dynamicItemSlot.ItemID);
        if (weaponType != null) PopulateWeaponBlueprintText(weaponType);
      }
      else if (bundleType == StoreBundleItemType.Perk)
      {
        Perk perk = StoreView.DataService.GetPerk(dynamicItemSlot.ItemID);
        if (perk != null) PopulatePerkBlueprintText(perk);
      }

      // is this bundle no longer available?
      bool wasPurchased = _isPurchasedDynamic;
      // Cost and colours are redone only when the purchased flag flips, since that flag changes
      // the cost text and backing colour. Types without a case below, and missing weapon, avatar
      // or badge records, keep their current colours.
      _isPurchasedDynamic = dynamicItemSlot.IsPurchased;
      if (_isPurchasedDynamic != wasPurchased)
      {
        PopulateCost(bundle);
        switch (bundleType)
        {
          case StoreBundleItemType.ParagonCurrency:
            SetColors(StoreBundleColorSet.Paragon);
            break;

          case StoreBundleItemType.GearStore:
            SetColors(StoreBundleColorSet.Gold);
            break;

          case StoreBundleItemType.Weapon:
            Weapon weaponData = StoreView.DataService.GetWeapon(dynamicItemSlot.ItemID);
            if (weaponData != null)
              SetColors((StoreBundleColorSet) weaponData.RarityID);
            break;

          case StoreBundleItemType.WeaponBlueprint:
          case StoreBundleItemType.Perk:
            SetColors(StoreBundleColorSet.Blueprint);
            break;

          case StoreBundleItemType.Avatar:
            var avatarData = StoreView.DataService.GetAvatar(dynamicItemSlot.ItemID);
            if (avatarData != null)
              SetColors((StoreBundleColorSet) avatarData.RarityID);
            break;

          case StoreBundleItemType.Badge:
            var badgeData = StoreView.DataService.GetBadge(dynamicItemSlot.ItemID);
            if (badgeData != null)
              SetColors((StoreBundleColorSet) badgeData.RarityID);
            break;
        }
      }
    }

    
    // when a new dynamic bundle is being fetched from server, or we are waiting for a static bundle to load, this will be called
    public void SetAsRefreshing()
    {
      // CleanUpAsset is skipped when the tile is already empty.
      if (_bundleID != 0) CleanUpAsset();
      _bundleID = 0;//this forces pop to clear any other cached data
      _isPurchasedDynamic = false;
      
      // clear text
      _nameText.text = string.Empty;
      _subtitleText.text = string.Empty;
      _costText.text = string.Empty;
      _itemCountText.enabled = false;
      _ownedBlueprintCountText.enabled = false;

      // make currency invisible
      _currencyImage.gameObject.SetActive(false);

      // turn on the standalone spinner and hide the backings
      _standaloneSpinnerObj.SetActive(true);
      _costBackingImage.gameObject.SetActive(false);
      // The spinner replaces the cost and header backings until the next populate turns them back
      // on.
      _headerBackingObj.SetActive(false);

      // reverts to Paragon/blue
      SetColors(StoreBundleColorSet.Paragon);
    }

    private void OnClicked()
    {
      // A bought dynamic slot ignores clicks; otherwise the flag from the last OnCurrencyUpdated
      // decides between buying by bundle ID and the can't-afford dialog, which is told whether the
      // currency is paragon.
      if (_isPurchasedDynamic) return;

      if (_isAffordable)
        StoreView.Purchase(_bundleID);
      else
        StoreView.DisplayCantAffordDialog(_purchaseType == PurchaseType.Paragon);
    }

    private void OnAssetLoaded(GameObject instance, bool fullyLoaded)
    {
      // Callback for AssetID store prefabs; fullyLoaded is not read, and the instance is parented
      // as soon as it arrives.
      _previewObject = instance;
      Prepare3DDisplayObject();
    }

    private void OnAvatarLoaded(MenuAvatar menuAvatar, bool fullyLoaded)
    {
      _menuAvatar = menuAvatar;
      _previewObject = menuAvatar.gameObject;
      menuAvatar.DisplayInStore();
      Prepare3DDisplayObject();
    }

    private void OnWeaponAssetLoadedAndInstantiated(MenuAvatarWeapon weapon, bool fullyLoaded)
    {
      _menuAvatarWeapon = weapon;
      // The model is scaled to fit the world-space bounds of _boundsCollider before it is
      // parented.
      _menuAvatarWeapon.ShowScaledToBounds(_boundsCollider.GetWorldSpaceBounds());
      _previewObject = weapon.gameObject;
      Prepare3DDisplayObject();
    }

    public void OnCurrencyUpdated(int paragon, int gold)
    {
      // Example: a paragon price of 50 with 40 paragon is unaffordable and the cost text turns
      // RedModStat; with 50 or more it is white. Purchased slots and real-money bundles are always
      // affordable.
      if (_isPurchasedDynamic)
      {
        _isAffordable = true;
      }
      else if (_purchaseType == PurchaseType.Paragon)
      {
        _isAffordable = paragon >= _inGameCurrencyCost;
      }
      else if (_purchaseType == PurchaseType.Gold)
      {
        _isAffordable = gold >= _inGameCurrencyCost;
      }
      else
      {
        _isAffordable = true;
      }

      _costText.color = _isAffordable ? Color.white : StoreView.CustomColors.RedModStat;
    }
  }

  public sealed class StoreEntryFactory : MonoFactory<StoreEntry>
  {
    /// <summary>
    /// Passes the tile prefab and an initial size, 10 by default, to MonoFactory.
    /// </summary>
    public StoreEntryFactory(StoreEntry prefab, int initialSize = 10) : base(prefab, initialSize) { }
  }
}
