/*
 * Drives the armory screen that lists weapon families or perks, shows the chosen one's details and
 * 3D model, and equips it. Initialize builds level-sorted type arrays. OnMenuTransitionIn fills
 * the list from ArmoryContext.SelectionType and SelectionID, and picking an entry refreshes the
 * detail panel and starts an async model load guarded by a shared routine counter. Equipping
 * changes the loadout or profile perk locally first, keeps the previous ID as a pending-call
 * marker, and rolls back if the server reports failure. Sprites and models are handed back to the
 * visual data service on transition out and deactivation, with per-entry blueprint flags choosing
 * the matching release call.
 */
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.Audio;
using Source.Core.Caches;
using Source.Core.FTUE;
using Source.Core.ResourceServices;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses.User;
using Source.Game.Atlases;
using Source.Game.Data;
using Source.Game.Settings;
using Source.Game.UI.Signals;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Armory
{
    /// <summary>
    /// Implements IDisposable only to unregister the FTUE step handler that Initialize registers;
    /// the rest of the teardown happens in OnDestroy.
    /// </summary>
    public sealed class ArmoryWeaponMenu : MenuView, IDisposable
    {
        #region Constants

        /// <summary>
        /// Filled by string.Format in PopulateLockedRank; for example, level 12 gives LEVEL 12
        /// REQUIRED.
        /// </summary>
        private const string LevelRequiredText = "LEVEL {0} REQUIRED";
        /// <summary>
        /// Filled by string.Format in PopulateLockedBlueprints; for example, 3 collected of 5
        /// needed gives 3/5 BLUEPRINTS.
        /// </summary>
        private const string BlueprintsText = "{0}/{1} BLUEPRINTS";
        /// <summary>
        /// Header titles that SetHeaderText picks from the current selection type.
        /// </summary>
        private const string PrimaryHeaderText = "PRIMARY";
        private const string SecondaryHeaderText = "SECONDARY";
        private const string PerkHeaderText = "ULTIMATE";


        #endregion // Constants

        #region Fields

        /// <summary>
        /// Animator parameter hashes are computed once and shared by every animator in this class,
        /// which avoids string lookups on each SetBool or SetTrigger call.
        /// </summary>
        private static readonly int ShowParam = Animator.StringToHash("Show");
        private static readonly int SwapParam = Animator.StringToHash("Swap");
        private static readonly int ViewModeParam = Animator.StringToHash("ViewMode");

        /// <summary>
        /// Holds the spawned list entries. It is cleared in OnMenuDeactivated only after every
        /// entry's sprite has been released.
        /// </summary>
        private MaximizableList<ArmoryWeaponEntry> _list;
        /// <summary>
        /// Weapon types are sorted by ascending LevelID in Initialize, so list entries appear in
        /// unlock order.
        /// </summary>
        private WeaponType[] _sortedWeaponTypes;
        private Perk[] _sortedPerkTypes;
        /// <summary>
        /// True between OnMenuActive and OnMenuTransitionOut. It gates the Swap animation triggers
        /// and all drag rotation.
        /// </summary>
        private bool _isMenuActive;
        /// <summary>
        /// Non-zero while an equip request is in flight. It holds the weapon or perk ID to restore
        /// if the server rejects the change, and both response handlers reset it to zero.
        /// </summary>
        private int _rollbackLoadoutID;
        /// <summary>
        /// ID of the weapon or perk shown in the detail panel; the equip and edit-mod actions act
        /// on this value.
        /// </summary>
        private int _selectedID;
        private bool _dragging;

        /// <summary>
        /// Visual data of the selected weapon. ReleaseWeapon reads it to find what to release, so
        /// it may be replaced only after the old model has been released.
        /// </summary>
        private WeaponVisualData _weaponVisualData;
        private MenuAvatarWeapon _weaponModel;
        /// <summary>
        /// Records whether the current model came from the blueprint loader, so that the release
        /// call matches the load call.
        /// </summary>
        private bool _isModelBlueprint;

        private PerkVisualData _perkVisualData;
        private MenuAvatarWeapon _perkModel;

        private bool _isExpandedView;
        /// <summary>
        /// Static, so every instance of this menu shares one counter. Each load takes a new value
        /// and each weapon release increments it; a load callback whose captured value no longer
        /// matches is stale, and its asset is released.
        /// </summary>
        private static int _loadRoutineID;
        /// <summary>
        /// Outline sprite received by OnWeaponInventoryAssetLoaded, kept so that ReleaseWeapon can
        /// return it.
        /// </summary>
        private Sprite _outlineSprite;
        /// <summary>
        /// Maps each spawned entry to whether its image was loaded as a blueprint outline (true) or
        /// a card sprite (false). That value decides the release call in OnMenuDeactivated.
        /// </summary>
        private Dictionary<ArmoryWeaponEntry, bool> _blueprintTable;

        #endregion // Fields

        #region Animators

        /// <summary>
        /// Animators are driven with the Show bool to bring panels in and out. The weapon locator
        /// animator uses ViewMode for the expanded view.
        /// </summary>
        [Header("Animators")]
        [SerializeField] private Animator _rootAnimator;
        [SerializeField] private Animator _headerAnimator;
        [SerializeField] private Animator _infoAnimator;
        [SerializeField] private Animator _statsAnimator;
        [SerializeField] private Animator _scrollListAnimator;
        [SerializeField] private Animator _equipAnimator;
        [SerializeField] private Animator _descriptionAnimator;
        [SerializeField] private Animator _expandButtonAnimator;
        [SerializeField] private Animator _weaponLocatorAnimator;

        #endregion // Animators

        #region Exposed Fields

        /// <summary>
        /// Supplies the armory reset delays and times and the level-locked tint that are applied to
        /// loaded models.
        /// </summary>
        [Header("Settings")]
        [SerializeField] private GameSettings _gameSettings;

        /// <summary>
        /// List entries are spawned under _listRoot. After the list is built, _scrollSnap centres
        /// the entry that belongs to the selection.
        /// </summary>
        [Header("Selection List")]
        [SerializeField] private Transform _listRoot;
        [SerializeField] private ScrollSnap _scrollSnap;
        [SerializeField] private EquipButton _equipButton;
        [SerializeField] private AudioEvent _equipAudioEvent;

        /// <summary>
        /// The family name switches between these two colours depending on whether the selection is
        /// unlocked.
        /// </summary>
        [Header("Header")]
        [SerializeField] private TMP_Text _weaponFamilyName;
        [SerializeField] private Color _weaponNameColorUnlocked;
        [SerializeField] private Color _weaponNameColorLocked;
        [SerializeField] private WeaponXPView _xpView;
        [SerializeField] private TMP_Text _headerText;

        /// <summary>
        /// _weaponLocator is the parent of the loaded model, and _weaponBounds gives the
        /// world-space box that the model is scaled to fit.
        /// </summary>
        [Header("Model/Locked Icon")]
        [SerializeField] private GameObject _lockedLayout;
        [SerializeField] private Transform _weaponLocator;
        [SerializeField] private BoxCollider _weaponBounds;

        [Header("Additional Stats Area")]
        [SerializeField] private WeaponStatsView _statsView;
        [SerializeField] private TMP_Text _descriptionText;

        /// <summary>
        /// Shown only when the selection is unlocked. _inventoryItems receive per-rarity counts and
        /// _weaponInventoryIcons receive the family outline sprite.
        /// </summary>
        [Header("Unlocked Info")]
        [SerializeField] private GameObject _unlockedLayout;
        [SerializeField] private GameObject _weaponFooterLayout;
        [SerializeField] private PressedButton _editModButton;
        [SerializeField] private PressedButton _expandButton;
        [SerializeField] private WeaponCard _weaponCard;
        [SerializeField] private CardView _cardView;
        [SerializeField] private TMP_Text[] _inventoryItems;
        [SerializeField] private Image[] _weaponInventoryIcons;
        [SerializeField] private AudioEvent _modButtonPressedAudioEvent;
        [SerializeField] private GameObject _modAlertLayout;

        /// <summary>
        /// Shown when a selection has passed the level gate but still lacks blueprints; the slider
        /// shows collected divided by needed.
        /// </summary>
        [Header("Blueprint Locked Info")]
        [SerializeField] private GameObject _blueprintLockedLayout;
        [SerializeField] private Slider _blueprintLockedSlider;
        [SerializeField] private TMP_Text _blueprintLockedText;

        /// <summary>
        /// Shown when the player's level is below the required level; the icon comes from the rank
        /// atlas for that level.
        /// </summary>
        [Header("Rank Locked Info")]
        [SerializeField] private GameObject _rankLockedLayout;
        [SerializeField] private Image _rankLockedIcon;
        [SerializeField] private TMP_Text _rankLockedText;

        /// <summary>
        /// OnFTUEStepChanged switches vertical scrolling on this rect off during certain FTUE
        /// steps.
        /// </summary>
        [SerializeField] private SYBEVANScrollRect _scrollRect;

        #endregion // Exposed Fields

        #region Injected Properties

        /// <summary>
        /// Injected services. After OnDestroy most of these are null, so handlers that use them
        /// must not run after destruction.
        /// </summary>
        [Inject] private IPlayerCache PlayerCache { get; set; }
        [Inject] private IDataService DataService { get; set; }
        [Inject] private ArmoryWeaponEntryFactory EntryFactory { get; set; }
        [Inject] private IVisualDataService VisualDataService { get; set; }
        [Inject] private IResourceService ResourceService { get; set; }
        [Inject] private IRankAtlas RankAtlas { get; set; }
        [Inject] private ArmoryContext ArmoryContext { get; set; }
        [Inject] private IClientAPIService ApiService { get; set; }
        [Inject] private IAudioService AudioService { get; set; }
        [Inject] private AlertService AlertService { get; set; }
        [Inject] private FTUEService FTUEService { get; set; }
        [Inject] private FTUEStepChangedSignal FTUEStepChangedSignal { get; set; }

        #endregion // Injected Properties

        #region Unity Events

        /// <summary>
        /// Hooks the PointerDown events of the three buttons and creates the blueprint table.
        /// OnDestroy removes the same handlers.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (_editModButton != null)
            {
                _editModButton.PointerDown += OnEditModPressed;
            }

            if(_expandButton != null)
            {
                _expandButton.PointerDown += OnExpandPressed;
            }

            if (_equipButton != null)
            {
                _equipButton.PointerDown += OnEquipPressed;
            }

            // CreateListEntry writes into this table and OnMenuDeactivated clears it, so it must
            // exist before the first list is built.
            _blueprintTable = new Dictionary<ArmoryWeaponEntry, bool>();
        }


        #endregion // Unity Events

        #region MenuView Implementation

        /// <summary>
        /// Builds the entry list and uses its MaximizeToggled event as the selection callback. It
        /// also registers for FTUE step changes, which Dispose unregisters.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            _list = new MaximizableList<ArmoryWeaponEntry>(_logger, _listRoot, EntryFactory);
            _list.MaximizeToggled += OnEntrySelected;
            FTUEStepChangedSignal.Register(OnFTUEStepChanged);

            _sortedWeaponTypes = DataService.WeaponTypes.ToArray();
            // Comparing by subtraction sorts in ascending LevelID order; for levels 3 and 7 the
            // comparison returns -4, so the level 3 type comes first. Array.Sort is unstable, so
            // types with equal levels have no guaranteed order.
            Array.Sort(_sortedWeaponTypes, (a, b) => a.LevelID - b.LevelID);

            _sortedPerkTypes = DataService.Perks.ToArray();
            Array.Sort(_sortedPerkTypes, (a, b) => a.LevelID - b.LevelID);
        }

        /// <summary>
        /// Runs when the screen comes in. It completes an FTUE step if FTUE is active, shows the
        /// panels and sets the header, then builds the list for the current selection type and
        /// starts listening for alerts.
        /// </summary>
        protected override void OnMenuTransitionIn(object menuContext)
        {
            // Compared with a bool? from the null-conditional call, so a missing FTUE service
            // gives false instead of throwing.
            var completeFTUEStep = true;

            base.OnMenuTransitionIn(menuContext);

            if (FTUEService?.IsActive == completeFTUEStep)
            {
                FTUEService.CompleteStep();
            }

            if (_rootAnimator != null)
            {
                _rootAnimator.SetBool(ShowParam, true);
            }

            if (_expandButtonAnimator != null)
            {
                _expandButtonAnimator.SetBool(ShowParam, true);
            }

            if (_scrollListAnimator != null)
            {
                _scrollListAnimator.SetBool(ShowParam, true);
            }

            if (_headerAnimator != null)
            {
                _headerAnimator.SetBool(ShowParam, true);
            }

            if (_equipAnimator != null)
            {
                _equipAnimator.SetBool(ShowParam, true);
            }

            if (_weaponLocatorAnimator != null)
            {
                // The screen always opens in the non-expanded view mode; transition out resets
                // _isExpandedView to match.
                _weaponLocatorAnimator.SetBool(ViewModeParam, false);
            }
            if (_editModButton != null)
            {
                // The edit-mod button applies to weapons only, so it is hidden for perk
                // selections.
                _editModButton.gameObject.SetActive(ArmoryContext.SelectionType != ArmorySelectionType.Perk);
            }

            SetHeaderText(ArmoryContext.SelectionType);

            switch (ArmoryContext.SelectionType)
            {
                case ArmorySelectionType.PrimaryWeapon:
                case ArmorySelectionType.SecondaryWeapon:
                    if (FTUEService?.IsActive == completeFTUEStep)
                    {
                        // While FTUE is active, the list is built around weapon ID 2 instead of
                        // the context's SelectionID.
                        PopulateWeaponLayout(2);
                    }
                    else
                    {
                        PopulateWeaponLayout(ArmoryContext.SelectionID);
                    }
                    break;

                case ArmorySelectionType.Perk:
                    PopulatePerkLayout(ArmoryContext.SelectionID);
                    break;

                default:
                    // An unknown selection type leaves the list empty, but the alert handlers
                    // below are still subscribed.
                    LogError("Unsupported WeaponPerkSelectionContext: " + ArmoryContext.SelectionType);
                    break;
            }

            // Subscribed on each transition in and removed in OnMenuTransitionOut, so each visit
            // attaches the handlers once.
            AlertService.AlertAdded += OnAlertAddedOrRemoved;
            AlertService.AlertRemoved += OnAlertAddedOrRemoved;
        }

        protected override void OnMenuActive()
        {
            base.OnMenuActive();

            // Set only after the transition finishes. Selections made during the transition
            // therefore skip the Swap triggers, and drags are ignored.
            _isMenuActive = true;

        }
        /// <summary>
        /// Hides every panel, resets the expanded flag, drops the alert subscriptions and releases
        /// the 3D model for the current selection type. List entry sprites stay loaded until
        /// OnMenuDeactivated.
        /// </summary>
        protected override void OnMenuTransitionOut()
        {
            base.OnMenuTransitionOut();

            _isMenuActive = false;
            _isExpandedView = false;

            AlertService.AlertAdded -= OnAlertAddedOrRemoved;
            AlertService.AlertRemoved -= OnAlertAddedOrRemoved;

            if (_rootAnimator != null)
            {
                _rootAnimator.SetBool(ShowParam, false);
            }

            if (_expandButtonAnimator != null)
            {
                _expandButtonAnimator.SetBool(ShowParam, false);
            }

            if (_headerAnimator != null)
            {
                _headerAnimator.SetBool(ShowParam, false);
            }

            if (_infoAnimator != null)
            {
                _infoAnimator.SetBool(ShowParam, false);
            }

            if (_statsAnimator != null)
            {
                _statsAnimator.SetBool(ShowParam, false);
            }

            if (_scrollListAnimator != null)
            {
                _scrollListAnimator.SetBool(ShowParam, false);
            }

            if (_equipAnimator != null)
            {
                _equipAnimator.SetBool(ShowParam, false);
            }

            if (_descriptionAnimator != null)
            {
                _descriptionAnimator.SetBool(ShowParam, false);
            }

            if (_weaponLocatorAnimator != null)
            {
                _weaponLocatorAnimator.SetBool(ViewModeParam, false);
            }

            // The release call is chosen from the selection type at this moment. If SelectionType
            // changed since transition in, the other model field would be the one released.
            switch (ArmoryContext.SelectionType)
            {
                case ArmorySelectionType.PrimaryWeapon:
                case ArmorySelectionType.SecondaryWeapon:
                    ReleaseWeapon();
                    break;

                case ArmorySelectionType.Perk:
                    ReleasePerk();
                    break;
            }
        }

        /// <summary>
        /// Returns every list entry's sprite before the table and list are cleared. The release
        /// helpers look each entry up in _blueprintTable, so clearing the table first would report
        /// every entry as untracked.
        /// </summary>
        protected override void OnMenuDeactivated()
        {
            base.OnMenuDeactivated();

            switch (ArmoryContext.SelectionType)
            {
                case ArmorySelectionType.PrimaryWeapon:
                case ArmorySelectionType.SecondaryWeapon:
                    for (int i = 0; i < _list.Count; i++)
                    {
                        ReleaseWeaponListEntry(_list[i]);
                    }
                    break;

                case ArmorySelectionType.Perk:
                    for(int i = 0; i < _list.Count; i++)
                    {
                        ReleasePerkListEntry(_list[i]);
                    }
                    break;
            }

            _blueprintTable.Clear();

            _list.Clear();
        }

        /// <summary>
        /// Removes the Awake and alert subscriptions, then drops references to injected services.
        /// _list is used here without a null check, so Initialize must have run before destruction.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_editModButton != null)
            {
                _editModButton.PointerDown -= OnEditModPressed;
            }

            if(_expandButton != null)
            {
                _expandButton.PointerDown -= OnExpandPressed;
            }

            if (_equipButton != null)
            {
                _equipButton.PointerDown -= OnEquipPressed;
            }

            if(AlertService != null)
            {
                AlertService.AlertAdded -= OnAlertAddedOrRemoved;
                AlertService.AlertRemoved -= OnAlertAddedOrRemoved;
            }

            _list.MaximizeToggled -= OnEntrySelected;

            PlayerCache = null;
            DataService = null;
            EntryFactory = null;
            VisualDataService = null;
            ResourceService = null;
            RankAtlas = null;
            ArmoryContext = null;
            ApiService = null;
            AudioService = null;
        }

        /// <summary>
        /// Unregisters the FTUE handler added in Initialize. The signal reference is set to null
        /// afterwards, so this may run at most once.
        /// </summary>
        public void Dispose()
        {
            FTUEStepChangedSignal.UnRegister(OnFTUEStepChanged);
            FTUEStepChangedSignal = null;
        }


        #endregion // MenuView Implementation

        #region Private Methods

        /// <summary>
        /// Builds one entry for each weapon family on the same primary or secondary side as the
        /// given weapon, in level order. It then shows the given weapon in the detail panel and
        /// snaps the list to that family's entry.
        /// </summary>
        private void PopulateWeaponLayout(int weaponID)
        {
            var selectedWeapon = DataService.GetWeapon(weaponID);
            ArmoryWeaponEntry selectedEntry = null;

            for (var i = 0; i < _sortedWeaponTypes.Length; i++)
            {
                var weaponType = _sortedWeaponTypes[i];

                // Families on the other side are skipped; for a primary selection, only primary
                // families are listed.
                if (weaponType.IsPrimary == selectedWeapon.WeaponType.IsPrimary)
                {
                    // Each entry is created against the selected weapon, which CreateListEntry
                    // uses to decide which specific weapon of each family to show.
                    var weapon = CreateListEntry(selectedWeapon, weaponType);
                    var isWeaponEquipped = selectedWeapon.WeaponType.ID == weaponType.ID;

                    if (isWeaponEquipped)
                    {
                        selectedEntry = weapon;
                    }
                }
            }

            // The warpIn argument is the selected weapon's IsPrimary flag, so the warp-in
            // animation is requested only for primary selections.
            PopulateSelectedWeapon(selectedWeapon.ID, selectedWeapon.WeaponType.IsPrimary);

            if (_scrollSnap != null && selectedEntry != null)
            {
                // Snaps only when an entry for the selected weapon's family was created.
                _scrollSnap.SnapTo(selectedEntry.Transform);
            }
        }

        /// <summary>
        /// Refreshes the detail panel for one weapon. It releases the previous model, computes the
        /// lock state, sets layouts and animators, and fills the header, equip button, and stats or
        /// lock info. Then it starts loading the outline sprite and the model. A weapon with
        /// WeaponTypeID 0 is treated as not found.
        /// </summary>
        private void PopulateSelectedWeapon(int weaponID, bool warpIn = false)
        {
            var boolCheck = true;
            var weapon = DataService.GetWeapon(weaponID);
            if (weapon == null || weapon.WeaponTypeID == 0)
            {
                LogError("Could not find weapon: " + weaponID);
                return;
            }

            // The release must come before _weaponVisualData is replaced, because ReleaseWeapon
            // finds the old model's data through that field.
            ReleaseWeapon();
            _selectedID = weaponID;
            _weaponVisualData = VisualDataService.GetWeapon(weapon.ID);
            var weaponType = DataService.GetWeaponType(weapon.WeaponTypeID);
            var weaponTypeVisual = VisualDataService.GetWeaponType(weapon.WeaponTypeID);
            var playerWeaponType = PlayerCache.GetWeaponType(weapon.WeaponTypeID);

            // These five flags drive every layout choice below; GetUnlockFlags shows how they
            // combine.
            GetUnlockFlags(weaponType, playerWeaponType,
                out int levelRequired, out bool isOwned, out bool isLevelLocked, out bool isBlueprintLocked, out bool isUnlocked);

            if (_unlockedLayout != null && _weaponFooterLayout != null)
            {
                _unlockedLayout.SetActive(isUnlocked);
                _weaponFooterLayout.SetActive(true);
            }

            if (_lockedLayout != null)
            {
                // The locked icon layout and the rank layout both follow level locking, so a
                // weapon that is only blueprint locked shows neither.
                _lockedLayout.SetActive(!isUnlocked && isLevelLocked);
            }

            if (_rankLockedLayout != null)
            {
                _rankLockedLayout.SetActive(!isUnlocked && isLevelLocked);
            }

            if (_blueprintLockedLayout != null)
            {
                // Blueprint info appears only once the level gate is passed, so a weapon that is
                // both level and blueprint locked shows the rank info instead.
                _blueprintLockedLayout.SetActive(!isUnlocked && !isLevelLocked && isBlueprintLocked);
            }

            if (_infoAnimator != null && _headerAnimator != null)
            {
                _infoAnimator.SetBool(ShowParam, true);

                // The Swap triggers replay the panel transition only when the menu is already
                // active; during the first build the Show bools alone animate the panels in.
                if (_isMenuActive)
                {
                    _infoAnimator.SetTrigger(SwapParam);
                    _headerAnimator.SetTrigger(SwapParam);
                }
            }

            if (_statsAnimator != null && _descriptionAnimator != null)
            {
                _statsAnimator.SetBool(ShowParam, isUnlocked);
                _descriptionAnimator.SetBool(ShowParam, false);
            }

            if (_weaponFamilyName != null)
            {
                _weaponFamilyName.color = isUnlocked ? _weaponNameColorUnlocked : _weaponNameColorLocked;
            }

            if (_xpView != null)
            {
                _xpView.gameObject.SetActive(isUnlocked);
            }

            if (_equipButton != null)
            {
                var loadout = ArmoryContext.Loadout;
                // A weapon counts as equipped if it sits in either loadout slot, so from here it
                // cannot be equipped into the other slot.
                var isEquipped = loadout.PrimaryID == weaponID || loadout.SecondaryID == weaponID;

                // During FTUE the equipped state is overridden. On the select step it comes from
                // IsModOfBountyUnlockedWeapon, and on the equip step it is forced to false, which
                // leaves the button enabled for unlocked weapons.
                if (FTUEService?.IsActive == boolCheck)
                {
                    if (FTUEService.CurrentStepIndex == FTUEStepIndex.SelectNewlyUnlockedWeaponStep)
                    {
                        isEquipped = !FTUEService.IsModOfBountyUnlockedWeapon(weaponID);
                    }
                    else if (FTUEService.CurrentStepIndex == FTUEStepIndex.EquipNewlyUnlockedWeaponStep)
                    {
                        isEquipped = false;
                    }
                }

                _equipButton.SetEquipped(isEquipped);
                // Equipping is allowed only for an unlocked weapon that is not already equipped.
                _equipButton.interactable = isUnlocked && !isEquipped;
            }

            if (_weaponFamilyName != null)
            {
                _weaponFamilyName.text = weapon.WeaponType.Name;
            }

            // At most one of the three info paths runs, checked in the order unlocked, level
            // locked, blueprint locked.
            if (isUnlocked)
            {
                if (_weaponCard != null)
                {
                    _weaponCard.SetWeapon(weapon);
                }

                PopulateUnlockedWeaponLayout(weapon, playerWeaponType);
            }
            else if (isLevelLocked)
            {
                PopulateLockedRank(levelRequired);
            }
            else if (isBlueprintLocked)
            {
                // A player with no record for this family counts as having collected zero
                // blueprints.
                var blueprints = playerWeaponType != null ? playerWeaponType.BluePrintsCollected : 0;
                var numBlueprints = weaponType.BlueprintsNeeded;

                PopulateLockedBlueprints(blueprints, numBlueprints, levelRequired);
            }

            if (isUnlocked)
            {
                // The outline loads only for unlocked weapons; its callback stores the sprite that
                // ReleaseWeapon later returns.
                VisualDataService.LoadWeaponOutline(weaponTypeVisual, OnWeaponInventoryAssetLoaded);
            }

            if (_descriptionText != null)
            {
                _descriptionText.text = weaponType.Description;
            }

            // Started last, so the model request uses the _weaponVisualData assigned above.
            LoadWeaponModel(isOwned, isBlueprintLocked, isLevelLocked, warpIn);
            UpdateWeaponModAlert();
        }

        /// <summary>
        /// Fills the per-rarity count text, the stats view and the XP bar. playerWeaponType is used
        /// for XP without a null check. This holds because both ways to be unlocked in
        /// GetUnlockFlags require a non-null record.
        /// </summary>
        private void PopulateUnlockedWeaponLayout(Weapon weapon, PlayerWeaponType playerWeaponType)
        {
            var inventory = PlayerCache.GetPlayerWeaponTotals(weapon.WeaponTypeID);
            // Shows up to one item per text slot, capped by the inventory count minus one. The text
            // at slot i comes from inventory entry i + 1 after sorting by rarity, so entry 0 is
            // never shown.
            var numInventoryItems = Mathf.Min(inventory.Count - 1, _inventoryItems.Length);

            // Sorted in ascending RarityID order after the count is taken. For example, 4 rarity
            // entries and 5 text slots give min(3, 5) = 3, which fills slots 0 to 2 from entries 1
            // to 3.
            inventory.Sort(delegate (PlayerWeaponRarityData x, PlayerWeaponRarityData y)
            {
                return x.RarityID.CompareTo(y.RarityID);
            });

            for (int i = 0; i < numInventoryItems; i++)
            {
                var inventoryItem = _inventoryItems[i];
                var inventoryValue = inventory[i + 1];

                if (inventoryItem != null)
                {
                    // Shown as count over maximum mods, for example 2/5.
                    inventoryItem.text = inventoryValue.Count + "/" + inventoryValue.MaxNumberOfMods;
                }
            }


            if (_statsView != null)
            {
                _statsView.SetWeapon(weapon);
            }

            if (_xpView != null)
            {
                _xpView.Init(weapon.WeaponType);
                _xpView.SetXP(playerWeaponType.LevelID, playerWeaponType.XP);
                _xpView.Tween(true);
            }
        }

        /// <summary>
        /// Requests the model in blueprint or regular form and tags the request with a fresh
        /// routine ID. For example, selecting weapon A takes ID 7. Selecting B then releases (8)
        /// and loads (9), so when A's callback arrives carrying 7 it no longer matches and its
        /// asset is released.
        /// </summary>
        private void LoadWeaponModel(bool isOwned, bool isBlueprintLocked, bool isLevelLocked, bool warpIn)
        {
            var loadRoutineID = ++_loadRoutineID;

            // This is the same blueprint condition that list entries and _blueprintTable use, so
            // the model and the entry image share the same form.
            if (!isOwned && !isLevelLocked && isBlueprintLocked)
            {
                //  load a blueprint version of the weapon
                var weapon = DataService.GetWeapon(_weaponVisualData.ID);
                var weaponTypeData = VisualDataService.GetWeaponType(weapon.WeaponTypeID);

                if (weaponTypeData != null)
                {
                    // Set before the async call, so that ReleaseWeapon uses the release method
                    // that fits the model about to arrive.
                    _isModelBlueprint = true;
                    VisualDataService.LoadWeaponMenuBlueprint(weaponTypeData, delegate (MenuAvatarWeapon asset, bool fullyLoaded)
                    {
                        // The lambda reads _weaponVisualData when it runs, not when the request
                        // was made.
                        OnWeaponModelLoaded(loadRoutineID, asset, fullyLoaded, isOwned, isLevelLocked, warpIn, _weaponVisualData);
                    });
                }
                else
                {
                    LogError("Could not find weapon type data for weapon id " + weapon.ID);
                }
            }
            else
            {
                //  load a regular weapon
                _isModelBlueprint = false;

                VisualDataService.LoadWeaponMenu(_weaponVisualData, delegate (MenuAvatarWeapon asset, bool fullyLoaded)
                {
                    OnWeaponModelLoaded(loadRoutineID, asset, fullyLoaded, isOwned, isLevelLocked, warpIn, _weaponVisualData);
                });
            }
        }

        /// <summary>
        /// Returns the current model, the card contents and the outline sprite to their sources. It
        /// then increments the routine counter, so any model still loading is discarded when it
        /// arrives.
        /// </summary>
        private void ReleaseWeapon()
        {
            if (_weaponModel != null)
            {
                if (_isModelBlueprint)
                {
                    var weapon = DataService.GetWeapon(_weaponVisualData.ID);
                    var weaponType = VisualDataService.GetWeaponType(weapon.WeaponTypeID);

                    VisualDataService.ReleaseWeaponMenuBlueprint(weaponType, _weaponModel);
                }
                else
                {
                    VisualDataService.ReleaseWeaponMenu(_weaponVisualData, _weaponModel);
                }

                _weaponModel = null;
            }

            if (_weaponCard != null)
            {
                _weaponCard.ClearWeapon();
            }

            if (_outlineSprite != null)
            {
                var weapon = DataService.GetWeapon(_weaponVisualData.ID);
                var weaponType = VisualDataService.GetWeaponType(weapon.WeaponTypeID);
                VisualDataService.ReleaseWeaponOutline(weaponType, _outlineSprite);
                _outlineSprite = null;
            }

            // Incremented even when nothing was loaded, so callbacks still pending from earlier
            // requests become stale.
            _loadRoutineID++;
        }

        /// <summary>
        /// Returns an entry's sprite through the call that matches how CreateListEntry loaded it.
        /// Entries missing from _blueprintTable are logged and left alone.
        /// </summary>
        private void ReleaseWeaponListEntry(ArmoryWeaponEntry entry)
        {
            if (_blueprintTable.ContainsKey(entry))
            {
                if(_blueprintTable[entry])
                {
                    var weapon = DataService.GetWeapon(entry.ID);
                    var weaponType = VisualDataService.GetWeaponType(weapon.WeaponTypeID);
                    VisualDataService.ReleaseWeaponBlueprintOutline(weaponType, entry.Sprite);
                }
                else
                {
                    var weaponVisual = VisualDataService.GetWeapon(entry.ID);
                    VisualDataService.ReleaseWeaponCardSprite(weaponVisual, entry.Sprite);
                }
            }
            else
            {
                _logger.LogError("Untracked entry: " + entry.ID);
            }
        }
        /// <summary>
        /// Perk counterpart of ReleaseWeaponListEntry. Entries whose sprite is still null are
        /// skipped rather than released.
        /// </summary>
        private void ReleasePerkListEntry(ArmoryWeaponEntry entry)
        {
            if (_blueprintTable.ContainsKey(entry))
            {
                var perkData = VisualDataService.GetPerk(entry.ID);
                if (_blueprintTable[entry])
                {
                    if (entry.Sprite != null)
                    {
                        VisualDataService.ReleasePerkBlueprintOutline(perkData, entry.Sprite);
                    }
                }
                else
                {
                    if (entry.Sprite != null)
                    {
                        VisualDataService.ReleasePerkCardSprite(perkData, entry.Sprite);
                    }
                }
            }
            else
            {
                _logger.LogError("Untracked entry: " + entry.ID);
            }
        }

        /// <summary>
        /// Spawns and fills one list entry for a weapon family. It picks which weapon of the family
        /// to represent, computes the lock flags, records the blueprint flag, works out the loadout
        /// and alert markers, and requests the entry image asynchronously. The entry's ID is the
        /// specific weapon ID, not the family ID.
        /// </summary>
        private ArmoryWeaponEntry CreateListEntry(Weapon equippedWeapon, WeaponType entryWeaponType)
        {
            var boolCheck = true;
            var weapon = GetWeaponSelectionMod(entryWeaponType.ID, equippedWeapon);
            // True when GetWeaponSelectionMod handed back the selected weapon itself, which is the
            // case for the selected weapon's own family.
            var isEntryEquipped = equippedWeapon == weapon;
            var entry = _list.Spawn();

            var playerWeaponType = PlayerCache.GetWeaponType(entryWeaponType.ID);
            GetUnlockFlags(entryWeaponType, playerWeaponType, out int levelRequired, out bool isOwned, out bool isLevelLocked,
                out bool isBlueprintLocked, out bool isUnlocked);

            // Recorded for every spawned entry, even when the visual data lookup below fails, so
            // that OnMenuDeactivated finds it.
            _blueprintTable[entry] = !isOwned && !isLevelLocked && isBlueprintLocked;

            var loadout = ArmoryContext.Loadout;
            var isLoadoutWeapon = loadout.PrimaryID == weapon.ID || loadout.SecondaryID == weapon.ID;
            // A family is flagged if it has its own alert or if any of its weapons has one.
            var isAlerted = AlertService.HasAlert(AlertType.WeaponType, entryWeaponType.ID)
                || AlertService.HasWeaponAlertForWeaponType(entryWeaponType.ID);

            // While FTUE is active, weapon type 2 is always drawn as a loadout weapon, and type 6
            // as outside the loadout and alerted, whatever the real loadout is.
            if (FTUEService?.IsActive == boolCheck)
            {
                if (weapon.WeaponTypeID == 2)
                {
                    isLoadoutWeapon = true;
                }
                else if (weapon.WeaponTypeID == 6)
                {
                    isLoadoutWeapon = false;
                    isAlerted = true;
                }
            }

            var weaponVisual = VisualDataService.GetWeapon(weapon.ID);
            if (weaponVisual != null)
            {
                if (!isOwned && !isLevelLocked && isBlueprintLocked)
                {
                    var weaponTypeVisual = VisualDataService.GetWeaponType(entryWeaponType.ID);
                    if (weaponTypeVisual != null)
                    {
                        VisualDataService.LoadWeaponBlueprintOutline(weaponTypeVisual, delegate (Sprite sprite, bool fullyLoaded)
                        {
                            // The entry shows a downloading state for a partial load and shows the
                            // sprite only once the load is full.
                            if (!fullyLoaded)
                            {
                                entry.SetDownloading();
                            }
                            else
                            {
                                entry.SetImage(sprite);
                            }
                        });

                        // If the type visual lookup fails in this blueprint branch, the entry gets
                        // neither its populated fields nor an image.
                        PopulateEntry(entry, weapon.ID, entryWeaponType.Name, !isOwned && isLevelLocked, isUnlocked, isEntryEquipped,
                            isLoadoutWeapon, isAlerted);
                    }
                }
                else
                {
                    VisualDataService.LoadWeaponCardSprite(weaponVisual, delegate (Sprite sprite, bool fullyLoaded)
                    {
                        if (!fullyLoaded)
                        {
                            entry.SetDownloading();
                        }
                        else
                        {
                            entry.SetImage(sprite);
                        }
                    });

                    PopulateEntry(entry, weapon.ID, entryWeaponType.Name, !isOwned && isLevelLocked, isUnlocked, isEntryEquipped,
                        isLoadoutWeapon, isAlerted);
                }
                

            }
            else
            {
                // A missing weapon visual leaves the entry spawned but unpopulated; it is still
                // returned and stays in the list.
                LogError("weaponType cannot be found: " + entryWeaponType.ID);
            }

            return entry;
        }

        /// <summary>
        /// Chooses the weapon shown for a family. It uses the loadout weapon if that belongs to the
        /// family, else the player's selected weapon when WeaponSelected is above zero, else the
        /// family's base weapon. With no player record, it takes the first weapon of the family
        /// with RarityID 0 in DataService.Weapons. It returns null when PlayerCache is null or
        /// nothing matches.
        /// </summary>
        private Weapon GetWeaponSelectionMod(int familyID, Weapon loadoutWeapon)
        {
            if (loadoutWeapon == null)
            {
                LogError("loadoutWeapon is null");
                return null;
            }

            Weapon chosenWeapon = null;

            if (familyID == loadoutWeapon.WeaponTypeID)
            {
                chosenWeapon = loadoutWeapon;
            }
            else if (PlayerCache != null)
            {
                var chosenMod = PlayerCache.GetWeaponType(familyID);

                if (chosenMod != null)
                {
                    if (chosenMod.WeaponSelected > 0)
                    {
                        chosenWeapon = DataService.GetWeapon(chosenMod.WeaponSelected);
                    }
                    else
                    {
                        chosenWeapon = DataService.GetBaseWeapon(familyID);
                    }
                }
                else
                {
                    var weapons = DataService.Weapons;
                    var numWeapons = weapons.Count;

                    for (var i = 0; i < numWeapons; i++)
                    {
                        var weapon = DataService.Weapons[i];

                        if (weapon != null
                            && weapon.WeaponTypeID == familyID
                            && weapon.RarityID == 0)
                        {
                            chosenWeapon = weapon;
                            break;
                        }
                    }
                }
            }

            return chosenWeapon;
        }

        /// <summary>
        /// Equips _selectedID into the primary or secondary slot. The loadout changes locally
        /// before the server replies, the old ID is kept for rollback, and a second request is
        /// refused while one is pending.
        /// </summary>
        private void EquipWeapon()
        {
            var isFTUEActive = true;

            // FTUE path: completes the step, sets the primary slot to weapon 6 and refreshes, with
            // no server call and no rollback marker.
            if (FTUEService?.IsActive == isFTUEActive)
            {
                FTUEService.CompleteStep();
                ArmoryContext.Loadout.PrimaryID = 6;
                RefreshEquippedWeapon();

                return;
            }

            var selectionType = ArmoryContext.SelectionType;
            var loadout = ArmoryContext.Loadout;

            switch (selectionType)
            {
                case ArmorySelectionType.PrimaryWeapon:
                case ArmorySelectionType.SecondaryWeapon:
                    break;

                default:
                    LogError("Cannot change a loadout for selection type: " + ArmoryContext.SelectionType);
                    return;
            }

            if (loadout == null)
            {
                LogError("There is no loadout to change");
                return;
            }

            // A non-zero rollback ID means an earlier edit call has not yet been answered.
            if (_rollbackLoadoutID != 0)
            {
                LogWarning("Cannot change loadout, there is an api call already in progress.");
                return;
            }

            // Only the edited slot is sent with a non-zero ID; a primary change sends
            // EditLoadout(loadoutID, selectedID, 0).
            var primaryWeaponID = 0;
            var secondaryWeaponID = 0;

            if (ArmoryContext.SelectionType == ArmorySelectionType.PrimaryWeapon)
            {
                primaryWeaponID = _selectedID;
                _rollbackLoadoutID = loadout.PrimaryID;
                loadout.PrimaryID = primaryWeaponID;
            }
            else if (ArmoryContext.SelectionType == ArmorySelectionType.SecondaryWeapon)
            {
                secondaryWeaponID = _selectedID;
                _rollbackLoadoutID = loadout.SecondaryID;
                loadout.SecondaryID = secondaryWeaponID;
            }

            // The refresh runs right after the request is sent, so the new equip state shows
            // before the response arrives.
            ApiService.EditLoadout(loadout.ID, primaryWeaponID, secondaryWeaponID, OnLoadoutUpdated);

            RefreshEquippedWeapon();
        }

        /// <summary>
        /// Marks each entry as equipped if its weapon ID sits in either loadout slot, and sets the
        /// equip button from the equipped entry's lock state. The equip sound plays on every call,
        /// including the rollback after a failed request.
        /// </summary>
        private void RefreshEquippedWeapon()
        {
            for (var i = 0; i < _list.Count; i++)
            {
                var entry = _list[i];
                var isEquipped = entry.ID == ArmoryContext.Loadout.PrimaryID || entry.ID == ArmoryContext.Loadout.SecondaryID;

                entry.SetEquipped(isEquipped);

                if (_equipButton != null && isEquipped)
                {
                    _equipButton.SetEquipped(isEquipped);

                    var weaponType = DataService.GetWeapon(entry.ID).WeaponType;
                    var playerWeaponType = PlayerCache.GetWeaponType(weaponType.ID);

                    GetUnlockFlags(weaponType, playerWeaponType,
                        out int levelRequired, out bool isOwned, out bool isLevelLocked, out bool isBlueprintLocked, out bool isUnlocked);

                    _equipButton.interactable = isUnlocked && !isEquipped;
                }
            }
            AudioService.Play(_equipAudioEvent, null);
        }

        /// <summary>
        /// Computes the lock state for a weapon family. Unlocked means owned, or past both the
        /// level and blueprint gates. For example, LevelID 5 with player level 3 and 2 of 4
        /// blueprints is both level and blueprint locked, so it is unlocked only if owned. A null
        /// player record counts as not owned and blueprint locked, and a null type needs level 0.
        /// </summary>
        private void GetUnlockFlags(WeaponType weaponType, PlayerWeaponType playerWeaponType, out int levelRequired, out bool isOwned, out bool isLevelLocked,
            out bool isBlueprintLocked, out bool isUnlocked)
        {
            levelRequired = weaponType != null ? weaponType.LevelID : 0;
            isOwned = playerWeaponType != null && playerWeaponType.IsOwned;
            isLevelLocked = levelRequired > PlayerCache.UserData.Profile.LevelID;
            isBlueprintLocked = playerWeaponType == null || weaponType == null || playerWeaponType.BluePrintsCollected < weaponType.BlueprintsNeeded;
            // && binds tighter than ||, so this reads isOwned || (!isLevelLocked &&
            // !isBlueprintLocked).
            isUnlocked = isOwned || !isLevelLocked && !isBlueprintLocked;
        }

        /// <summary>
        /// Builds one entry for every perk in level order, without the primary or secondary filter,
        /// then shows the given perk and snaps the list to its entry.
        /// </summary>
        private void PopulatePerkLayout(int perkID)
        {
            var selectedPerk = DataService.GetPerk(perkID);
            ArmoryWeaponEntry selectedEntry = null;

            for (var i = 0; i < _sortedPerkTypes.Length; i++)
            {
                var perkType = _sortedPerkTypes[i];
                var weapon = CreateListEntry(selectedPerk, perkType);
                var isWeaponEquipped = selectedPerk.ID == perkType.ID;

                if (isWeaponEquipped)
                {
                    selectedEntry = weapon;
                }
            }

            PopulateSelectedPerk(selectedPerk.ID);

            if (_scrollSnap != null && selectedEntry != null)
            {
                _scrollSnap.SnapTo(selectedEntry.Transform);
            }
        }

        /// <summary>
        /// Perk version of entry creation. The entry stands for the perk itself, and
        /// isEntryEquipped, the result of comparing the selected perk with this one, is passed for
        /// both the loadout and equipped markers.
        /// </summary>
        private ArmoryWeaponEntry CreateListEntry(Perk equippedPerk, Perk entryPerk)
        {
            var isEntryEquipped = equippedPerk == entryPerk;
            var entry = _list.Spawn();

            var playerPerk = PlayerCache.GetPlayerPerk(entryPerk.ID);

            var isAlerted = AlertService.HasAlert(AlertType.Perk, entryPerk.ID);
            GetUnlockFlags(entryPerk, playerPerk, out int levelRequired, out bool isOwned, out bool isLevelLocked,
                out bool isBlueprintLocked, out bool isUnlocked);

            // Uses the same blueprint condition as weapons; OnMenuDeactivated reads it later to
            // choose the sprite release call.
            _blueprintTable[entry] = !isOwned && !isLevelLocked && isBlueprintLocked;

            var perkData = VisualDataService.GetPerk(entryPerk.ID);
            if (perkData != null)
            {
                if (!isOwned && !isLevelLocked && isBlueprintLocked)
                {
                    _isModelBlueprint = true;
                    PopulateEntry(entry, entryPerk.ID, entryPerk.Name, !isOwned && isLevelLocked, isUnlocked, isEntryEquipped, isEntryEquipped, isAlerted);
                    VisualDataService.LoadPerkBlueprintOutline(perkData, delegate (Sprite sprite, bool fullyLoaded)
                    {
                        if (!fullyLoaded)
                        {
                            entry.SetDownloading();
                        }
                        else
                        {
                            entry.SetImage(sprite);
                        }
                    });
                }
                else
                {
                    _isModelBlueprint = false;
                    PopulateEntry(entry, entryPerk.ID, entryPerk.Name, !isOwned && isLevelLocked, isUnlocked, isEntryEquipped, isEntryEquipped, isAlerted);
                    VisualDataService.LoadPerkCardSprite(perkData, delegate (Sprite sprite, bool fullyLoaded)
                    {
                        if (!fullyLoaded)
                        {
                            entry.SetDownloading();
                        }
                        else
                        {
                            entry.SetImage(sprite);
                        }
                    });
                }
            }
            else
            {
                LogError("Perk cannot be found: " + entryPerk.ID);
            }

            return entry;
        }

        /// <summary>
        /// Refreshes the detail panel for a perk. It follows PopulateSelectedWeapon but shows the
        /// description panel instead of stats, hides the XP view and weapon footer, and reads the
        /// equipped state from the profile's PerkID.
        /// </summary>
        private void PopulateSelectedPerk(int perkID)
        {
            var perk = DataService.GetPerk(perkID);
            if (perk == null)
            {
                LogError("Could not find weapon: " + perkID);
                return;
            }

            // Released before _perkVisualData is replaced, because ReleasePerk passes that field
            // to the release call.
            ReleasePerk();
            _selectedID = perkID;
            _perkVisualData = VisualDataService.GetPerk(perk.ID);

            var playerPerk = PlayerCache.GetPlayerPerk(perk.ID);

            GetUnlockFlags(perk, playerPerk, out int levelRequired, out bool isOwned, out bool isLevelLocked,
                out bool isBlueprintLocked, out bool isUnlocked);

            if (_weaponCard != null)
            {
                _weaponCard.ClearWeapon();
            }

            if (_unlockedLayout != null && _weaponFooterLayout != null)
            {
                _unlockedLayout.SetActive(isUnlocked);
                _weaponFooterLayout.SetActive(false);
            }

            if (_lockedLayout != null)
            {
                // Unlike the weapon path, the locked icon layout shows for any locked perk,
                // including one that is only blueprint locked.
                _lockedLayout.SetActive(!isUnlocked);
            }

            if (_rankLockedLayout != null)
            {
                _rankLockedLayout.SetActive(!isUnlocked && isLevelLocked);
            }

            if (_blueprintLockedLayout != null)
            {
                _blueprintLockedLayout.SetActive(!isUnlocked && !isLevelLocked && isBlueprintLocked);
            }

            if (_infoAnimator != null && _headerAnimator != null)
            {
                _infoAnimator.SetBool(ShowParam, true);

                if (_isMenuActive)
                {
                    _infoAnimator.SetTrigger(SwapParam);
                    _headerAnimator.SetTrigger(SwapParam);
                }
            }

            // Perks show their description in place of the stats panel.
            if (_statsAnimator != null && _descriptionAnimator != null && _descriptionText != null)
            {
                _statsAnimator.SetBool(ShowParam, false);
                _descriptionAnimator.SetBool(ShowParam, true);

                _descriptionText.text = perk.Description;
            }

            if (_weaponFamilyName != null)
            {
                _weaponFamilyName.color = isUnlocked ? _weaponNameColorUnlocked : _weaponNameColorLocked;
            }

            if (_xpView != null)
            {
                _xpView.gameObject.SetActive(false);
            }

            if (_equipButton != null)
            {
                // A perk's equipped state comes from the profile, not from the loadout.
                var isEquipped = PlayerCache.UserData.Profile.PerkID == perkID;

                _equipButton.SetEquipped(isEquipped);
                _equipButton.interactable = isUnlocked && !isEquipped;
            }

            if (_weaponFamilyName != null)
            {
                _weaponFamilyName.text = perk.Name;
            }

            if (isUnlocked)
            {
                if (_cardView != null)
                {
                    _cardView.SetPerk(perk);
                }
            }
            else if (isLevelLocked)
            {
                PopulateLockedRank(levelRequired);
            }
            else if (isBlueprintLocked)
            {
                var blueprints = playerPerk != null ? playerPerk.BlueprintsCollected : 0;
                var numBlueprints = perk.BlueprintsNeeded;

                PopulateLockedBlueprints(blueprints, numBlueprints, levelRequired);
            }

            // Started last, so the load uses the _perkVisualData set above.
            LoadPerkModel(isOwned, isBlueprintLocked, isLevelLocked);
        }

        /// <summary>
        /// Sets the profile perk to _selectedID before the server replies, then sends EditPerk and
        /// refreshes the list straight away.
        /// </summary>
        private void EquipPerk()
        {
            var selectionType = ArmoryContext.SelectionType;

            if (selectionType != ArmorySelectionType.Perk)
            {
                LogError("Cannot change a loadout for selection type: " + ArmoryContext.SelectionType);
                return;
            }

            // Weapon equipping uses the same pending marker, so any request in flight blocks both
            // kinds.
            if (_rollbackLoadoutID != 0)
            {
                LogWarning("Cannot change loadout, there is an api call already in progress.");
                return;
            }

            // The previous perk ID is stored in the rollback slot. It serves as the pending marker
            // and is what OnPerkUpdated writes back on failure.
            _rollbackLoadoutID = PlayerCache.UserData.Profile.PerkID;
            PlayerCache.UserData.Profile.PerkID = _selectedID;
            ApiService.EditPerk(_selectedID, OnPerkUpdated);

            RefreshEquippedPerk();
        }

        /// <summary>
        /// Marks the entry whose ID equals the profile perk as equipped and sets the equip button
        /// from that perk's lock state. The equip sound plays on every call.
        /// </summary>
        private void RefreshEquippedPerk()
        {
            var perkID = PlayerCache.UserData.Profile.PerkID;

            for (var i = 0; i < _list.Count; i++)
            {
                var entry = _list[i];
                var isEquipped = entry.ID == perkID;

                entry.SetEquipped(isEquipped);

                if (_equipButton != null && isEquipped)
                {
                    _equipButton.SetEquipped(isEquipped);

                    var perk = DataService.GetPerk(entry.ID);
                    var playerWeaponType = PlayerCache.GetPlayerPerk(entry.ID);

                    GetUnlockFlags(perk, playerWeaponType,
                        out int levelRequired, out bool isOwned, out bool isLevelLocked, out bool isBlueprintLocked, out bool isUnlocked);

                    _equipButton.interactable = isUnlocked && !isEquipped;
                }
            }
            AudioService.Play(_equipAudioEvent, null);
        }

        /// <summary>
        /// Starts the perk model load with a fresh routine ID. The blueprint form is used when the
        /// perk is not owned, has passed the level gate and still lacks blueprints.
        /// </summary>
        private void LoadPerkModel(bool isOwned, bool isBlueprintLocked, bool isLevelLocked)
        {
            var loadRoutineID = ++_loadRoutineID;

            if (!isOwned && !isLevelLocked && isBlueprintLocked)
            {
                _isModelBlueprint = true;
                VisualDataService.LoadPerkBlueprint(_perkVisualData, delegate (MenuAvatarWeapon perk, bool fullyLoaded)
                {
                    OnPerkLoaded(loadRoutineID, perk, fullyLoaded, isOwned, isLevelLocked, _perkVisualData);
                });
            }
            else
            {
                _isModelBlueprint = false;
                VisualDataService.LoadPerkMenu(_perkVisualData, delegate (MenuAvatarWeapon perk, bool fullyLoaded)
                {
                    OnPerkLoaded(loadRoutineID, perk, fullyLoaded, isOwned, isLevelLocked, _perkVisualData);
                });
            }
        }

        /// <summary>
        /// Returns the perk model through the call that matches _isModelBlueprint. Unlike
        /// ReleaseWeapon it does not increment the routine counter; the next LoadPerkModel does.
        /// </summary>
        private void ReleasePerk()
        {
            if (_perkModel != null)
            {
                if (_isModelBlueprint)
                {
                    VisualDataService.ReleasePerkBlueprint(_perkVisualData, _perkModel);
                }
                else
                {
                    VisualDataService.ReleasePerkMenu(_perkVisualData, _perkModel);
                }

                _perkModel = null;
            }
        }

        /// <summary>
        /// Perk version of the unlock rules, using the same formula. For example, a perk with
        /// LevelID 0 is never level locked while the profile level is 0 or higher, because the
        /// check is a strict greater-than.
        /// </summary>
        private void GetUnlockFlags(Perk perk, PlayerPerkData playerPerk, out int levelRequired, out bool isOwned, out bool isLevelLocked,
            out bool isBlueprintLocked, out bool isUnlocked)
        {
            levelRequired = perk != null ? perk.LevelID : 0;
            isOwned = playerPerk != null && playerPerk.IsOwned;
            isLevelLocked = levelRequired > PlayerCache.UserData.Profile.LevelID;
            isBlueprintLocked = playerPerk == null || perk == null || playerPerk.BlueprintsCollected < perk.BlueprintsNeeded;
            isUnlocked = isOwned || !isLevelLocked && !isBlueprintLocked;
        }

        /// <summary>
        /// Switches between the normal view and the expanded model view. It hides the info, list
        /// and equip panels, changes the locator's ViewMode, and shows the description when
        /// expanded or for perks. Stats return on collapse only for an unlocked weapon selection.
        /// </summary>
        private void ToggleExpandedView()
        {

            _isExpandedView = !_isExpandedView;

            if (_infoAnimator != null)
            {
                _infoAnimator.SetBool(ShowParam, !_isExpandedView);
            }

            if(_scrollListAnimator != null)
            {
                _scrollListAnimator.SetBool(ShowParam, !_isExpandedView);
            }

            if (_equipAnimator != null)
            {
                _equipAnimator.SetBool(ShowParam, !_isExpandedView);
            }

            if (_weaponLocatorAnimator != null)
            {
                _weaponLocatorAnimator.SetBool(ViewModeParam, _isExpandedView);
            }

            var isWeaponSelection = ArmoryContext.SelectionType == ArmorySelectionType.PrimaryWeapon
                || ArmoryContext.SelectionType == ArmorySelectionType.SecondaryWeapon;

            if(_descriptionAnimator != null)
            {
                _descriptionAnimator.SetBool(ShowParam, _isExpandedView || !isWeaponSelection);
            }

            if(_statsAnimator != null)
            {
                if (!_isExpandedView && isWeaponSelection)
                {
                    // The lock state is worked out again from the selected weapon; no cached
                    // result from PopulateSelectedWeapon is used.
                    var weaponType = DataService.GetWeapon(_selectedID).WeaponType;
                    var playerWeaponType = PlayerCache.GetWeaponType(weaponType.ID);

                    GetUnlockFlags(weaponType, playerWeaponType, out int levelRequired, out bool isOwned, out bool isLevelLocked, 
                        out bool isBlueprintLocked, out bool isUnlocked);

                    _statsAnimator.SetBool(ShowParam, isUnlocked);
                }
                else
                {
                    _statsAnimator.SetBool(ShowParam, false);
                }
            }
        }

        /// <summary>
        /// Sets the header title from the selection type. An unknown type logs an error and sets
        /// the header text to null.
        /// </summary>
        private void SetHeaderText(ArmorySelectionType type)
        {
            if (_headerText != null)
            {
                string headerText = null;

                switch (type)
                {
                    case ArmorySelectionType.PrimaryWeapon:
                        headerText = PrimaryHeaderText;
                        break;

                    case ArmorySelectionType.SecondaryWeapon:
                        headerText = SecondaryHeaderText;
                        break;

                    case ArmorySelectionType.Perk:
                        headerText = PerkHeaderText;
                        break;

                    default:
                        LogError("Unsupported WeaponPerkSelectionContext: " + ArmoryContext.SelectionType);
                        break;
                }

                _headerText.text = headerText;
            }
        }

        /// <summary>
        /// Fills the level-lock info with the required level text and that level's rank icon from
        /// the atlas.
        /// </summary>
        private void PopulateLockedRank(int levelRequired)
        {
            if (_rankLockedText != null)
            {
                _rankLockedText.text = string.Format(LevelRequiredText, levelRequired);
            }

            if (_rankLockedIcon != null)
            {
                _rankLockedIcon.sprite = RankAtlas.GetSprite(levelRequired);
            }
        }

        /// <summary>
        /// Fills the blueprint progress text and slider. For 3 of 5 the text reads 3/5 BLUEPRINTS
        /// and the slider is 0.6; the float cast stops integer division from giving 0.
        /// </summary>
        private void PopulateLockedBlueprints(int blueprintsCollected, int blueprintsNeeded, int levelRequired)
        {
            if (_blueprintLockedText != null)
            {
                _blueprintLockedText.text = string.Format(BlueprintsText, blueprintsCollected, blueprintsNeeded);
            }

            if (_blueprintLockedSlider != null)
            {
                _blueprintLockedSlider.value = (float)blueprintsCollected / blueprintsNeeded;
            }
        }

        /// <summary>
        /// Forwards the values to the entry. The lock flag it passes is the inverse of isUnlocked,
        /// and the alert state is set by a separate call after Populate.
        /// </summary>
        private void PopulateEntry(ArmoryWeaponEntry entry, int id, string name, bool desaturate, bool isUnlocked, bool isLoadoutWeapon, bool isEquipped, bool isAlerted)
        {
            if (entry != null)
            {
                entry.Populate(id, name, desaturate, !isUnlocked, isLoadoutWeapon, isEquipped, null);
                entry.SetAlerted(isAlerted);
            }
        }

        /// <summary>
        /// Completes a weapon model load. An asset that arrives for a destroyed or disabled menu,
        /// or for a superseded request, is released and dropped. Otherwise the model is parented to
        /// the locator, moved to the New3DUI layer, scaled into the bounds, given its reset timing
        /// and tinted if level locked.
        /// </summary>
        private void OnWeaponModelLoaded(int loadRoutineID, MenuAvatarWeapon weapon, bool fullyLoaded, bool isOwned, bool isLevelLocked, bool warpIn, WeaponVisualData weaponVisualData)
        {
            if (weapon == null)
            {
                LogError("weapon is null");
                return;
            }

            // Unity's overloaded == makes this == null true once the object has been destroyed.
            if (this == null || !isActiveAndEnabled || loadRoutineID != _loadRoutineID)
            {
                if (weapon != null)
                {
                    VisualDataService.ReleaseWeaponMenu(weaponVisualData, weapon);
                }

                return;
            }

            // Set the asset.
            _weaponModel = weapon;

            var weaponTranform = _weaponModel.transform;

            if (_weaponLocator != null)
            {
                weaponTranform.SetParent(_weaponLocator, false);
                // The layer is applied to the whole locator hierarchy after parenting, so the new
                // model is included.
                _weaponLocator.SetLayerRecursively(LayerMask.NameToLayer("New3DUI"));
            }

            _weaponModel.ShowScaledToBounds(_weaponBounds.GetWorldSpaceBounds(_logger));

            // Update the weapon's origin rotation to the transform's local rotation.
            _weaponModel.SetStoreOriginRotation();

            // isActiveAndEnabled is always true at this point because of the guard above.
            _weaponModel.gameObject.SetActive(isActiveAndEnabled);

            if (warpIn && isActiveAndEnabled)
            {
                _weaponModel.WarpIn();
            }

            // Weapon and perk models take separate delay and time values from the armory settings,
            // which are passed to UpdateReleaseTime.
            var resetDelay = _gameSettings.MenuSettings.ArmorySettings.WeaponResetDelay;
            var resetTime = _gameSettings.MenuSettings.ArmorySettings.WeaponResetTime;
            _weaponModel.UpdateReleaseTime(resetDelay, resetTime);

            // The tint applies only to level locks on unowned weapons; blueprint locks load the
            // blueprint model instead.
            if (!isOwned && isLevelLocked)
            {
                var color = _gameSettings.MenuSettings.ArmorySettings.LevelLockedColor;
                _weaponModel.SetLockedColor(color);
            }
        }

        /// <summary>
        /// Turns vertical scrolling off during the select, equip and go-back FTUE steps, and turns
        /// it back on in every other case, including when FTUE is not active.
        /// </summary>
        private void OnFTUEStepChanged(FTUEStep currentStep, bool isComplete)
        {
            var currentStepIndex = FTUEService.CurrentStepIndex;

            if (FTUEService.IsActive)
            {
                if (currentStepIndex == FTUEStepIndex.SelectNewlyUnlockedWeaponStep
                    || currentStepIndex == FTUEStepIndex.EquipNewlyUnlockedWeaponStep
                    || currentStepIndex == FTUEStepIndex.GoBackToHomeScreenStep)
                {
                    _scrollRect.vertical = false;
                }
                else
                {
                    _scrollRect.vertical = true;
                }
            }
            else
            {
                _scrollRect.vertical = true;
            }
        }

        /// <summary>
        /// Completes a perk model load. Unlike the weapon path it checks only the routine ID, and a
        /// stale asset is returned through ReleasePerkMenu.
        /// </summary>
        private void OnPerkLoaded(int loadRoutineID, MenuAvatarWeapon perk, bool fullyLoaded, bool isOwned, bool isLevelLocked, PerkVisualData perkVisualData)
        {
            if (loadRoutineID != _loadRoutineID)
            {
                if (perk != null)
                {
                    VisualDataService.ReleasePerkMenu(perkVisualData, perk);
                }

                return;
            }

            // Set the asset.
            _perkModel = perk;

            var weaponTranform = _perkModel.Transform;
            weaponTranform.SetParent(_weaponLocator, false);

            _perkModel.ShowScaledToBounds(_weaponBounds.GetWorldSpaceBounds(null));

            // Update the weapon's origin rotation to the transform's local rotation.
            _perkModel.SetStoreOriginRotation();

            var resetDelay = _gameSettings.MenuSettings.ArmorySettings.PerkResetDelay;
            var resetTime = _gameSettings.MenuSettings.ArmorySettings.PerkResetTime;
            _perkModel.UpdateReleaseTime(resetDelay, resetTime);

            if (!isOwned && isLevelLocked)
            {
                var color = _gameSettings.MenuSettings.ArmorySettings.LevelLockedColor;
                _perkModel.SetLockedColor(color);
            }
        }

        /// <summary>
        /// Handles a list selection. It may complete an FTUE step, clears the alert for the chosen
        /// family or perk, then refreshes the detail panel.
        /// </summary>
        private void OnEntrySelected(IMaximizableListElement listEntry)
        {
            var boolCheck = true;

            var entry = listEntry as ArmoryWeaponEntry;

            if (FTUEService?.IsActive == boolCheck && FTUEService.IsModOfBountyUnlockedWeapon(entry.ID))
            {
                FTUEService.CompleteStep();
            }

            switch (ArmoryContext.SelectionType)
            {
                case ArmorySelectionType.PrimaryWeapon:
                case ArmorySelectionType.SecondaryWeapon:
                    {
                        var weapon = DataService.GetWeapon(entry.ID);

                        if (weapon != null)
                        {
                            // The alert is cleared by family, because entries stand for families
                            // even though their IDs are weapon IDs.
                            AlertService.RemoveAlert(AlertType.WeaponType, weapon.WeaponTypeID);
                        }

                        PopulateSelectedWeapon(entry.ID);
                    }
    
                    break;

                case ArmorySelectionType.Perk:
                    {
                        AlertService.RemoveAlert(AlertType.Perk, entry.ID);
                        PopulateSelectedPerk(entry.ID);
                    }
                    break;

                default:
                    LogError("Unsupported type: " + ArmoryContext.SelectionType);
                    break;
            }
            
        }

        /// <summary>
        /// Sends the equip button press to the weapon or perk equip path according to the selection
        /// type.
        /// </summary>
        private void OnEquipPressed()
        {
            switch (ArmoryContext.SelectionType)
            {
                case ArmorySelectionType.PrimaryWeapon:
                case ArmorySelectionType.SecondaryWeapon:
                     EquipWeapon();
                    break;

                case ArmorySelectionType.Perk:
                    EquipPerk();
                    break;

                default:
                    LogError("Unsupported type: " + ArmoryContext.SelectionType);
                    break;
            }
        }

        private void OnExpandPressed()
        {
            ToggleExpandedView();
        }

        /// <summary>
        /// Writes the selected weapon into the shared ArmoryContext before pushing the mod
        /// selection screen, so that screen can read which weapon to edit.
        /// </summary>
        private void OnEditModPressed()
        {
            ArmoryContext.SelectionID = _selectedID;

            AudioService.Play(_modButtonPressedAudioEvent, null);
            RequestActiveMenuSignal?.Fire(ScreenTransitionType.Push, ScreenId.ModSelection);
        }

        /// <summary>
        /// Called by the outline load. The sprite is stored for later release and given to every
        /// inventory icon, but the icons stay hidden until the load is full.
        /// </summary>
        private void OnWeaponInventoryAssetLoaded(Sprite asset, bool fullyLoaded)
        {
            _outlineSprite = asset;
            for (var i = 0; i < _weaponInventoryIcons.Length; i++)
            {
                var image = _weaponInventoryIcons[i];
                if (image != null)
                {
                    image.sprite = asset;
                    image.enabled = fullyLoaded;
                }
            }
        }

        /// <summary>
        /// On failure, puts the previous ID back into the edited slot and refreshes. The marker is
        /// cleared on every response, which allows the next equip.
        /// </summary>
        private void OnLoadoutUpdated(EditLoadoutResponse response)
        {
            if (!response.Success && ArmoryContext.Loadout != null && _rollbackLoadoutID != 0)
            {
                if (ArmoryContext.SelectionType == ArmorySelectionType.PrimaryWeapon)
                {
                    ArmoryContext.Loadout.PrimaryID = _rollbackLoadoutID;
                }
                else
                {
                    ArmoryContext.Loadout.SecondaryID = _rollbackLoadoutID;
                }

                RefreshEquippedWeapon();
            }

            _rollbackLoadoutID = 0;
        }

        /// <summary>
        /// Restores the previous profile perk on failure, and always clears the pending marker.
        /// </summary>
        private void OnPerkUpdated(EditPerkResponse response)
        {
            if (!response.Success && _rollbackLoadoutID != 0)
            {
                PlayerCache.UserData.Profile.PerkID = _rollbackLoadoutID;
                RefreshEquippedPerk();
            }

            _rollbackLoadoutID = 0;
        }

        #endregion // Private Methods

        #region Screen Placement Interface

        /// <summary>
        /// Both placement overrides are empty, so screen placement has no effect on this menu.
        /// </summary>
        protected override void PlaceScreen(ScreenPlacement from, ScreenPlacement to, float interpolant)
        {

        }

        protected override void PlaceScreen(ScreenPlacement placement)
        {

        }

        #endregion // Screen Placement Interface

        #region Alert Handling

        /// <summary>
        /// Refreshes the alert dot on the entry for one family. The list holds one entry per
        /// family, so the loop stops at the first match.
        /// </summary>
        private void UpdateWeaponEntryAlert(int weaponTypeID)
        {
            for(var i = 0; i < _list.Count; i++)
            {
                var weapon = DataService.GetWeapon(_list[i].ID);
                if(weapon.WeaponTypeID == weaponTypeID)
                {
                    var isAlerted = AlertService.HasAlert(AlertType.WeaponType, weaponTypeID)
                                        || AlertService.HasWeaponAlertForWeaponType(weaponTypeID);

                    _list[i].SetAlerted(isAlerted);
                    break;
                }
            }
        }

        private void UpdatePerkAlert(int perkID)
        {
            for (var i = 0; i < _list.Count; i++)
            {
                if (_list[i].ID == perkID)
                {
                    var isAlerted = AlertService.HasAlert(AlertType.Perk, perkID);

                    _list[i].SetAlerted(isAlerted);
                    break;
                }
            }
        }

        /// <summary>
        /// Shows the alert marker on the edit-mod control when the selected weapon's family, or any
        /// weapon in it, has an alert. Perk selections skip this.
        /// </summary>
        private void UpdateWeaponModAlert()
        {
            if (ArmoryContext.SelectionType == ArmorySelectionType.Perk)
            {
                return;
            }

            var weaponFamilyID = DataService.GetWeapon(_selectedID).WeaponTypeID;
            var isModAlert = AlertService.HasAlert(AlertType.WeaponType, weaponFamilyID)
                || AlertService.HasWeaponAlertForWeaponType(weaponFamilyID);

            if (_modAlertLayout != null)
            {
                _modAlertLayout.SetActive(isModAlert);
            }
        }

        /// <summary>
        /// Sends alert changes to the affected entry. Weapon alerts are first mapped to their
        /// family, family alerts are used directly, and perk alerts update the perk entry. Perk
        /// changes leave the mod alert layout alone.
        /// </summary>
        private void OnAlertAddedOrRemoved(AlertType type, int id)
        {
            if (type == AlertType.Weapon)
            {
                var weapon = DataService.GetWeapon(id);
                UpdateWeaponEntryAlert(weapon.WeaponTypeID);
                UpdateWeaponModAlert();
            }
            else if (type == AlertType.WeaponType)
            {
                UpdateWeaponEntryAlert(id);
                UpdateWeaponModAlert();
            }
            else if(type == AlertType.Perk)
            {
                UpdatePerkAlert(id);
            }
        }

        #endregion // Alert Handling

        #region Drag Interface

        /// <summary>
        /// Starts rotating whichever model is loaded and tracks only the first pointer; a
        /// _pointerId of -1 means no drag is in progress.
        /// </summary>
        public override void OnBeginDrag(PointerEventData eventData)
        {
            if (_isMenuActive && _pointerId == -1)
            {
                _pointerId = eventData.pointerId;

                if (_perkModel != null)
                {
                    _perkModel.BeginVisualRotation(eventData.position);
                }

                if (_weaponModel != null)
                {
                    _weaponModel.BeginVisualRotation(eventData.position);
                }
            }

        }

        /// <summary>
        /// Rotates only for the pointer that started the drag; other pointers are ignored.
        /// </summary>
        public override void OnDrag(PointerEventData eventData)
        {
            if (_isMenuActive && eventData.pointerId == _pointerId)
            {
                if (_perkModel != null)
                {
                    _perkModel.DragVisualRotation(eventData.position);
                }

                if (_weaponModel != null)
                {
                    _weaponModel.DragVisualRotation(eventData.position);
                }
            }

        }

        /// <summary>
        /// Ends the rotation and frees the pointer slot, so a new drag can begin.
        /// </summary>
        public override void OnEndDrag(PointerEventData eventData)
        {
            if (_isMenuActive && eventData.pointerId == _pointerId)
            {
                _pointerId = -1;

                if (_perkModel != null)
                {
                    _perkModel.EndVisalRotation();
                }

                if (_weaponModel != null)
                {
                    _weaponModel.EndVisalRotation();
                }
            }
        }

        #endregion // Drag Interface
    }
}
