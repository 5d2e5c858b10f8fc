/*
 * Drives the armory screen: it shows one loadout's primary and secondary weapon slots, a perk card
 * and a pilot button, and pushes a selection screen when one of them is pressed. Awake and
 * Initialize wire the child views' events, and OnDestroy removes those subscriptions. Each time
 * the menu is shown, OnMenuTransitionIn subscribes to alert changes and fills the slot from a
 * chosen loadout: loadout 0 while the FTUE service is active, otherwise the stored LastMenuLoadout
 * index. OnMenuActive then loads the avatar for that loadout. Every selection handler writes the
 * injected ArmoryContext before firing RequestActiveMenuSignal with a Push transition.
 */
using System;
using SYBEVAN.DependencyInjection;
using Source.Core.Audio;
using Source.Core.Caches;
using UnityEngine;
using Source.Game.UI.Gameplay;
using Source.Game.UI.Gameplay.Loadout;
using Source.Game.UI.Signals;
using Source.Core.FTUE;
using Source.Core.Settings;
using Source.Core.WebServices.Data;
using Source.Game.Tutorials;
using UnityEngine.Serialization;
using UnityEngine.UI;
using PressedButton = UnityEngine.UI.PressedButton;

namespace Source.Game.UI.Menus.Armory
{
    public sealed class ArmoryMenu : MenuView
    {
        /// <summary>
        /// Animator parameter names are hashed once, so later SetBool and SetTrigger calls pass
        /// ints instead of strings.
        /// </summary>
        private static readonly int ShowParam = Animator.StringToHash("Show");
        private static readonly int SwapParam = Animator.StringToHash("Swap");

        /// <summary>
        /// Backed by _playerCache so that OnDestroy can clear it; Initialize and most handlers read
        /// the field directly.
        /// </summary>
        [Inject] public IPlayerCache PlayerCache { get => _playerCache; set => _playerCache = value; }
        [Inject] private LastMenuLoadout LastMenuLoadout { get; set; }
        [Inject] private BuildSettings BuildSettings { get; set; }
        [Inject] public IAudioService AudioService { get; set; }
        [Inject] public AlertService AlertService { get; set; }
        [Inject] private FTUEService FTUEService { get; set; }
        
        /// <summary>
        /// These setter-only injections fill private fields, which Initialize checks and logs if
        /// they are missing.
        /// </summary>
        [Inject] public RequestActiveMenuSignal SetActiveMenuSignal { set => _setActiveMenuSignal = value; }
        [Inject] public ArmoryContext ArmoryContext { set => _armoryContext = value; }

        [SerializeField] private LoadoutSlotView _loadoutSlot;
        [SerializeField] private SimpleSelectableCardView _perkFlightSuitPrefab;
        [SerializeField] private Transform _perkParent;
        [SerializeField] private ArmoryTutorialButton _armoryTutorialButton;
        [SerializeField] private Animator _animator;

        [SerializeField] private SYBEVANToggleGroup _loadoutToggleGroup;
        [SerializeField] private PressedButton _flightSuitButton;
        [SerializeField] private AudioEvent _loadoutToggleAudioEvent;
        [SerializeField] private AudioEvent _pilotButtonAudioEvent;
        [SerializeField] private GameObject _primaryWeaponAlert;
        [SerializeField] private GameObject _secondaryWeaponAlert;

        private IPlayerCache _playerCache;
        private RequestActiveMenuSignal _setActiveMenuSignal;
        private ArmoryContext _armoryContext;
        /// <summary>
        /// Created in Awake from _perkFlightSuitPrefab and stays null when no prefab is assigned,
        /// so every use checks it first.
        /// </summary>
        private SimpleSelectableCardView _perk;
        /// <summary>
        /// These IDs persist between SetUILoadout calls: if that call gets an out-of-range index
        /// outside FTUE, the slot is configured with the previous IDs (0 before any assignment).
        /// </summary>
        private int _primaryWeaponID;
        private int _secondaryWeaponID;

        /// <summary>
        /// Instantiates the perk card under _perkParent and subscribes to the slot and toggle-group
        /// events; OnDestroy removes each of these subscriptions.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (_perkFlightSuitPrefab != null)
            {
                _perk = Instantiate(_perkFlightSuitPrefab, _perkParent);
            }

            if (_loadoutSlot != null)
            {
                _loadoutSlot.PrimarySelected += OnPrimarySelected;
                _loadoutSlot.SecondarySelected += OnSecondarySelected;
            }
            
            if (_loadoutToggleGroup != null)
            {
                _loadoutToggleGroup.TogglePressed += OnTogglePressed;
            }
        }

        /// <summary>
        /// Missing injections are logged, not thrown, so the menu still opens. The perk and
        /// pilot-button listeners are added here rather than in Awake.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            if (_playerCache == null)
            {
                _logger.LogError($"{nameof(_playerCache)} was not injected!");
            }

            if (_setActiveMenuSignal == null)
            {
                _logger.LogError($"{nameof(_setActiveMenuSignal)} is null");
            }

            if (_perk != null)
            {
                _perk.CardSelected += OnPerkSelected;
            }

            if (_flightSuitButton != null)
            {
                _flightSuitButton.onClick.AddListener(OnEditPilotPressed);
            }
        }

        /// <summary>
        /// Alert handlers are also removed here, as well as in OnMenuTransitionOut, so none stay
        /// attached if the menu is destroyed while shown; removing a handler that was never added
        /// has no effect on a C# event.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_loadoutSlot != null)
            {
                _loadoutSlot.ClearSprites();
                _loadoutSlot.PrimarySelected -= OnPrimarySelected;
                _loadoutSlot.SecondarySelected -= OnSecondarySelected;
            }
            
            if (_loadoutToggleGroup != null)
            {
                _loadoutToggleGroup.TogglePressed -= OnTogglePressed;
            }

            if (_perk != null)
            {
                _perk.Card.ClearSprite();
                _perk.CardSelected -= OnPerkSelected;
            }

            if (_flightSuitButton != null)
            {
                _flightSuitButton.onClick.RemoveListener(OnEditPilotPressed);
            }
            
            if (AlertService != null)
            {
                AlertService.AlertAdded -= OnAlertAddedOrRemoved;
                AlertService.AlertRemoved -= OnAlertAddedOrRemoved;
            }
            _playerCache = null;
        }

        /// <summary>
        /// Type and ID are always written, but Loadout is replaced only when a slot is passed
        /// (default -1). Perk and pilot selections therefore leave the previous Loadout in the
        /// context. For example, slot 1 stores Loadouts[1].
        /// </summary>
        private void SetArmoryContext(ArmorySelectionType type, int id, int slot = -1)
        {
            _armoryContext.SelectionType = type;
            _armoryContext.SelectionID = id;

            if (_playerCache != null && _playerCache.UserData != null && _playerCache.UserData.Loadouts != null && slot != -1)
            {
                _armoryContext.Loadout = _playerCache.UserData.Loadouts[slot];
            }
        }

        /// <summary>
        /// Under FTUE the weapons come from loadout 0, but loadoutIndex is still passed to
        /// ConfigureArmorySlot. For example, with three loadouts index 2 reads loadouts[2]; with
        /// two loadouts it reuses the prior IDs.
        /// </summary>
        private void SetUILoadout(int loadoutIndex)
        {
            LoadoutData[] loadouts = _playerCache.UserData.Loadouts;

            if (FTUEService?.IsActive == true)
            {
                _primaryWeaponID = loadouts[0].PrimaryID;
                _secondaryWeaponID = loadouts[0].SecondaryID;
            }
            else if(loadoutIndex >= 0 && loadoutIndex < loadouts.Length)
            {
                _primaryWeaponID = loadouts[loadoutIndex].PrimaryID;
                _secondaryWeaponID = loadouts[loadoutIndex].SecondaryID;
            }

            _loadoutSlot.ConfigureArmorySlot(loadoutIndex, _primaryWeaponID, _secondaryWeaponID);
            RefreshAlerts();
        }

        /// <summary>
        /// The boolean argument selects the slot: true asks about the primary weapon, false about
        /// the secondary.
        /// </summary>
        private void RefreshAlerts()
        {
            if (_primaryWeaponAlert != null)
            {
                _primaryWeaponAlert.SetActive(AlertService.HasWeaponLoadoutAlert(true));
            }

            if (_secondaryWeaponAlert != null)
            {
                _secondaryWeaponAlert.SetActive(AlertService.HasWeaponLoadoutAlert(false));
            }
        }

        /// <summary>
        /// Does nothing for an out-of-range index. The showcase gets the profile's avatar, skin and
        /// jet plus the chosen loadout's primary weapon. Only resetPosition passes OnAvatarLoaded,
        /// so the avatar snaps to the armory pose after loading; tab swaps keep the current pose.
        /// </summary>
        private void SetAvatarLoadout(int loadoutIndex, bool resetPosition = false)
        {
            LoadoutData[] loadouts = _playerCache.UserData.Loadouts;
            if (loadoutIndex >= 0 && loadoutIndex < loadouts.Length)
            {
                int avatarID = _playerCache.UserData.Profile.AvatarID;
                int weaponID = loadouts[loadoutIndex].PrimaryID;
                int jetID = _playerCache.UserData.Profile.JetID;
                int avatarSkinID = _playerCache.UserData.Profile.AvatarSkinID;

                if (resetPosition)
                {
                    AvatarShowcase.SetAvatarAndWeapon(avatarID, avatarSkinID, weaponID, jetID, OnAvatarLoaded);
                }
                else
                {
                    AvatarShowcase.SetAvatarAndWeapon(avatarID, avatarSkinID, weaponID, jetID);
                }
            }
        }

        /// <summary>
        /// Loading can finish after the menu is left, so the snap happens only while _inView is
        /// set.
        /// </summary>
        private void OnAvatarLoaded()
        {
            if (_inView)
            {
                AvatarShowcase.SnapToScreenPose(ScreenId.Armory);
            }
        }
        
        /// <summary>
        /// An FTUE step is completed on every entry while FTUE is active. Alert subscriptions are
        /// added here and removed in OnMenuTransitionOut, before SetUILoadout calls RefreshAlerts
        /// below.
        /// </summary>
        protected override void OnMenuTransitionIn(object menuContext)
        {
            base.OnMenuTransitionIn(menuContext);

            bool isFTUE = FTUEService?.IsActive == true;
            if (isFTUE)
            {
                FTUEService.CompleteStep();
            }

            AlertService.AlertAdded += OnAlertAddedOrRemoved;
            AlertService.AlertRemoved += OnAlertAddedOrRemoved;

            if (_perk != null)
            {
                _perk.Card.SetPerk(_playerCache.UserData.Profile.PerkID);
            }

            if (_armoryTutorialButton != null)
            {
                _armoryTutorialButton.CheckTutorial();
            }

            AvatarShowcase.AnimateArmoryPose();

            // The tutorial selects tab 0 here, matching loadout 0 that OnMenuActive shows on the avatar.
            if (isFTUE)
            {
                _loadoutToggleGroup.Select(0);
                SetUILoadout(0);
            }
            else
            {
                // Outside the tutorial, the menu reopens on the tab last stored in
                // LastMenuLoadout.
                _loadoutToggleGroup.Select((int)LastMenuLoadout.Index);
                SetUILoadout((int)LastMenuLoadout.Index);
            }
        }
        
        /// <summary>
        /// Sets Show, which OnMenuTransitionOut clears, and loads the avatar with a position reset
        /// so it lands in the armory pose.
        /// </summary>
        protected override void OnMenuActive()
        {
            base.OnMenuActive();

            if (_animator != null)
            {
                _animator.SetBool(ShowParam, true);
            }

            if (FTUEService?.IsActive == true)
            {
                SetAvatarLoadout(0, true);
            }
            else
            {
                SetAvatarLoadout(LastMenuLoadout.Index, true);
            }
        }

        protected override void OnMenuTransitionOut()
        {
            base.OnMenuTransitionOut();

            AlertService.AlertAdded -= OnAlertAddedOrRemoved;
            AlertService.AlertRemoved -= OnAlertAddedOrRemoved;
            
            if (_animator != null)
            {
                _animator.SetBool(ShowParam, false);
            }
        }

        /// <summary>
        /// Released sprites are rebuilt on the next entry, because OnMenuTransitionIn calls SetPerk
        /// and SetUILoadout calls ConfigureArmorySlot.
        /// </summary>
        protected override void OnMenuDeactivated()
        {
            base.OnMenuDeactivated();

            if (_loadoutSlot != null)
            {
                _loadoutSlot.ClearSprites();
            }

            if (_perk != null && _perk.Card != null)
            {
                _perk.Card.ClearSprite();
            }
        }

        /// <summary>
        /// slot.ID indexes Loadouts directly. The context is written before the signal fires,
        /// carrying the loadout's current primary weapon ID and its slot.
        /// </summary>
        private void OnPrimarySelected(LoadoutSlotView slot)
        {
            if (slot != null)
            {
                LoadoutData loadout = _playerCache.UserData.Loadouts[slot.ID];
                if (_setActiveMenuSignal != null && loadout != null)
                {
                    SetArmoryContext(ArmorySelectionType.PrimaryWeapon, loadout.PrimaryID, slot.ID);
                    
                    _setActiveMenuSignal.Fire(ScreenTransitionType.Push, 
                        ScreenId.ArmoryWeaponList, true);
                }
            }
        }

        /// <summary>
        /// Mirrors OnPrimarySelected but stores the secondary weapon ID and type.
        /// </summary>
        private void OnSecondarySelected(LoadoutSlotView slot)
        {
            if (slot != null)
            {
                LoadoutData loadout = _playerCache.UserData.Loadouts[slot.ID];
                if (_setActiveMenuSignal != null && loadout != null)
                {
                    SetArmoryContext(ArmorySelectionType.SecondaryWeapon, loadout.SecondaryID, slot.ID);
                    
                    _setActiveMenuSignal.Fire(ScreenTransitionType.Push, ScreenId.ArmoryWeaponList, true);
                }
            }
        }

        /// <summary>
        /// The perk opens the same ArmoryWeaponList screen, marked with the Perk type. No slot is
        /// passed, so the context keeps its earlier Loadout.
        /// </summary>
        private void OnPerkSelected()
        {
            if (_armoryContext != null && _playerCache != null && _setActiveMenuSignal != null)
            {
                SetArmoryContext(ArmorySelectionType.Perk, _playerCache.UserData.Profile.PerkID);
                
                _setActiveMenuSignal.Fire(ScreenTransitionType.Push, ScreenId.ArmoryWeaponList, true);
            }
        }

        /// <summary>
        /// The pilot sound plays before the null checks, so it plays even when the push is skipped.
        /// </summary>
        private void OnEditPilotPressed()
        {
            SetArmoryContext(ArmorySelectionType.Pilot, _playerCache.UserData.Profile.AvatarID);
            AudioService.Play(_pilotButtonAudioEvent);
            
            if (_armoryContext != null && _playerCache != null && _setActiveMenuSignal != null)
            {
                SetArmoryContext(ArmorySelectionType.Pilot, _playerCache.UserData.Profile.AvatarID);
                
                _setActiveMenuSignal.Fire(ScreenTransitionType.Push, ScreenId.ArmoryPilot, true);
            }
        }

        /// <summary>
        /// Acts only when the tab changes. The Swap trigger and its sound depend on the animator
        /// being assigned, and a missing audio event is logged. The new index is then stored and
        /// the slot refreshed, and the avatar reloads without a position reset.
        /// </summary>
        private void OnTogglePressed(int tabIndex)
        {
            if (LastMenuLoadout.Index != tabIndex)
            {
                if (_animator != null)
                {
                    _animator.SetTrigger(SwapParam);

                    if (_loadoutToggleAudioEvent != null)
                    {
                        AudioService.Play(_loadoutToggleAudioEvent);
                    }
                    else
                    {
                        _logger.LogError($"{nameof(_loadoutToggleAudioEvent)} has not been found");
                    }
                }

                LastMenuLoadout.Index = tabIndex;
                SetUILoadout(tabIndex);
                SetAvatarLoadout(tabIndex);
            }
        }

        private void OnAlertAddedOrRemoved(AlertType type, int id)
        {
            // Besides weapon alerts, the enum's default value also triggers a refresh; all other
            // alert types are ignored.
            if (type == AlertType.Weapon || type == default(AlertType))
            {
                RefreshAlerts();
            }
        }
    }
}
