/*
 * Runs an armory screen where the player browses pilots (avatar types), flight suits (avatars),
 * skins and jet trails, previews them on a showcase model, buys them and equips them through a
 * server call. A single layout value (Pilot, Avatar, Skin, JetTrail) decides which of the three
 * spawned lists are filled, which animated areas show, and what the detail and buy panels
 * describe. The selected fields track what is being previewed. The equipped fields track what the
 * server confirmed, and after the menu opens they change only when an equip response reports
 * success, at which point they are re-read from the player profile. Call order matters: Awake
 * wires buttons, Initialize builds the lists and rarity-sorted arrays, transition-in seeds the
 * selection from the profile, and transition-out restores the model and clears the per-session
 * tables.
 */
using System;
using System.Collections.Generic;
using SYBEVAN.WebServices.Data;
using Source.Core.Audio;
using Source.Core.Caches;
using Source.Core.ResourceServices;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.User;
using Source.Core.WebServices.Responses.User;
using Source.Game.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Avatar = Source.Core.WebServices.Data.Avatar;

namespace Source.Game.UI.Menus.Armory
{
	public sealed class ArmoryPilotMenu : MenuView
	{
		/// <summary>
		/// Invalid is the default value and is set again on deactivation, so the next SetLayout
		/// call is never skipped as a repeat of the current layout.
		/// </summary>
		private enum Layout
		{
			Invalid, Pilot, Avatar, Skin, JetTrail
		}


		/// <summary>
		/// Hashed once so every SetBool/SetTrigger call reuses the integer IDs. Show toggles an
		/// area's visibility, Swap plays the detail-area change animation, and Selected marks the
		/// edit-skin button as active.
		/// </summary>
		private static readonly int ShowParam = Animator.StringToHash("Show");
		private static readonly int SwapParam = Animator.StringToHash("Swap");
		private static readonly int SelectedParam = Animator.StringToHash("Selected");

		private const string SkinText = "SKIN";
		private const string AvatarText = "FLIGHTSUIT";
		private const string JetTrailText = "JET TRAIL";
		/// <summary>
		/// Shown for 1.5 seconds by OnBuyPressed when a skin is bought in the Skin layout but its
		/// flight suit is not owned.
		/// </summary>
		private const string AvatarNotOwnedMessage = "You must own the Flightsuit to purchase this skin.";

		/// <summary>
		/// Filled by the dependency injection container before the menu is used; OnDestroy sets
		/// most of these back to null.
		/// </summary>
		[SYBEVAN.DependencyInjection.Inject]
		private Source.Core.Caches.IPlayerCache PlayerCache { get; set; } 

		[SYBEVAN.DependencyInjection.Inject]
		private ArmoryPilotEntryFactory PilotFactory { get; set; }

		[SYBEVAN.DependencyInjection.Inject]
		private ArmoryFlightSuitEntryFactory FlightSuitFactory { get; set; }

		[SYBEVAN.DependencyInjection.Inject]
		private ArmorySkinEntryFactory SkinFactory { get; set; }

		[SYBEVAN.DependencyInjection.Inject]
		private Source.Core.WebServices.IDataService DataService { get; set; }

		[SYBEVAN.DependencyInjection.Inject]
		private IVisualDataService VisualDataService { get; set; }

		[SYBEVAN.DependencyInjection.Inject]
		private LastMenuLoadout LastMenuLoadout { get; set; }
    
		[SYBEVAN.DependencyInjection.Inject]
		private CustomColors CustomColors { get; set; }

		[SYBEVAN.DependencyInjection.Inject]
		private Source.Core.Overlays.IMessageBox MessageBox { get; set; }

		[SYBEVAN.DependencyInjection.Inject]
		private BlockingMessage Message { get; set; }

		[SYBEVAN.DependencyInjection.Inject]
		private Spinner Spinner { get; set; }

		[SYBEVAN.DependencyInjection.Inject]
		private PurchaseHelper PurchaseHelper { get; set; }

		[SYBEVAN.DependencyInjection.Inject]
		private Source.Core.WebServices.IClientAPIService APIService { get; set; }

		[SYBEVAN.DependencyInjection.Inject]
		private Source.Core.Audio.IAudioService AudioService { get; set; }

		[SYBEVAN.DependencyInjection.Inject]
		private Source.Core.ArmajetClientService.AvatarChangeConfirmedSignal AvatarChangeConfirmedSignal { get; set; }

		[SYBEVAN.DependencyInjection.Inject]
		private AlertService AlertService { get; set; }

		/// <summary>
		/// Every animator and reference below is null-checked before use, so any of them may be
		/// left unassigned in the scene.
		/// </summary>
		[HeaderAttribute("Animators")]
		[SerializeField]
		private Animator _contentAnimator;

		[SerializeField]
		private Animator _pilotAreaAnimator;

		[SerializeField]
		private Animator _flightSuitAreaAnimator;

		[SerializeField]
		private Animator _skinAreaAnimator;

		[SerializeField]
		private Animator _detailAreaAnimator;

		[SerializeField]
		private Animator _equipAreaAnimator;

		[HeaderAttribute("References")]
		[SerializeField]
		private TMP_Text _pilotNameText;

		[SerializeField]
		private PressedButton _selectPilotButton;

		[SerializeField]
		private PressedButton _editSkinButton;

		[SerializeField]
		private Animator _editSkinAnimator;

		[SerializeField]
		private PressedButton _pressCharacterButton;

		[SerializeField]
		private TMP_Text _detailNameText;
		
		[SerializeField]
		private TMP_Text _detailRarityText;

		[SerializeField]
		private EquipButton _buyButton;

		/// <summary>
		/// Handed to PurchaseHelper so the buy button can show a spinner while a purchase is in
		/// flight.
		/// </summary>
		[SerializeField]
		private SpinnerTarget _buyButtonSpinnerTarget;

		[SerializeField]
		private ButtonCost _buyCost;

		[SerializeField]
		private SYBEVANToggleGroup _mainTabGroup;

		[SerializeField]
		private Transform _pilotListRoot;

		[SerializeField]
		private Transform _flightSuitListRoot;

		[SerializeField]
		private Transform _skinListRoot;

		/// <summary>
		/// Badge objects switched on and off by the Populate*Alert methods according to
		/// AlertService state.
		/// </summary>
		[HeaderAttribute("Alerts")]
		[SerializeField]
		private GameObject _flightSuitAlert;

		[SerializeField]
		private GameObject _jetTrailAlert;

		[SerializeField]
		private GameObject _skinAlert;

		[HeaderAttribute("Audio")]
		[SerializeField]
		private AudioEvent _pilotEquipAudioEvent;
		[SerializeField]
		private AudioEvent _flightSuitEquipAudioEvent;
		[SerializeField]
		private AudioEvent _skinEquipAudioEvent;
		[SerializeField]
		private AudioEvent _jetTrailEquipAudioEvent;
		[SerializeField]
		private AudioEvent _pilotButtonsAudioEvent;
		[SerializeField]
		private AudioEvent _buyButtonPressedAudioEvent;
		[SerializeField]
		private AudioEvent _purchaseSuccessAudioEvent;
		[SerializeField]
		private AudioEvent _purchaseDeniedAudioEvent;
		[SerializeField]
		private AudioEvent _purchaseCompletedAudioEvent;

		/// <summary>
		/// Each list spawns entries from its factory under its root transform; selecting an entry
		/// raises MaximizeToggled.
		/// </summary>
		private MaximizableList<PilotEntry> _pilotList;
		/// <summary>
		/// Holds flight suits in the Avatar and Skin layouts and jet trails in the JetTrail layout,
		/// so both kinds share one list and one selection handler.
		/// </summary>
		private MaximizableList<ArmoryWeaponEntry> _avatarList;
		private MaximizableList<ArmoryWeaponEntry> _skinList;

		/// <summary>
		/// What is currently previewed. It can differ from the equipped fields while the player
		/// browses unowned items or before an equip response arrives.
		/// </summary>
		private AvatarTypeData _selectedAvatarType;
		private Avatar _selectedAvatar;
		private AvatarSkinData _selectedSkin;
		private JetTrailData _selectedJetTrail;

		/// <summary>
		/// What the server last confirmed as equipped; used for the equipped markers and to restore
		/// the model on transition out.
		/// </summary>
		private Avatar _equippedAvatar;
		private AvatarSkinData _equippedSkin;
		private JetTrailData _equippedJetTrail;
		
		private Layout _layout;

		/// <summary>
		/// Rarity-ordered copies of the catalogue, built once in Initialize and filtered when the
		/// lists are populated.
		/// </summary>
		private Avatar[] _sortedAvatars;
		private AvatarSkinData[] _sortedSkins;
		private JetTrailData[] _sortedJetTrails;

		/// <summary>
		/// Created once in Awake, so every purchase passes the same delegate instead of allocating
		/// a new one.
		/// </summary>
		private ResponseHandler<PurchaseWithGameCurrencyResponse> _onPurchaseCompleted;

		// Used to store a pilot's last equipped avatar.
		private Dictionary<int, Avatar> _equippedPilotToAvatarTable;
		// Used to store an avatar's last equipped skin.
		private Dictionary<int, AvatarSkinData> _equippedAvatarToSkinTable; 

		/// <summary>
		/// Tells ReleaseAvatarList whether _avatarList currently holds jet trail icons or flight
		/// suit icons, so it uses the matching release call.
		/// </summary>
		private bool _wasAvatarListLastPopulatedWithJetTrails = false;

		public ArmoryPilotMenu()
		{
		}

		/// <summary>
		/// Listeners added here are removed in OnDestroy. The two tables are created here because
		/// transition-in writes to them.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			_equippedPilotToAvatarTable = new Dictionary<int, Avatar>();
			_equippedAvatarToSkinTable = new Dictionary<int, AvatarSkinData>();
			_onPurchaseCompleted = OnPurchaseCompleted;

			if (_mainTabGroup != null)
			{
				_mainTabGroup.TogglePressed += OnTabChanged;
			}

			if (_selectPilotButton != null)
			{
				_selectPilotButton.onClick.AddListener(OnSelectPilotPressed);
			}

			if (_editSkinButton != null)
			{
				_editSkinButton.onClick.AddListener(OnEditSkinPressed);
			}

			if (_buyButton != null)
			{
				_buyButton.onClick.AddListener(OnBuyPressed);
			}

			if (_pressCharacterButton != null)
			{
				_pressCharacterButton.onClick.AddListener(OnCharacterPressed);
			}
		}

		public override void Initialize()
		{
			base.Initialize();

			// The lists need the injected factories and logger, so they are built here rather than
			// in Awake.
			_pilotList = new MaximizableList<PilotEntry>(_logger, _pilotListRoot, PilotFactory);
			_pilotList.MaximizeToggled += OnPilotEntrySelected;
			_avatarList = new MaximizableList<ArmoryWeaponEntry>(_logger, _flightSuitListRoot, FlightSuitFactory);
			_avatarList.MaximizeToggled += OnAvatarEntrySelected;
			_skinList = new MaximizableList<ArmoryWeaponEntry>(_logger, _skinListRoot, SkinFactory);
			_skinList.MaximizeToggled += OnSkinEntrySelected;

			// Sort by rarity
			_sortedAvatars = DataService.Avatars.ToArray();
			// The comparator sorts by ascending RarityID; for example, rarities 2, 0, 1 come out
			// as 0, 1, 2. Array.Sort is not stable, so items of equal rarity keep no guaranteed
			// order.
			Array.Sort(_sortedAvatars, (a, b) => a.RarityID - b.RarityID);
			_sortedSkins = DataService.AvatarSkins.ToArray();
			Array.Sort(_sortedSkins, (a, b) => a.RarityID - b.RarityID);
			_sortedJetTrails = DataService.JetpackTrails.ToArray();
			Array.Sort(_sortedJetTrails, (a, b) => a.RarityID - b.RarityID);
		}

		protected override void OnMenuTransitionIn(object menuContext)
		{
			base.OnMenuTransitionIn(menuContext);

			// Subscribed on every transition in and removed on transition out, so alert badges are
			// refreshed only while the menu is shown.
			AlertService.AlertAdded += OnAlertAddedOrRemoved;
			AlertService.AlertRemoved += OnAlertAddedOrRemoved;

			// Populate selection type variables with equipped pilot info from profile
			var avatarID = PlayerCache.UserData.Profile.AvatarID;
			var avatarSkinID = PlayerCache.UserData.Profile.AvatarSkinID;
			var jetID = PlayerCache.UserData.Profile.JetID;
			// Seeds the selected type, suit, skin and jet trail from the profile; a skin ID of 0
			// falls back to the suit's base skin.
			UpdateSelectionVariables(avatarID, avatarSkinID, jetID);

			// At this point the selection matches the profile, so it also becomes the equipped
			// state.
			_equippedAvatar = _selectedAvatar;
			_equippedSkin = _selectedSkin;
			_equippedJetTrail = _selectedJetTrail;

			// Records the current suit for its pilot type and the current skin for that suit, so
			// switching pilots or suits later returns to them first.
			UpdateLastEquippedPilotTable(_selectedAvatar, _selectedSkin);
			
			if (_mainTabGroup != null)
			{
				// The Pilot layout set below deselects the tabs again, because tabs describe
				// flight suits and jet trails.
				_mainTabGroup.Select(0);
			}

			if (_contentAnimator != null)
			{
				_contentAnimator.SetBool(ShowParam, true);
			}

			AvatarShowcase.AnimatePilotPose();
			
			// _layout is Invalid on a fresh or deactivated menu, so this call is never ignored as
			// a repeat.
			SetLayout(Layout.Pilot);
			
			PopulateAvatarAlert();
			PopulateJetTrailAlert();
		}

		/// <summary>
		/// Overwrites any earlier entry: the pilot type ID maps to the suit, and the suit ID maps
		/// to the skin. GetSelectionAvatar and GetSelectionSkin read these tables first.
		/// </summary>
		private void UpdateLastEquippedPilotTable(Avatar avatar, AvatarSkinData skin)
		{
			_equippedPilotToAvatarTable[avatar.AvatarTypeID] = avatar;
			_equippedAvatarToSkinTable[avatar.ID] = skin;
		}

		private void UpdateSelectionVariables(int avatarID, int skinID, int jetTrailID)
		{
			// A new lookup happens only when nothing is selected or the ID differs, so an
			// unchanged selection keeps its existing object.
			if (_selectedAvatar == null || _selectedAvatar.ID != avatarID)
			{
				_selectedAvatar = DataService.GetAvatar(avatarID);
			}
			
			if (_selectedAvatar != null)
			{
				// If GetAvatar finds nothing, _selectedAvatar becomes null and the previous pilot
				// type is left in place.
				if (_selectedAvatarType == null || _selectedAvatarType.ID != _selectedAvatar.AvatarTypeID)
				{
					_selectedAvatarType = DataService.GetAvatarType(_selectedAvatar.AvatarTypeID);
				}
			}

			// Select the tiger or base skin if the skinID is 0,
			// Other wise find the specific avatar skin
			// This protects against being unable to equip flightsuits
			if (skinID == 0)
			{
				_selectedSkin = DataService.GetBaseSkin(avatarID);
			}
			else if (_selectedSkin == null || _selectedSkin.ID != skinID)
			{
				_selectedSkin = DataService.GetAvatarSkin(skinID);
			}

			if (_selectedJetTrail == null || _selectedJetTrail.ID != jetTrailID)
			{
				_selectedJetTrail = DataService.GetJetTrail(jetTrailID);
			}
		}

		/// <summary>
		/// Runs after transition-in has seeded _selectedAvatar. resetPosition is true, so
		/// OnAvatarLoaded gets playWarp false and the showcase is not hidden first. No spinner
		/// counter is passed.
		/// </summary>
		protected override void OnMenuActive()
		{
			// We want to call this after  SetActive in the transition in, so the avatar model has already been loaded.
			var avatarID = _selectedAvatar.ID;
			var avatarSkinID = PlayerCache.UserData.Profile.AvatarSkinID;
			int jetID = PlayerCache.UserData.Profile.JetID;
			SetAvatarModelLoadout(avatarID, avatarSkinID, jetID, null, true);
			
			if (_selectedAvatar != null)
			{
				SetAvatarName(_selectedAvatarType);
			}
		}

		/// <summary>
		/// Hides every animated area, ends the jet trail pose, and puts the model back to the
		/// equipped loadout.
		/// </summary>
		protected override void OnMenuTransitionOut()
		{
			base.OnMenuTransitionOut();

			AlertService.AlertAdded -= OnAlertAddedOrRemoved;
			AlertService.AlertRemoved -= OnAlertAddedOrRemoved;

			if (_contentAnimator != null)
			{
				_contentAnimator.SetBool(ShowParam, false);
			}

			if (_pilotAreaAnimator != null)
			{
				_pilotAreaAnimator.SetBool(ShowParam, false);
			}

			if (_flightSuitAreaAnimator != null)
			{
				_flightSuitAreaAnimator.SetBool(ShowParam, false);
			}

			if (_skinAreaAnimator != null)
			{
				_skinAreaAnimator.SetBool(ShowParam, false);
			}

			if (_detailAreaAnimator != null)
			{
				_detailAreaAnimator.SetBool(ShowParam, false);
			}

			if (_equipAreaAnimator != null)
			{
				_equipAreaAnimator.SetBool(ShowParam, false);
			}

			AvatarShowcase.StopJetTrailPose();
			
			// Reset the avatar model to match whatever is last equipped
			if ((_equippedAvatar.ID != _selectedAvatar.ID || _selectedSkin.ID != _equippedSkin.ID))
			{
				SetAvatarModelLoadout(_equippedAvatar.ID, _equippedSkin.ID, _equippedJetTrail.ID, null);
			}

			// Clearing the tables makes the next visit pick suits and skins from the profile again
			// instead of from this session's choices.
			_equippedPilotToAvatarTable.Clear();
			_equippedAvatarToSkinTable.Clear();
		}

		/// <summary>
		/// Releases the icons held by all three lists. The Invalid layout and the reset flag make
		/// the next opening rebuild everything.
		/// </summary>
		protected override void OnMenuDeactivated()
		{
			base.OnMenuDeactivated();

			ReleasePilotList();
			ReleaseAvatarList();
			ReleaseSkinList();

			// Invalidate layout
			_layout = Layout.Invalid;

			_wasAvatarListLastPopulatedWithJetTrails = false;
		}

		/// <summary>
		/// The MaximizeToggled unsubscriptions below use the lists created in Initialize, so
		/// Initialize must have run before destruction.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (_mainTabGroup != null)
			{
				_mainTabGroup.TogglePressed -= OnTabChanged;
			}

			if (_selectPilotButton != null)
			{
				_selectPilotButton.onClick.RemoveListener(OnSelectPilotPressed);
			}

			if (_editSkinButton != null)
			{
				_editSkinButton.onClick.RemoveListener(OnEditSkinPressed);
			}

			if (_buyButton != null)
			{
				_buyButton.onClick.RemoveListener(OnBuyPressed);
			}

			if (_pressCharacterButton != null)
			{
				_pressCharacterButton.onClick.RemoveListener(OnCharacterPressed);
			}

			if (AlertService != null)
			{
				AlertService.AlertAdded -= OnAlertAddedOrRemoved;
				AlertService.AlertRemoved -= OnAlertAddedOrRemoved;
			}

			_pilotList.MaximizeToggled -= OnPilotEntrySelected;
			_avatarList.MaximizeToggled -= OnAvatarEntrySelected;
			_skinList.MaximizeToggled -= OnSkinEntrySelected;

			PlayerCache = null;
			PilotFactory = null;
			FlightSuitFactory = null;
			SkinFactory = null;
			DataService = null;
			VisualDataService = null;
			LastMenuLoadout = null;
			CustomColors = null;
			MessageBox = null;
			Message = null;
			PurchaseHelper = null;
			APIService = null;
			AudioService = null;
			AvatarChangeConfirmedSignal = null;
		}

		// Layout
		private void SetLayout(Layout layout, bool force = false)
		{
			// Central state switch. It releases the lists of the section being left, rebuilds the
			// lists of the new layout, updates the showcase pose, and sets area visibility. force
			// lets OnPurchaseCompleted rebuild the same layout to refresh ownership.
			var oldLayout = _layout;
			// Don't change layout if it isn't different from previous, unless forcing to set the layout
			if (!force && layout == oldLayout)
			{
				return;
			}

			// _layout is assigned before the populate calls because PopulateDetailArea reads it to
			// pick the rarity label suffix.
			_layout = layout;

			// Releasing the subsection on transitioning away.
			if (oldLayout == Layout.Skin)
			{
				ReleaseSkinList();
			}
			else if (oldLayout == Layout.Avatar && layout != Layout.Skin)
			{
				ReleaseAvatarList();
			}
			else if (oldLayout == Layout.JetTrail)
			{
				ReleaseAvatarList();
			}

			switch (layout)
			{
				case Layout.Pilot:
					// The pilot list is rebuilt on every entry, so equipped and alert flags
					// reflect the current state.
					ReleasePilotList();
					PopulatePilotList();

					SetAvatarName(_selectedAvatarType);

					if (_mainTabGroup != null)
					{
						_mainTabGroup.DeselectAll(); // Deselect tabs, since these are supposed to show flight suit info
					}

					if (_equipAreaAnimator != null)
					{
						_equipAreaAnimator.SetBool(ShowParam, false); // Hide equip and buy buttons
					}

					break;
				case Layout.Skin:
					// Both lists are released and rebuilt even when coming from Avatar, so the
					// suit entries pick up the current selected and equipped flags.
					ReleaseAvatarList();
					ReleaseSkinList();

					// The skin view lists the suits of the selected pilot and the skins of the
					// selected suit, so both selections must be non-null here.
					PopulateAvatarList(_selectedAvatarType.ID);
					PopulateSkinList(_selectedAvatar.ID);
					PopulateDetailArea(_selectedSkin.Name, _selectedSkin.RarityID);

					PopulateBuyArea(_selectedSkin);

					PopulateSkinAlert();

					if (_mainTabGroup != null)
					{
						_mainTabGroup.DeselectAll(); // Deselect tabs, since these are supposed to show skin info
					}

					break;
				case Layout.Avatar:
					ReleaseAvatarList();

					PopulateAvatarList(_selectedAvatarType.ID);
					PopulateDetailArea(_selectedAvatar.Name, _selectedAvatar.RarityID);

					PopulateBuyArea(_selectedAvatar);

					PopulateAvatarAlert();

					if (_mainTabGroup != null)
					{
						_mainTabGroup.Select(0); // Select flight suit tab
					}

					break;
				case Layout.JetTrail:
					// Jet trails are spawned into _avatarList, and PopulateJetTrailList sets the
					// flag that later selects the jet trail release path.
					ReleaseAvatarList();

					PopulateJetTrailList();
					PopulateDetailArea(_selectedJetTrail.Name, _selectedJetTrail.RarityID);

					PopulateBuyArea(_selectedJetTrail);

					if (_mainTabGroup != null)
					{
						_mainTabGroup.Select(1); // Select jet trail tab
					}

					break;
				default:
					LogError("Unsupported layout: " + layout);
					break;
			}

			// If we are on a jet trail layout we should change the jet trail to the selected one
			if (_layout == Layout.JetTrail)
			{
				AvatarShowcase.ChangeJetTrail(_selectedJetTrail.ID);
				AvatarShowcase.AnimateJetTrailPose();
			}
			else if (oldLayout == Layout.JetTrail)
			{
				AvatarShowcase.StopJetTrailPose();
				AvatarShowcase.AnimatePilotPose();
			}

			// Fix up areas being visible
			if (_pilotAreaAnimator != null)
			{
				_pilotAreaAnimator.SetBool(ShowParam, layout == Layout.Pilot);
			}

			if (_flightSuitAreaAnimator != null)
			{
				// The flight suit area also hosts the jet trail list, so it is shown for all three
				// item layouts.
				_flightSuitAreaAnimator.SetBool(ShowParam, layout == Layout.Avatar || layout == Layout.JetTrail || layout == Layout.Skin);
			}

			if (_skinAreaAnimator != null)
			{
				_skinAreaAnimator.SetBool(ShowParam, layout == Layout.Skin);
			}

			if (_detailAreaAnimator != null)
			{
				_detailAreaAnimator.SetBool(ShowParam, layout == Layout.Avatar || layout == Layout.JetTrail || layout == Layout.Skin);
			}
			
			// Fix up the change skin button
			if (_editSkinButton != null)
			{
				// Skin editing applies to flight suits only, so the button is hidden in the Pilot
				// and JetTrail layouts.
				_editSkinButton.gameObject.SetActive(layout == Layout.Skin || layout == Layout.Avatar);
			}

			// Checked after the SetActive call above, so the Selected flag is set only while the
			// button is visible.
			if (_editSkinAnimator != null && _editSkinAnimator.isActiveAndEnabled)
			{
				_editSkinAnimator.SetBool(SelectedParam, layout == Layout.Skin);
			}
		}

		/// <summary>
		/// A suit is purchasable when the player has no record of it or does not own it. A null
		/// suit leaves the buy area as it was.
		/// </summary>
		private void PopulateBuyArea(Avatar avatar)
		{
			// Populate avatar buy
			if (avatar == null)
			{
				return;
			}

			var playerAvatar = PlayerCache.GetAvatarData(avatar.ID);
			var avatarPurchasable = playerAvatar == null || !playerAvatar.IsOwned;

			PopulateBuyArea(avatar.BundleID, avatarPurchasable);
		}

		private void PopulateBuyArea(JetTrailData jetTrail)
		{
			// Populate jet trail buy
			if (jetTrail == null)
			{
				return;
			}

			var playerAvatar = PlayerCache.GetJetData(jetTrail.ID);
			var avatarPurchasable = playerAvatar == null || !playerAvatar.IsOwned;

			PopulateBuyArea(jetTrail.BundleID, avatarPurchasable);
		}

		/// <summary>
		/// Rarity 0 skins are never purchasable, even when not owned; for example, rarity 0 with no
		/// player record gives false. The same skins get an empty entry in CreateSkinEntry.
		/// </summary>
		private void PopulateBuyArea(AvatarSkinData skin)
		{
			// Populate skin buy
			if (skin == null)
			{
				return;
			}

			var playerSkin = PlayerCache.GetSkinData(skin.ID);
			var skinPurchasable = skin.RarityID != 0 && (playerSkin == null || !playerSkin.IsOwned);

			PopulateBuyArea(skin.BundleID, skinPurchasable);
		}

		/// <summary>
		/// The equip area is shown only for purchasable items. The cost is filled only then, and a
		/// missing or zero bundle shows as unaffordable because ToBundle returns null.
		/// </summary>
		private void PopulateBuyArea(int bundleID, bool isPurchasable)
		{
			// Show check if purchasable
			if (_equipAreaAnimator != null)
			{
				_equipAreaAnimator.SetBool(ShowParam, isPurchasable);
			}

			// Populate cost if purchasable
			if (isPurchasable && _buyCost != null)
			{
				var bundle = ToBundle(bundleID);
				var canAfford = CanAfford(bundle);
				_buyCost.Populate(bundle, canAfford, true);
			}
		}

		private void PopulatePilotList()
		{
			// Pilots follow DataService order rather than rarity; pilot types with no flight suit
			// are skipped by CreatePilotListEntry.
			var pilotTypes = DataService.AvatarTypes;
			for (int i = 0; i < pilotTypes.Count; i++)
			{
				var pilotType = pilotTypes[i];
				CreatePilotListEntry(pilotType, _selectedAvatarType.ID);
			}
		}

		private void PopulateAvatarList(int avatarTypeID)
		{
			_wasAvatarListLastPopulatedWithJetTrails = false;
			// Filtering the rarity-sorted array keeps the suits of one pilot in ascending rarity.
			foreach (var avatar in _sortedAvatars)
			{
				if (avatar.AvatarTypeID == avatarTypeID)
				{
					CreateAvatarEntry(avatar, _selectedAvatar.ID);
				}
			}
		}

		private void PopulateSkinList(int avatarID)
		{
			foreach (var skin in _sortedSkins)
			{
				if (skin.AvatarID == avatarID)
				{
					CreateSkinEntry(skin, _selectedSkin.ID);
				}
			}
		}

		private void PopulateJetTrailList()
		{
			_wasAvatarListLastPopulatedWithJetTrails = true;
			// Every jet trail is listed; trails are not tied to a pilot or suit.
			foreach (var jetTrail in _sortedJetTrails)
			{
				CreateJetTrailEntry(jetTrail, _selectedJetTrail.ID);
			}
		}

		private void CreatePilotListEntry(AvatarTypeData avatarType, int selectedAvatarTypeID)
		{
			// The pilot icon comes from the suit GetSelectionAvatar would pick, so it shows the
			// suit the player would switch to.
			if (avatarType == null)
			{
				LogError("Avatar is null");
				return;
			}

			var loadoutAvatar = DataService.GetAvatar(PlayerCache.UserData.Profile.AvatarID);
			var selectionAvatar = GetSelectionAvatar(avatarType.ID, loadoutAvatar);
			if (selectionAvatar == null)
			{
				Log($"Could not find a base flight suit for the pilot {avatarType.AvatarType}, hiding it.");
				return;
			}

			// The entry is spawned before PopulateEntry so the icon callback can refer to it.
			var entry = _pilotList.Spawn();

			var id = avatarType.ID;
			// Equipped is decided by pilot type, so a pilot is marked when any of its suits is
			// equipped.
			var isEquipped = id == _equippedAvatar.AvatarTypeID;
			var isAlerted = AlertService.HasAvatarAlertForPilot(id);

			if (selectionAvatar != null)
			{
				var visualData = VisualDataService.GetAvatar(selectionAvatar.ID);
				if (visualData != null)
				{
					// Only a null asset name counts as missing here; the jet trail path also
					// treats an empty name as missing.
					if (visualData.AvatarTypeIcon.AssetName != null)
					{
						// We have data, so populate the entry
						PopulateEntry(entry, id, false, false, isEquipped, isAlerted);
						// The entry is populated before the load starts so the callback has data
						// to update. A not-fully-loaded report shows the downloading state;
						// otherwise the sprite is set.
						VisualDataService.LoadAvatarIcon(visualData, (sprite2, fullyLoaded) => {
							if (!fullyLoaded) 
								entry.SetDownloading();
							else 
								entry.SetImage(sprite2);
						});
						return;
					}
				}

				// Without an icon the entry is still populated, so the pilot stays selectable
				// without an image.
				LogError("No icon to load for avatar id: " + selectionAvatar.ID);
				PopulateEntry(entry, id, false, false, isEquipped, isAlerted);
			}
		}

		// For use with pilot entries. 
		// Note: The entry MUST have already been allocated
		private void PopulateEntry(PilotEntry entry, int id, bool desaturate, bool isLocked, bool isEquipped, bool isAlerted)
		{
			if (entry == null)
			{
				return;
			}

			entry.Populate(id, null, desaturate, isLocked, isEquipped, Spinner);
			entry.SetAlerted(isAlerted);
		}

		// For use with avatar or skin entries. 
		// Note: Avatar or entry MUST have already been allocated
		private void PopulateEntry(ArmoryWeaponEntry entry, int id, 
			bool desaturate, bool isLocked, bool isSelected, bool isEquipped, Color rarityColor, bool isAlerted)
		{
			if (entry == null)
			{
				return;
			}
			
			entry.Populate(id, (string)null, desaturate, isLocked, isSelected, isEquipped, rarityColor, Spinner);
			entry.SetAlerted(isAlerted);
		}

		private void CreateAvatarEntry(Avatar avatar, int selectedAvatarID)
		{
			if (avatar == null)
			{
				LogError("Avatar is null");
				return;
			}

			var entry = _avatarList.Spawn();

			var id = avatar.ID;
			var playerAvatar = PlayerCache.GetAvatarData(id);
			// Unowned suits are both locked and desaturated, because isLocked is passed for both
			// flags below.
			var isLocked = playerAvatar == null || !playerAvatar.IsOwned;
			var isSelected = id == selectedAvatarID;
			var isEquipped = id == _equippedAvatar.ID;
			var rarityColor = ToRarityColor(avatar.RarityID);
			// A suit's badge shows for its own alert or for any alert on its skins, so skin alerts
			// are visible from the suit list.
			var isAlerted = AlertService.HasAlert(AlertType.Avatar, id) || AlertService.HasSkinAlertForAvatar(id);

			var visualData = VisualDataService.GetAvatar(id);
			if (visualData != null)
			{
				if (visualData.AvatarTypeIcon.AssetName != null)
				{
					PopulateEntry(entry, id, isLocked, isLocked, isSelected, isEquipped, rarityColor, isAlerted);
					VisualDataService.LoadAvatarIcon(visualData, (sprite2, fullyLoaded) => {
						if (!fullyLoaded) 
							entry.SetDownloading();
						else 
							entry.SetImage(sprite2);
					});
					return;
				}
			}

			LogError($"No icon to load for avatar {avatar.ID}:{visualData?.AvatarTypeIcon.AssetName}");
			PopulateEntry(entry, id, isLocked, isLocked, isSelected, isEquipped, rarityColor, isAlerted);
		}

		private void CreateSkinEntry(AvatarSkinData skin, int selectedSkinID)
		{
			if (skin == null)
			{
				LogError("Avatar is null");
				return;
			}

			var entry = _skinList.Spawn();

			var id = skin.ID;
			var playerSkin = PlayerCache.GetSkinData(id);
			var isLocked = playerSkin == null || !playerSkin.IsOwned;
			var isSelected = id == selectedSkinID;
			var isEquipped = id == _equippedSkin.ID;
			var rarityColor = ToRarityColor(skin.RarityID);
			var isAlerted = AlertService.HasAlert(AlertType.Skin, id);

			var visualData = VisualDataService.GetAvatarSkin(id);
			// Rarity 0 skins get an empty entry without an icon load or alert; ReleaseSkinList
			// skips the same skins because nothing was loaded for them.
			if (skin.RarityID == 0)
			{
				entry.PopulateEmpty(skin.ID, isLocked, isSelected, isEquipped, rarityColor, Spinner);
				return;
			}
			
			if (visualData != null)
			{
				if (visualData.SkinIcon.AssetName != null)
				{
					PopulateEntry(entry, id, isLocked, isLocked, isSelected, isEquipped, rarityColor, isAlerted);
					VisualDataService.LoadAvatarSkinIcon(visualData, (sprite2, fullyLoaded) => {
						if (!fullyLoaded) 
							entry.SetDownloading();
						else 
							entry.SetImage(sprite2);
					});
					return;
				}
			}

			LogError($"No icon to load for skin {skin.ID}:{visualData?.SkinIcon.AssetName}");
			PopulateEntry(entry, id, isLocked, isLocked, isSelected, isEquipped, rarityColor, isAlerted);
		}

		private void CreateJetTrailEntry(JetTrailData jetTrail, int selectedJetTrailID)
		{
			if (jetTrail == null)
			{
				LogError("jetTrail is null");
				return;
			}
			
			// Jet trail entries go into the shared _avatarList, which the flag set in
			// PopulateJetTrailList tracks.
			var entry = _avatarList.Spawn();

			var id = jetTrail.ID;
			var playerJetData = PlayerCache.GetJetData(id);
			var isLocked = playerJetData == null || !playerJetData.IsOwned;
			var isSelected = id == selectedJetTrailID;
			var isEquipped = id == _equippedJetTrail.ID;
			var rarityColor = ToRarityColor(jetTrail.RarityID);
			var isAlerted = AlertService.HasAlert(AlertType.JetTrail, id);

			var visualData = VisualDataService.GetJetTrail(id);
			if (visualData != null)
			{
				if (!string.IsNullOrEmpty(visualData.Icon.AssetName))
				{
					PopulateEntry(entry, id, isLocked, isLocked, isSelected, isEquipped, rarityColor, isAlerted);
					VisualDataService.LoadAvatarJetTrailIcon(visualData, (sprite2, fullyLoaded) => {
						if (!fullyLoaded) 
							entry.SetDownloading();
						else 
							entry.SetImage(sprite2);
					});
					return;
				}
			}

			// The log shows the menu prefab name because the icon name was empty or the visual
			// data was missing.
			LogError($"No icon to load for jet trail {id}:{visualData?.MenuPrefab.AssetName}");
			PopulateEntry(entry, id, isLocked, isLocked, isSelected, isEquipped, rarityColor, isAlerted);
		}

		private Avatar GetSelectionAvatar(int avatarTypeID, Avatar loadoutAvatar)
		{
			// Order of choice: this session's table, then the profile suit if it belongs to this
			// pilot, then the first owned suit in rarity order, then the first suit of the pilot.
			// Example: suits A (rarity 0, unowned) and B (rarity 1, owned) give B; if neither is
			// owned, A. Returns null when the pilot has no suits.
			Avatar selectionAvatar = null;
			// Find which avatar should be used when switching pilot types
			if (_equippedPilotToAvatarTable.ContainsKey(avatarTypeID))
			{
				// If the pilot has already been equipped this session and changed the avatar, use that one
				selectionAvatar = _equippedPilotToAvatarTable[avatarTypeID];
			}
			else if (loadoutAvatar != null && avatarTypeID == loadoutAvatar.AvatarTypeID)
			{
				selectionAvatar = loadoutAvatar;
			}
			else
			{
				// If there's no current avatar of this type, iterate over ordered avatar list and find the first owned avatar
				Avatar fallback = null;
				for (int i = 0; i < _sortedAvatars.Length; ++i)
				{
					if (_sortedAvatars[i].AvatarTypeID == avatarTypeID)
					{
						if (fallback == null)
						{
							fallback = _sortedAvatars[i];
						}

						var playerAvatar = PlayerCache.GetAvatarData(_sortedAvatars[i].ID);
						if (playerAvatar != null && playerAvatar.IsOwned)
						{
							// If we find an owned one we break and assign it anyway
							selectionAvatar = _sortedAvatars[i];
							break;
						}
					}
				}

				if (selectionAvatar == null)
				{
					// fallback is the first avatar of this pilot type
					selectionAvatar = fallback;
				}

				if (selectionAvatar == null)
				{
					LogError("There's no avatars whatsoever for pilot: " + avatarTypeID);
				}
			}

			return selectionAvatar;
		}

		private AvatarSkinData GetSelectionSkin(int avatarID, AvatarSkinData loadoutSkin)
		{
			// Order of choice: this session's table, then the profile skin if it belongs to this
			// suit, then the suit's base skin. Returns null, after logging, when none is found.
			AvatarSkinData selectionSkin = null;
			// Find which skin should be used when switching avatar types
			if (_equippedAvatarToSkinTable.ContainsKey(avatarID))
			{
				// If the avatar has already been equipped this session and changed the skin, use that one
				selectionSkin = _equippedAvatarToSkinTable[avatarID];
			}
			else if (loadoutSkin != null && avatarID == loadoutSkin.AvatarID)
			{
				selectionSkin = loadoutSkin;
			}
			else
			{
				selectionSkin = DataService.GetBaseSkin(avatarID);
			}

			if (selectionSkin == null)
			{
				LogError("There's no skins whatsoever for avatar: " + avatarID);
			}

			return selectionSkin;
		}

		private void SetAvatarName(AvatarTypeData avatarType)
		{
			if (avatarType == null)
			{
				return;
			}

			if (_pilotNameText != null)
			{
				_pilotNameText.text = avatarType.AvatarType;
			}
		}

		private void SetAvatarModelLoadout(int avatarID, int skinID, int jetID, ReferenceCounter counter, bool resetPosition = false)
		{
			// The model is shown holding the primary weapon of the last loadout viewed in menus,
			// or -1 when that index is out of range.
			var primary = GetPrimaryWeaponID(LastMenuLoadout.Index);

			// resetPosition decides if we hide the avatar before transitioning it in again
			// This avoids it warping around while the pad is moving away
			if (resetPosition)
			{
				AvatarShowcase.SetAvatarAndWeapon(avatarID, skinID, primary, jetID, () => OnAvatarLoaded(false), counter);
			}
			else
			{
				AvatarShowcase.SetAvatarAndWeapon(avatarID, skinID, primary, jetID, () => OnAvatarLoaded(true), counter);
			}
		}

		private int GetPrimaryWeaponID(int loadoutIndex)
		{
			int primaryID = -1;
			var userLoadouts = PlayerCache.UserData.Loadouts;
			// For example, with 3 loadouts, index 3 or -1 returns -1.
			if (loadoutIndex >= 0 && loadoutIndex < userLoadouts.Length)
			{
				primaryID = userLoadouts[loadoutIndex].PrimaryID;
			}
			
			return primaryID;
		}

		private Color ToRarityColor(int rarityID)
		{
			// Only the palette's ModName color is used for rarity tinting.
			var palette = WeaponUtils.RarityToColorPalette(CustomColors, Logger, rarityID);
			return palette.ModName;
		}

		// Unused implementations
		protected override void PlaceScreen(ScreenPlacement from, ScreenPlacement to, float interpolant)
		{
		}

		protected override void PlaceScreen(ScreenPlacement placement)
		{
		}

		// Styling
		private void PopulateDetailArea(string name, int rarityID)
		{
			// The suffix depends on _layout, so callers must set the layout first. For example, in
			// Avatar layout the rarity name gets " FLIGHTSUIT" appended. In Pilot layout an error
			// is logged and the bare rarity name is shown.
			WeaponUtils.GetRarityDisplayValues(CustomColors, rarityID, out string rarityName, out Color rarityColor);
			
			switch (_layout)
			{
				case Layout.Avatar:
					rarityName += " " + AvatarText;
					break;
				case Layout.Skin:
					rarityName += " " + SkinText;
					break;
				case Layout.JetTrail:
					rarityName += " " + JetTrailText;
					break;
				case Layout.Pilot:
				default:
					LogError("Unsupported layout: " + _layout);
					break;
			}

			if (_detailNameText != null)
			{
				_detailNameText.text = name;
			}
			
			if (_detailRarityText != null)
			{
				_detailRarityText.text = rarityName;
				_detailRarityText.color = rarityColor;
			}
		}

		private int GetSelectedBundleID(Layout layout)
		{
			// Returns 0 for Pilot or Invalid; ToBundle then logs and returns null, which makes
			// OnBuyPressed stop.
			var bundleID = 0;
			
			// Identify right bundle
			switch (layout)
			{
				case Layout.Skin:
					bundleID = _selectedSkin.BundleID;
					break;
				case Layout.Avatar:
					bundleID = _selectedAvatar.BundleID;
					break;
				case Layout.JetTrail:
					bundleID = _selectedJetTrail.BundleID;
					break;
				case Layout.Pilot:
				default:
					LogError("Cannot buy in this layout: " + _layout);
					break;
			}

			return bundleID;
		}

		private StoreBundleData ToBundle(int bundleID)
		{
			StoreBundleData bundle = null;
			// Bundle ID 0 means no bundle, so no lookup is made and the not-found error is logged.
			if (bundleID != 0)
			{
				bundle = DataService.GetStoreBundleData(bundleID);
			}

			if (bundle == null)
			{
				LogError("The bundle could not be found: " + bundleID);
			}

			return bundle;
		}

		private bool CanAfford(StoreBundleData bundleData)
		{
			if (bundleData == null)
			{
				return false;
			}

			bool canAfford;
			// Gold takes precedence: Paragon is checked only when PriceGold is not positive, and a
			// bundle with neither price counts as unaffordable. Example: PriceGold 0, PriceParagon
			// 50 and Paragon 40 gives false.
			if (bundleData.PriceGold > 0)
			{
				var goldPrice = bundleData.PriceGold;
				canAfford = PlayerCache.UserData.Profile.Gold >= goldPrice;
			}
			else if (bundleData.PriceParagon > 0)
			{
				var paragonPrice = bundleData.PriceParagon;
				canAfford = PlayerCache.UserData.Profile.Paragon >= paragonPrice;
			}
			else
			{
				canAfford = false;
			}

			return canAfford;
		}

		#region Alerts

		private void PopulateAvatarAlert()
		{
			if (_flightSuitAlert != null)
			{
				// The flight suit tab badge reflects alerts for any suit of the selected pilot.
				_flightSuitAlert.SetActive(AlertService.HasAvatarAlertForPilot(_selectedAvatarType.ID));
			}
		}

		private void PopulateSkinAlert()
		{
			if (_skinAlert != null)
			{
				_skinAlert.SetActive(AlertService.HasSkinAlertForAvatar(_selectedAvatar.ID));
			}
		}

		private void PopulateJetTrailAlert()
		{
			if (_jetTrailAlert != null)
			{
				// The jet trail tab badge shows when any jet trail alert exists, whatever the
				// selection.
				_jetTrailAlert.SetActive(AlertService.HasAnyAlertsOfType(AlertType.JetTrail));
			}
		}

		private void UpdatePilotEntryAlert(int avatarTypeID)
		{
			// Linear search; only the first entry with a matching ID is updated.
			for (var index = 0; index < _pilotList.Count; index++)
			{
				if (_pilotList[index].ID == avatarTypeID)
				{
					var hasAlert = AlertService.HasAvatarAlertForPilot(avatarTypeID);
					_pilotList[index].SetAlerted(hasAlert);
					break;
				}
			}
		}

		private void UpdateAvatarEntryAlert(int avatarID)
		{
			for (var index = 0; index < _avatarList.Count; index++)
			{
				if (_avatarList[index].ID == avatarID)
				{
					// We need to check if it has a skin alert because we need to display the menu alert that a skin is ready to be bought
					var hasAlert = AlertService.HasAlert(AlertType.Avatar, avatarID) || AlertService.HasSkinAlertForAvatar(avatarID);
					_avatarList[index].SetAlerted(hasAlert);
					break;
				}
			}
		}

		private void UpdateSkinEntryAlert(int skinID)
		{
			for (var index = 0; index < _skinList.Count; index++)
			{
				if (_skinList[index].ID == skinID)
				{
					var hasAlert = AlertService.HasAlert(AlertType.Skin, skinID);
					_skinList[index].SetAlerted(hasAlert);
					break;
				}
			}
		}

		private void UpdateJetTrailEntryAlert(int jetTrailID)
		{
			// Searches _avatarList because jet trail entries are spawned there.
			for (var index = 0; index < _avatarList.Count; index++)
			{
				if (_avatarList[index].ID == jetTrailID)
				{
					var hasAlert = AlertService.HasAlert(AlertType.JetTrail, jetTrailID);
					_avatarList[index].SetAlerted(hasAlert);
					break;
				}
			}
		}

		#endregion
		
		private void ReleasePilotList()
		{
			// Pilot icons were loaded from the selection suit's visual data, so the same selection
			// is recomputed here to find what to release.
			for (int i = 0; i < _pilotList.Count; ++i)
			{
				var loadoutAvatar = DataService.GetAvatar(PlayerCache.UserData.Profile.AvatarID);
				var data = GetSelectionAvatar(_pilotList[i].ID, loadoutAvatar);
				var visualData = VisualDataService.GetAvatar(data.ID);
				VisualDataService.ReleaseAvatarIcon(visualData, _pilotList[i].Sprite);
			}

			_pilotList.Clear();
		}

		private void ReleaseAvatarList()
		{
			// The flag chooses between the suit and jet trail release calls, matching what the
			// list was last filled with.
			if (!_wasAvatarListLastPopulatedWithJetTrails)
			{
				for (int i = 0; i < _avatarList.Count; ++i)
				{
					var data = VisualDataService.GetAvatar(_avatarList[i].ID);
					VisualDataService.ReleaseAvatarIcon(data, _avatarList[i].Sprite);
				}
			}
			else
			{
				for (int i = 0; i < _avatarList.Count; ++i)
				{
					var data = VisualDataService.GetJetTrail(_avatarList[i].ID);
					VisualDataService.ReleaseAvatarJetTrailIcon(data, _avatarList[i].Sprite);
				}
			}

			_avatarList.Clear();
		}

		private void ReleaseSkinList()
		{
			for (int i = 0; i < _skinList.Count; ++i)
			{
				var data = DataService.GetAvatarSkin(_skinList[i].ID);
				var visualData = VisualDataService.GetAvatarSkin(_skinList[i].ID);
				// Rarity 0 skins loaded no icon, so nothing is released for them.
				if (data.RarityID != 0)
				{
					VisualDataService.ReleaseAvatarSkinIcon(visualData, _skinList[i].Sprite);
				}
			}

			_skinList.Clear();
		}

		private void OnTabChanged(int tabIndex)
		{
			// Tab 0 maps to flight suits and tab 1 to jet trails; the click sound plays even when
			// SetLayout ignores a repeat.
			if (tabIndex == 0)
			{
				SetLayout(Layout.Avatar);
				AudioService.Play(_pilotButtonsAudioEvent);
			}
			else if (tabIndex == 1)
			{
				SetLayout(Layout.JetTrail);
				AudioService.Play(_pilotButtonsAudioEvent);
			}
			else
			{
				LogError("Unknown tab: " + tabIndex);
			}
		}

		private void OnAvatarLoaded(bool playWarp)
		{
			// Ignored when the menu is no longer in view, so a late load does not move the
			// showcase.
			if (_inView)
			{
				// Only play warp in on just selecting a new avatar and not when first transitioning in to the menu
				if (playWarp)
				{
					AvatarShowcase.Hide();
				}

				AvatarShowcase.SnapToScreenPose(ScreenId.ArmoryPilot);
			}
		}

		// Pilot List
		private void OnPilotEntrySelected(IMaximizableListElement listEntry)
		{
			// Chooses the suit and skin for the chosen pilot, previews them with the current jet
			// trail, then tries to equip. EquipAvatarAndSkin runs while _layout is still Pilot, so
			// its spinner and equipped updates target the pilot list.
			var pilotEntry = listEntry as PilotEntry;

			var loadoutAvatar = DataService.GetAvatar(PlayerCache.UserData.Profile.AvatarID);
			var loadoutAvatarSkin = DataService.GetAvatarSkin(PlayerCache.UserData.Profile.AvatarSkinID);

			var selectionAvatarType = DataService.GetAvatarType(pilotEntry.ID);
			var selectionAvatar = GetSelectionAvatar(selectionAvatarType.ID, loadoutAvatar);
			// The skin is chosen for the suit just picked, falling back to that suit's base skin
			// when no other skin applies.
			var selectionSkin = GetSelectionSkin(selectionAvatar.ID, loadoutAvatarSkin);

			_selectedAvatarType = selectionAvatarType;
			_selectedAvatar = selectionAvatar;
			_selectedSkin = selectionSkin;

			SetAvatarModelLoadout(_selectedAvatar.ID, _selectedSkin.ID, _selectedJetTrail.ID, pilotEntry.SpinnerCounter);
			SetAvatarName(_selectedAvatarType);

			EquipAvatarAndSkin();

			PopulateAvatarAlert();
			PopulateSkinAlert();

			AudioService.Play(_pilotEquipAudioEvent);
		}

		// Avatar and Jet Trail List
		private void OnAvatarEntrySelected(IMaximizableListElement listEntry)
		{
			var entry = listEntry as ArmoryWeaponEntry;
			// One handler serves both kinds of entries, because jet trails and suits share
			// _avatarList; the layout decides how entry.ID is read.
			if (_layout == Layout.JetTrail)
			{
				var jetTrail = DataService.GetJetTrail(entry.ID);
				_selectedJetTrail = jetTrail;
				
				AvatarShowcase.ChangeJetTrail(_selectedJetTrail.ID);
				
				PopulateDetailArea(_selectedJetTrail.Name, _selectedJetTrail.RarityID);
				PopulateBuyArea(_selectedJetTrail);
				
				// Equips only owned trails; unowned ones stay as a preview with the buy area
				// showing.
				EquipJetTrail();
				
				// Remove Alert
				AlertService.RemoveAlert(AlertType.JetTrail, _selectedJetTrail.ID);
			}
			else
			{
				if (_layout == Layout.Skin)
				{
					// Pop back to avatar
					SetLayout(Layout.Avatar);
				}

				var avatar = DataService.GetAvatar(entry.ID);
				var loadoutAvatarSkin = DataService.GetAvatarSkin(PlayerCache.UserData.Profile.AvatarSkinID);
				// The new suit's skin comes from this session's table, the profile skin if it
				// matches, or the suit's base skin.
				var selectionSkin = GetSelectionSkin(avatar.ID, loadoutAvatarSkin);

				_selectedAvatar = avatar;
				_selectedSkin = selectionSkin;
			
				SetAvatarModelLoadout(_selectedAvatar.ID, _selectedSkin.ID, _selectedJetTrail.ID, entry.SpinnerCounter);
			
				PopulateDetailArea(_selectedAvatar.Name, _selectedAvatar.RarityID);
				PopulateBuyArea(_selectedAvatar);
			
				EquipAvatarAndSkin();
				
				// Remove Alert
				AlertService.RemoveAlert(AlertType.Skin, _selectedSkin.ID);
				AlertService.RemoveAlert(AlertType.Avatar, _selectedAvatar.ID);
				PopulateSkinAlert();
			}
			
			if (_detailAreaAnimator != null)
			{
				_detailAreaAnimator.SetTrigger(SwapParam);
			}

			if (_layout == Layout.Skin)
			{
				// Pop back to avatar
				SetLayout(Layout.Avatar);
			}
		}

		private void EquipAvatarAndSkin()
		{
			// Compares object references, so an equipped suit that is selected again skips the
			// server call and only shows the Avatar layout.
			if (_selectedAvatar == _equippedAvatar)
			{
				SetLayout(Layout.Avatar);
				
				return;
			}

			var playerAvatar = PlayerCache.GetAvatarData(_selectedAvatar.ID);
			var isPilotMenu = _layout == Layout.Pilot;
			// Only owned suits are sent to the server; unowned ones stay previewed with the buy
			// area so they can be purchased.
			if (playerAvatar != null && playerAvatar.IsOwned)
			{
				if (isPilotMenu)
				{
					// The spinner of the matching entry in the list for the current layout is
					// incremented while the request is pending.
					for (int i = 0; i < _pilotList.Count; ++i)
					{
						if (_pilotList[i].ID == _selectedAvatar.AvatarTypeID)
						{
							_pilotList[i].SpinnerCounter.Increment();
							break;
						}
					}
				}
				else
				{
					for (int i = 0; i < _avatarList.Count; ++i)
					{
						if (_avatarList[i].ID == _selectedAvatar.ID)
						{
							_avatarList[i].SpinnerCounter.Increment();
							break;
						}
					}
				}

				// Suit and skin go in one request, so both change together.
				var dataArray = new[]
				{
					new EquipPilotItemData() {ItemTypeID = (int)StoreBundleItemType.Avatar, ItemID = _selectedAvatar.ID},
					new EquipPilotItemData() {ItemTypeID = (int)StoreBundleItemType.AvatarSkin, ItemID = _selectedSkin.ID},
				};

				APIService.EquipPilotItems(dataArray, OnAvatarAndSkinEquipped);
			}
			else
			{
				SetLayout(Layout.Avatar);
			}
		}

		private void EquipJetTrail()
		{
			// Reference comparison; reselecting the equipped trail sends nothing. Unlike suits,
			// this never changes the layout.
			if (_selectedJetTrail == _equippedJetTrail)
			{
				return;
			}

			var playerJetTrail = PlayerCache.GetJetData(_selectedJetTrail.ID);
			if (playerJetTrail != null && playerJetTrail.IsOwned)
			{
				for (int i = 0; i < _avatarList.Count; ++i)
				{
					if (_avatarList[i].ID == _selectedJetTrail.ID)
					{
						_avatarList[i].SpinnerCounter.Increment();
						break;
					}
				}

				var dataArray = new[]
				{
					new EquipPilotItemData() {ItemTypeID = (int)StoreBundleItemType.AvatarJetTrail, ItemID = _selectedJetTrail.ID}
				};
				APIService.EquipPilotItems(dataArray, OnJetTrailItemEquipped);
			}
		}

		private void OnAvatarAndSkinEquipped(EquipPilotItemResponse response)
		{
			if (response.Success)
			{
				// The equipped values are re-read from the profile rather than taken from the
				// selection.
				_equippedAvatar = DataService.GetAvatar(PlayerCache.UserData.Profile.AvatarID);
				_equippedSkin = DataService.GetAvatarSkin(PlayerCache.UserData.Profile.AvatarSkinID);

				UpdateLastEquippedPilotTable(_equippedAvatar, _equippedSkin);

				var isPilotMenu = _layout == Layout.Pilot;
				if (isPilotMenu)
				{
					// Every entry in the current list is re-marked and its spinner decremented, on
					// both success and failure.
					for (int i = 0; i < _pilotList.Count; ++i)
					{
						_pilotList[i].SetEquipped(_pilotList[i].ID == _equippedAvatar.AvatarTypeID);
						_pilotList[i].SpinnerCounter.Decrement();
					}
				}
				else
				{
					for (int i = 0; i < _avatarList.Count; ++i)
					{
						_avatarList[i].SetEquipped(_avatarList[i].ID == _equippedAvatar.ID);
						_avatarList[i].SpinnerCounter.Decrement();
					}
				}

				// Listeners receive the full equipped loadout, including the unchanged jet trail.
				AvatarChangeConfirmedSignal.Fire(_equippedAvatar.ID, _equippedSkin.ID, _equippedJetTrail.ID);
				Logger.Log($"Equipped avatar {_equippedAvatar.ID}, skin {_equippedSkin.ID}, jet trail {_equippedJetTrail.ID}");
				// A pilot selection ends up in the Avatar layout once the equip succeeds.
				SetLayout(Layout.Avatar);
			}
			else // Failed to equip
			{
				var isPilotMenu = _layout == Layout.Pilot;
				if (isPilotMenu)
				{
					for (int i = 0; i < _pilotList.Count; ++i)
					{
						_pilotList[i].SpinnerCounter.Decrement();
					}
				}
				else
				{
					for (int i = 0; i < _avatarList.Count; ++i)
					{
						_avatarList[i].SpinnerCounter.Decrement();
					}
				}

				// On failure the equipped fields and layout are left unchanged; only the server
				// error is shown.
				Message.DisplayServerError(response);
			}
		}

		private void OnJetTrailItemEquipped(EquipPilotItemResponse response)
		{
			if (response.Success)
			{
				// Only the jet trail is re-read; the suit and skin remain as last confirmed.
				_equippedJetTrail = DataService.GetJetTrail(PlayerCache.UserData.Profile.JetID);

				for (int i = 0; i < _avatarList.Count; ++i)
				{
					_avatarList[i].SetEquipped(_avatarList[i].ID == _equippedJetTrail.ID);
					_avatarList[i].SpinnerCounter.Decrement();
				}

				AvatarChangeConfirmedSignal.Fire(_equippedAvatar.ID, _equippedSkin.ID, _equippedJetTrail.ID);
				Logger.Log($"Equipped avatar {_equippedAvatar.ID}, skin {_equippedSkin.ID}, jet trail {_equippedJetTrail.ID}");
			}
			else
			{
				Message.DisplayServerError(response);
				for (int i = 0; i < _avatarList.Count; ++i)
				{
					_avatarList[i].SpinnerCounter.Decrement();
				}
			}
		}

		// Skins List
		private void OnSkinEntrySelected(IMaximizableListElement listEntry)
		{
			// The skin is previewed with a wipe on the model and then equipped if allowed; the
			// alert is removed either way.
			var entry = listEntry as ArmoryWeaponEntry;

			var skin = DataService.GetAvatarSkin(entry.ID);
			_selectedSkin = skin;
			
			AvatarShowcase.SkinWipe(_selectedSkin.ID, entry.SpinnerCounter); // Wipe works on being en/disabled. Not max/minimize
			
			PopulateDetailArea(skin.Name, skin.RarityID);
			PopulateBuyArea(_selectedSkin);

			EquipSkin();
			
			// Remove Alert
			AlertService.RemoveAlert(AlertType.Skin, skin.ID);

			if (_detailAreaAnimator != null)
			{
				_detailAreaAnimator.SetTrigger(SwapParam);
			}
		}

		private void EquipSkin()
		{
			// Reference comparison; reselecting the equipped skin sends nothing.
			if (_selectedSkin == _equippedSkin)
			{
				return;
			}
			
			var playerSkin = PlayerCache.GetSkinData(_selectedSkin.ID);
			// A skin is sent only when it belongs to the equipped suit and is owned; skins of a
			// merely previewed suit stay previewed.
			var isEquipped = _selectedSkin.AvatarID == _equippedAvatar.ID;
			if (isEquipped && playerSkin != null && playerSkin.IsOwned)
			{
				for (int i = 0; i < _skinList.Count; ++i)
				{
					if (_skinList[i].ID == _selectedSkin.ID)
					{
						_skinList[i].SpinnerCounter.Increment();
						break;
					}
				}

				var dataArray = new[]
				{
					new EquipPilotItemData() {ItemTypeID = (int)StoreBundleItemType.AvatarSkin, ItemID = _selectedSkin.ID}
				};
				APIService.EquipPilotItems(dataArray, OnSkinItemEquipped);
			}
		}

		private void OnSkinItemEquipped(EquipPilotItemResponse response)
		{
			if (response.Success)
			{
				// Both suit and skin are re-read, and the session tables are updated, so later
				// pilot and suit switches return to this skin.
				_equippedAvatar = DataService.GetAvatar(PlayerCache.UserData.Profile.AvatarID);
				_equippedSkin = DataService.GetAvatarSkin(PlayerCache.UserData.Profile.AvatarSkinID);

				UpdateLastEquippedPilotTable(_equippedAvatar, _equippedSkin);

				for (int i = 0; i < _skinList.Count; ++i)
				{
					_skinList[i].SetEquipped(_skinList[i].ID == _equippedSkin.ID);
					_skinList[i].SpinnerCounter.Decrement();
				}

				AvatarChangeConfirmedSignal.Fire(_equippedAvatar.ID, _equippedSkin.ID, _equippedJetTrail.ID);
				Logger.Log($"Equipped avatar {_equippedAvatar.ID}, skin {_equippedSkin.ID}, jet trail {_equippedJetTrail.ID}");
			}
			else
			{
				Message.DisplayServerError(response);
				for (int i = 0; i < _skinList.Count; ++i)
				{
					_skinList[i].SpinnerCounter.Decrement();
				}
			}
		}
		
		private void OnEditSkinPressed()
		{
			// Toggles between Avatar and Skin. On leaving Skin the previewed skin is dropped for
			// the equipped skin when it belongs to the selected suit, or else for the fallback
			// choice, so an unequipped preview does not stay selected.
			switch (_layout)
			{
				case Layout.Avatar:
					SetLayout(Layout.Skin);
					break;
				case Layout.Skin:
					
					if (_equippedSkin.AvatarID == _selectedAvatar.ID)
					{
						_selectedSkin = _equippedSkin;
					}
					else
					{
						var loadoutAvatarSkin = DataService.GetAvatarSkin(PlayerCache.UserData.Profile.AvatarSkinID);
						_selectedSkin = GetSelectionSkin(_selectedAvatar.ID, loadoutAvatarSkin);
					}
					
					SetLayout(Layout.Avatar);
					break;
				default:
					LogError("Unsupported layout: " + _layout);
					break;
			}
		}

		private void OnSelectPilotPressed()
		{
			// Acts as a toggle: from any item layout it goes back to the pilot list, and from the
			// pilot list it opens the flight suit view.
			switch (_layout)
			{
				case Layout.Avatar:
				case Layout.Skin:
				case Layout.JetTrail:
					SetLayout(Layout.Pilot);
					break;
				case Layout.Pilot:
					SetLayout(Layout.Avatar);
					break;
				default:
					LogError("Unsupported layout: " + _layout);
					break;
			}
		}

		private void OnCharacterPressed()
		{
			OnSelectPilotPressed();
		}

		private void OnBuyPressed()
		{
			// A skin cannot be bought without its suit; the denial sound plays and nothing is
			// purchased.
			if (_layout == Layout.Skin)
			{
				var playerAvatarData = PlayerCache.GetAvatarData(_selectedSkin.AvatarID);
				if (playerAvatarData == null || !playerAvatarData.IsOwned)
				{
					// Clearly indicate and dialog that avatar needs to be purchased first
					Message.Display(AvatarNotOwnedMessage, 1.5f);
					AudioService.Play(_purchaseDeniedAudioEvent);
					return;
				}
			}

			var bundleID = GetSelectedBundleID(_layout);

			var bundle = ToBundle(bundleID);
			// CanAfford returns false for a null bundle, so it is safe to call before the null
			// check below.
			var canAfford = CanAfford(bundle);
			
			if (bundle == null)
			{
				return;
			}

			// Only single-item bundles are accepted here; the equip that follows a purchase
			// assumes the bundle held exactly the selected item.
			if (bundle.Items.Count != 1)
			{
				LogError("We can only buy pilot items with exactly one item in them, this bundle has " + bundle.Items.Count);
				return;
			}

			if (canAfford)
			{
				PurchaseHelper.Purchase(bundle, _buyButtonSpinnerTarget, _onPurchaseCompleted);
			}
			else
			{
				// The flag tells the dialog whether the shortfall is in Paragon rather than Gold.
				PurchaseHelper.DisplayCantAffordDialog(bundle.PriceParagon > 0);
			}
			// Not reached on the early returns above, which play their own sound or none.
			AudioService.Play(_buyButtonPressedAudioEvent);
		}

		private void OnPurchaseCompleted(PurchaseWithGameCurrencyResponse response)
		{
			// A failed purchase changes nothing here.
			if (response.Success)
			{
				switch (_layout)
				{
					case Layout.Skin:
						AlertService.RemoveAlert(AlertType.Skin, _selectedSkin.ID);
						break;
					case Layout.Avatar:
						AlertService.RemoveAlert(AlertType.Avatar, _selectedAvatar.ID);
						AlertService.RemoveAlert(AlertType.Skin, _selectedSkin.ID);
						break;
					case Layout.JetTrail:
						AlertService.RemoveAlert(AlertType.JetTrail, _selectedJetTrail.ID);
						break;
					case Layout.Pilot:
					default:
						LogError("Unsupported layout: " + _layout);
						break;
				}
					
				// Refresh the layout
				SetLayout(_layout, true);

				// The bought item is then equipped, which succeeds only if the rebuilt ownership
				// data shows it as owned.
				switch (_layout)
				{
					case Layout.Skin:
						EquipSkin();
						break;
					case Layout.Avatar:
						EquipAvatarAndSkin();
						break;
					case Layout.JetTrail:
						EquipJetTrail();
						break;
					case Layout.Pilot:
					default:
						LogError("Unsupported layout: " + _layout);
						break;
				}
			}
		}
		
		private void OnAlertAddedOrRemoved(AlertType type, int id)
		{
			// Refreshes both the tab badges and the badge of the affected entry in whichever list
			// the current layout shows.
			switch (type)
			{
				case AlertType.Avatar:
					PopulateAvatarAlert();
					if (_layout == Layout.Pilot)
					{
						UpdatePilotEntryAlert(id);
					}
					else if (_layout == Layout.Avatar || _layout == Layout.Skin)
					{
						UpdateAvatarEntryAlert(id);
					}

					break;
				case AlertType.Skin:
					if (_layout == Layout.Avatar || _layout == Layout.Skin)
					{
						var skinAddedOrRemoved = DataService.GetAvatarSkin(id);
						// Skin alerts matter only for skins of the selected suit; the
						// null-conditional access skips unknown skin IDs.
						if (skinAddedOrRemoved?.AvatarID == _selectedAvatar.ID)
						{
							PopulateSkinAlert();
							UpdateAvatarEntryAlert(skinAddedOrRemoved.AvatarID);
							if (_layout == Layout.Skin)
							{
								UpdateSkinEntryAlert(id);
							}
						}
					}

					break;
				case AlertType.JetTrail:
					PopulateJetTrailAlert();
					// Jet trail badges are refreshed in every layout.
					UpdateJetTrailEntryAlert(id);
					break;
				default:
					break;
			}
		}
		
		public override void OnBeginDrag(PointerEventData eventData)
		{
			base.OnBeginDrag(eventData);
			
			if (_pressCharacterButton != null)
			{
				// Ignore pointer while dragging
				_pressCharacterButton.IgnorePointer = true;
			}
		}
		
		public override void OnEndDrag(PointerEventData eventData)
		{
			base.OnEndDrag(eventData);
			
			if (_pressCharacterButton != null)
			{
				// Stop ignoring pointer when dragging has ended
				_pressCharacterButton.IgnorePointer = false;
			}
		}
	}
}
