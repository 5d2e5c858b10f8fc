/*
 * Plays the bounty box opening sequence and shows what the box held. On activation it reads the
 * reward from the injected open context, spawns the box model and sets the animators' rarity
 * parameters. It then branches on reward type to spawn a weapon, blueprint or badge card and a 3D
 * item; most items finish loading later, in OnModelLoaded. The animation link keeps three
 * animators in fixed slots: 0 for the box, 1 for the item model or badge, and 2 for the card.
 * Dragging rotates the item, the collect button leaves either to the blueprint-complete screen or
 * back, and leaving the menu destroys everything spawned.
 */
using Source.Core.FTUE;
using Source.Core.ResourceServices;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using SYBEVAN.DependencyInjection.Signals;
using Source.Game.Data;
using Source.Game.UI.Menus.Armory;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Source.Core.Caches;
using Source.Core.WebServices.Payloads.Server;
using SYBEVAN;

namespace Source.Game.UI.Menus.BountyBoxOpen
{
    public sealed class BountyBoxOpenView : MenuView,
        ISelectionEntry,
        IDragHandler,
        IBeginDragHandler,
        IEndDragHandler
    {
        public bool Dragging => _dragging;

        /// <summary>
        /// Always reported as maximized; SetMaximized and ForceMaximized below do nothing.
        /// </summary>
        public bool IsMaximized => true;

        /// <summary>
        /// Injected services are written through setters into the backing fields below, and
        /// Initialize logs five of them if they are still null.
        /// </summary>
        [SYBEVAN.DependencyInjection.Inject] private IDataService DataService { set => _dataService = value; }
        [SYBEVAN.DependencyInjection.Inject] private IResourceService ResourceService { set => _resourceService = value; }
        [SYBEVAN.DependencyInjection.Inject] private IVisualDataService VisualDataService { set => _visualDataService = value; }
        [SYBEVAN.DependencyInjection.Inject] private IBadgeAtlas BadgeAtlas { set => _badgeAtlas = value; }
        [SYBEVAN.DependencyInjection.Inject] private IBountyOpenContext BountyOpenContext { set => _bountyOpenContext = value; }
        [SYBEVAN.DependencyInjection.Inject] private IBlueprintCompleteContext BlueprintCompleteContext { set => _blueprintCompleteContext = value; }
        [SYBEVAN.DependencyInjection.Inject] private FTUEService FTUEService { get; set; }

        [SYBEVAN.DependencyInjection.Inject] public Source.Core.Audio.IAudioService AudioService { get; set; }

        IDataService _dataService = null;
        IResourceService _resourceService = null;
        IVisualDataService _visualDataService = null;
        IBadgeAtlas _badgeAtlas = null;
        IBountyOpenContext _bountyOpenContext = null;

        [Header("Prefabs")]
        [SerializeField] private Animator _bountyBoxPrefab = null;
        [SerializeField] private BountyBoxBadge _badgePrefab = null;
        [SerializeField] private BountyBoxBadgeCard _badgeCardPrefab = null;
        [SerializeField] private BountyBoxBlueprintCard _blueprintCardPrefab = null;
        [SerializeField] private BountyBoxWeaponCard _weaponCardPrefab = null;

        [Header("Animation")]
        [SerializeField] private Animator _animator = null;
        /// <summary>
        /// The box animator fills slot 0 in OnMenuActive, and the reward branch fills slot 2. Slot
        /// 1 is filled by OnModelLoaded, or directly by SetBadge for badges.
        /// </summary>
        [SerializeField] private AE_PlayAnimation _animationLink = null;

        [Header("Scale Bounds")]
        [SerializeField] private BoxCollider _boundsCollider = null;

        [Header("Locators")]
        [SerializeField] private Transform _bountyBoxLocator = null;
        [SerializeField] private Transform _weaponLocator = null;
        [SerializeField] private Transform _cardLocator = null;
        [SerializeField] private Transform _badgeLocator = null;

        [Header("Navigation")]
        [SerializeField] private PressedButton _collectButton = null;
        [SerializeField] public Source.Core.Audio.AudioEvent _collectButtonAudioEvent = null;

        /// <summary>
        /// Animator parameter hashes are computed once and shared by every instance, so the calls
        /// skip string lookups.
        /// </summary>
        private static readonly int PlayParam = Animator.StringToHash("Play");
        private static readonly int RarityParam = Animator.StringToHash("Rarity");
        private static readonly int ItemRarityParam = Animator.StringToHash("ItemRarity");
        private static readonly int DisplayItemRarityTextParam = Animator.StringToHash("DisplayItemRarityText");

        /// <summary>
        /// Objects spawned for the current opening; each one is destroyed and cleared in
        /// OnMenuTransitionOut.
        /// </summary>
        private Animator _bountyBox = null;
        private BountyBoxBadgeCard _badgeCard = null;
        private BountyBoxBlueprintCard _blueprintCard = null;
        private BountyBoxWeaponCard _weaponCard = null;
        private BountyBoxBadge _badge = null;
        private MenuModelView _badgeModelView = null;
        private MenuAvatarWeapon _menuAvatarWeapon = null;
        /// <summary>
        /// True when this box completes a blueprint, meaning the collected count equals the needed
        /// count. It is reset on each activation and read by OnCollected to pick the next screen.
        /// </summary>
        private bool _openBlueprintBountyComplete = false;

        private IBlueprintCompleteContext _blueprintCompleteContext = null;
        /// <summary>
        /// Set by OnBeginDrag; OnDrag and OnEndDrag ignore pointer events while it is false.
        /// </summary>
        private bool _dragging = false;

        protected override void Awake()
        {
            base.Awake();

            if (_collectButton != null)
            {
                // The listener is removed again in OnDestroy.
                _collectButton.onClick.AddListener(OnCollected);
            }

            if (_bountyBoxPrefab == null)
            {
                LogError($"{nameof(_bountyBoxPrefab)} is null!");
            }
            if (_badgePrefab == null)
            {
                LogError($"{nameof(_badgePrefab)} is null!");
            }
            if (_badgeCardPrefab == null)
            {
                LogError($"{nameof(_badgeCardPrefab)} is null!");
            }
            if (_blueprintCardPrefab == null)
            {
                LogError($"{nameof(_blueprintCardPrefab)} is null!");
            }
            if (_weaponCardPrefab == null)
            {
                LogError($"{nameof(_weaponCardPrefab)} is null!");
            }
            if (_animator == null)
            {
                LogError($"{nameof(_animator)} is null!");
            }
            if (_animationLink == null)
            {
                LogError($"{nameof(_animationLink)} is null!");
            }
            if (_bountyBoxLocator == null)
            {
                LogError($"{nameof(_bountyBoxLocator)} is null!");
            }
            if (_weaponLocator == null)
            {
                LogError($"{nameof(_weaponLocator)} is null!");
            }
            if (_cardLocator == null)
            {
                LogError($"{nameof(_cardLocator)} is null!");
            }
            if (_badgeLocator == null)
            {
                LogError($"{nameof(_badgeLocator)} is null!");
            }
            if (_collectButton == null)
            {
                LogError($"{nameof(_collectButton)} is null!");
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            if (_dataService == null)
            {
                LogError($"{nameof(_dataService)} is null!");
            }
            if (_resourceService == null)
            {
                LogError($"{nameof(_resourceService)} is null!");
            }
            if (_visualDataService == null)
            {
                LogError($"{nameof(_visualDataService)} is null!");
            }
            if (_badgeAtlas == null)
            {
                LogError($"{nameof(_badgeAtlas)} is null!");
            }
            if (_bountyOpenContext == null)
            {
                LogError($"{nameof(_bountyOpenContext)} is null!");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_collectButton != null)
            {
                _collectButton.onClick.RemoveListener(OnCollected);
            }

            _dataService = null;
            _resourceService = null;
            _visualDataService = null;
            _badgeAtlas = null;
            _bountyOpenContext = null;
            FTUEService = null;
        }

        protected override void OnMenuActive()
        {
            _openBlueprintBountyComplete = false;

            if (_animator != null)
            {
                _animator.SetTrigger(PlayParam);
            }
            // Spawning the box, setting rarity and re-enabling collect only happen when both the
            // prefab and the locator exist. The reward branch below runs either way.
            if (_bountyBoxPrefab != null && _bountyBoxLocator != null)
            {
                _bountyBox = Instantiate(_bountyBoxPrefab, _bountyBoxLocator);
                _bountyBoxLocator.gameObject.SetActive(true);

                // Blueprint rewards hide the item rarity text. Mods and badges show it and also
                // set ItemRarity in their own branch.
                if (_bountyOpenContext.RewardType == BountyRewardType.PerkBlueprint || _bountyOpenContext.RewardType == BountyRewardType.WeaponBlueprint)
                {
                    _animator.SetBool(DisplayItemRarityTextParam, false);
                }
                else
                {
                    _animator.SetBool(DisplayItemRarityTextParam, true);
                }

                // Rarity enum values are shifted down by one for the animators, so an enum value
                // of 3 becomes 2. The box animator takes it as a float and the view animator as an
                // integer.
                var animatorRarity = ((int)_bountyOpenContext.BoxRarity) - 1;
                _bountyBox.SetFloat(RarityParam, animatorRarity);

                _animator.SetInteger(RarityParam, animatorRarity);
                if (_animationLink != null)
                {
                    _animationLink.Animator[0] = _bountyBox;
                }
                // Re-enables collect, which OnCollected can disable during the FTUE.
                _collectButton.interactable = true;
            }

            // What RewardID names depends on the type: a weapon id for mods, a weapon type id, a
            // perk id or a badge id. Each branch spawns a card into slot 2 and starts its item.
            switch (_bountyOpenContext.RewardType)
            {
                case (BountyRewardType.Mod):
                    SetWeaponMod(_bountyOpenContext.RewardID, _bountyOpenContext.ItemRarity);
                    break;
                case (BountyRewardType.WeaponBlueprint):
                    SetWeaponBlueprint(_bountyOpenContext.RewardID);
                    break;
                case (BountyRewardType.PerkBlueprint):
                    SetPerkBlueprint(_bountyOpenContext.RewardID);
                    break;
                case (BountyRewardType.Badge):
                    SetBadge(_bountyOpenContext.RewardID, _bountyOpenContext.ItemRarity);
                    break;
                default:
                    LogError("Unsupported BountyRewardType: " + _bountyOpenContext.RewardType);
                    break;
            }
        }

        protected override void OnMenuTransitionOut()
        {
            // Removes the item model that was handed over through OnModelLoaded.
            if (_menuAvatarWeapon != null)
            {
                Destroy(_menuAvatarWeapon.gameObject);
            }

            if (_badgeCard != null)
            {
                Destroy(_badgeCard.gameObject);
                _badgeCard = null;
            }
            if (_blueprintCard != null)
            {
                Destroy(_blueprintCard.gameObject);
                _blueprintCard = null;
            }
            if (_weaponCard != null)
            {
                Destroy(_weaponCard.gameObject);
                _weaponCard = null;
            }
            if (_badge != null)
            {
                Destroy(_badge.gameObject);
                _badge = null;
                _badgeModelView = null;
            }

            if (_bountyBox != null)
            {
                Destroy(_bountyBox.gameObject);
                _bountyBox = null;
            }

            // Clears all three animator slots so the link keeps no references to destroyed
            // objects.
            if (_animationLink != null)
            {
                _animationLink.Animator[0] = null;
                _animationLink.Animator[1] = null;
                _animationLink.Animator[2] = null;
            }
        }

        private void SetWeaponMod(int weaponID, BountyRarity rarity)
        {
            if (_weaponCardPrefab != null && _cardLocator != null && _dataService != null)
            {
                // For mods the card shows this weapon, and the model loads the weapon's own visual
                // because isBlueprint is false.
                var weapon = _dataService.GetWeapon(weaponID);

                _animator.SetInteger(ItemRarityParam, (int)rarity - 1);

                _weaponCard = Instantiate(_weaponCardPrefab, _cardLocator);
                _weaponCard.Populate(weapon);

                if (_weaponCard != null)
                {
                    _animationLink.Animator[2] = _weaponCard.Animator;
                }

                LoadWeapon(weapon, false);
            }
        }

        private void SetWeaponBlueprint(int weaponTypeID)
        {
            // Compared with FTUEService.IsActive below. A null service yields null, which never
            // equals true, so no override happens.
            var overrideBlueprintBeforePurchaseComplete = true;

            if (_blueprintCardPrefab != null && _cardLocator != null && _dataService != null)
            {
                var weaponType = _dataService.GetWeaponType(weaponTypeID);
                if (weaponType != null)
                {
                    var blueprintsCollected = _bountyOpenContext.BlueprintsCollected;
                    var blueprintsNeeded = weaponType.BlueprintsNeeded;
                    // While the FTUE is active the counts are forced to 1 of 1. This fills the
                    // slider, marks the blueprint complete and sends Collect to the
                    // blueprint-complete screen.
                    if (FTUEService?.IsActive == overrideBlueprintBeforePurchaseComplete)
                    {
                        blueprintsCollected = 1;
                        blueprintsNeeded = 1;
                    }
                    // Equality must be exact: 4 collected of 5 needed is not complete, while 5 of
                    // 5 is.
                    _openBlueprintBountyComplete = blueprintsCollected == blueprintsNeeded;

                    _blueprintCard = Instantiate(_blueprintCardPrefab, _cardLocator);
                    _blueprintCard.Populate(weaponType, blueprintsCollected, blueprintsNeeded);

                    if (_blueprintCard != null)
                    {
                        _animationLink.Animator[2] = _blueprintCard.Animator;
                    }

                    // The model shown is the type's base weapon. It loads with isBlueprint true,
                    // so the weapon type's blueprint visual is used in place of the weapon's own.
                    var baseWeapon = _dataService.GetBaseWeapon(weaponType.ID);
                    LoadWeapon(baseWeapon, true);
                }
            }
        }

        private void SetPerkBlueprint(int perkID)
        {
            if (_blueprintCardPrefab != null && _cardLocator != null && _dataService != null)
            {
                var perk = _dataService.GetPerk(perkID);

                if (perk != null)
                {
                    var blueprintsCollected = _bountyOpenContext.BlueprintsCollected;
                    var blueprintsNeeded = perk.BlueprintsNeeded;
                    // Perks have no FTUE override, so completion depends only on the cached count.
                    _openBlueprintBountyComplete = blueprintsCollected == blueprintsNeeded;

                    _blueprintCard = Instantiate(_blueprintCardPrefab, _cardLocator);
                    _blueprintCard.Populate(perk, blueprintsCollected, blueprintsNeeded);

                    if (_blueprintCard != null)
                    {
                        _animationLink.Animator[2] = _blueprintCard.Animator;
                    }

                    // The perk model also arrives through OnModelLoaded and is placed under the
                    // weapon locator.
                    LoadPerk(perk);
                }
            }
        }

        private void SetBadge(int badgeID, BountyRarity rarity)
        {
            if (_dataService != null)
            {
                var badge = _dataService.GetBadge(badgeID);
                if (badge != null && _badgePrefab != null && _badgeCardPrefab != null)
                {
                    _animator.SetInteger(ItemRarityParam, (int)rarity - 1);

                    // The same sprite feeds both the flat card and the badge object.
                    var badgeSprite = _badgeAtlas.GetSprite(badge.Asset);

                    _badgeCard = Instantiate(_badgeCardPrefab, _cardLocator);
                    _badgeCard.Populate(badge, badgeSprite, rarity);

                    _animationLink.Animator[2] = _badgeCard.Animator;

                    // Badges need no async load. The badge object goes straight into slot 1, and
                    // its MenuModelView receives drag rotation.
                    _badge = Instantiate(_badgePrefab, _badgeLocator);
                    _badgeModelView = _badge.GetComponent<MenuModelView>();
                    _badge.Populate(badgeSprite, (int)rarity);

                    _animationLink.Animator[1] = _badge.Animator;
                }
                else
                {
                    LogError("Null badge");
                }
            }
        }

        private void LoadWeapon(Weapon weapon, bool isBlueprint)
        {
            if (_visualDataService != null && weapon != null)
            {
                // Blueprint models are looked up by the weapon's type id and other weapons by
                // their own id. A missing type visual means nothing is loaded.
                if (isBlueprint)
                {
                    var weaponTypeVisual = _visualDataService.GetWeaponType(weapon.WeaponTypeID);
                    if (weaponTypeVisual != null)
                    {
                        _visualDataService.LoadWeaponMenuBlueprint(weaponTypeVisual, OnModelLoaded);
                    }
                }
                else
                {
                    var weaponVisual = _visualDataService.GetWeapon(weapon.ID);
                    _visualDataService.LoadWeaponMenu(weaponVisual, OnModelLoaded);
                }
            }
        }

        private void LoadPerk(Perk perk)
        {
            if (_visualDataService != null && perk != null)
            {
                var perkVisual = _visualDataService.GetPerk(perk.ID);
                _visualDataService.LoadPerkBlueprint(perkVisual, OnModelLoaded);
            }
        }

        /// <summary>
        /// The reward is copied into the blueprint-complete context before the signal fires, so
        /// that screen can see which weapon type or perk finished. Without a menu signal there is
        /// no navigation, and only the sound plays.
        /// </summary>
        private void OnCollected()
        {
            if (RequestActiveMenuSignal != null)
            {
                if (_openBlueprintBountyComplete && _blueprintCompleteContext != null && _bountyOpenContext != null)
                {
                    _blueprintCompleteContext.RewardType = _bountyOpenContext.RewardType;
                    _blueprintCompleteContext.RewardID = _bountyOpenContext.RewardID;

                    AudioService.Play(_collectButtonAudioEvent);

                    // During the FTUE the button is disabled so it cannot be pressed again;
                    // OnMenuActive turns it back on.
                    if (FTUEService.Instance.IsActive)
                    {
                        _collectButton.interactable = false;
                    }

                    RequestActiveMenuSignal.Fire(ScreenTransitionType.Pop, ScreenId.BlueprintComplete);
                }
                else
                {
                    RequestActiveMenuSignal.Fire(ScreenTransitionType.Pop, ScreenId.Back);
                }
            }
            AudioService.Play(_collectButtonAudioEvent);
        }

        private void OnModelLoaded(MenuAvatarWeapon menuAvatarWeapon, bool isFullyLoaded)
        {
            // A load can finish after the menu is hidden or report partial progress, and only a
            // full load while visible is shown.
            if (_isVisible && isFullyLoaded)
            {
                _menuAvatarWeapon = menuAvatarWeapon;

                if (_menuAvatarWeapon != null && _weaponLocator != null)
                {
                    if (_menuAvatarWeapon.Transform != null)
                    {
                        // Passing false places the model by its local values under the locator,
                        // not by its previous world pose.
                        _menuAvatarWeapon.Transform.SetParent(_weaponLocator, false);
                        _menuAvatarWeapon.Transform.Reset();
                    }
                    else
                    {
                        _logger.LogError($"{nameof(_menuAvatarWeapon)}.Transform is null.");
                    }

                    _menuAvatarWeapon.ShowAutoScaleToBounds(_boundsCollider);

                    if (_animationLink != null)
                    {
                        _animationLink.Animator[1] = _menuAvatarWeapon.Animator;
                    }
                }

                // Each full load while the FTUE is active completes one FTUE step.
                if (FTUEService != null && FTUEService.IsActive)
                {
                    FTUEService.CompleteStep();
                }
            }
        }

        /// <summary>
        /// Both rotation targets are tried, and whichever exists receives the start position: the
        /// weapon model for mods and blueprints, the badge view for badges.
        /// </summary>
        public override void OnBeginDrag(PointerEventData eventData)
        {
            _dragging = true;

            if (_menuAvatarWeapon != null)
            {
                _menuAvatarWeapon.BeginVisualRotation(eventData.position);
            }
            if (_badgeModelView != null)
            {
                _badgeModelView.BeginVisualRotation(eventData.position);
            }
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (_dragging)
            {
                if (_menuAvatarWeapon != null)
                {
                    _menuAvatarWeapon.DragVisualRotation(eventData.position);
                }
                if (_badgeModelView != null)
                {
                    _badgeModelView.DragVisualRotation(eventData.position);
                }
            }
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            if (_dragging)
            {
                if (_menuAvatarWeapon != null)
                {
                    _menuAvatarWeapon.EndVisalRotation();
                }
                if (_badgeModelView != null)
                {
                    _badgeModelView.EndVisalRotation();
                }
            }
            // Cleared unconditionally, so an end event without a matching begin still leaves the
            // flag false.
            _dragging = false;
        }

        /// <summary>
        /// ISelectionEntry members with no effect here, because the view neither forwards scroll
        /// drags nor changes its maximized state.
        /// </summary>
        public void HookScrollDrag(System.Action<PointerEventData> cacheOnBeginDrag, System.Action<PointerEventData> cacheOnDrag, System.Action<PointerEventData> cacheOnEndDrag)
        {
        }

        public void SetMaximized(bool maximized)
        {
        }

        public void ForceMaximized()
        {
            // N/A
        }
    }
}
