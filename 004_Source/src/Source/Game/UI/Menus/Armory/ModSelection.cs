/*
 * Drives the armory screen for one weapon type. On transition in, it spawns a list entry for each
 * weapon of that type, grouped by rarity. It fills those entries from the player cache over
 * several frames and scrolls to the equipped entry once the menu is active. Selecting an entry
 * switches to a crafting layout: the entry and its recipe ingredients are tweened out of the list
 * onto fixed locators while placeholders hold their list slots, and a craft panel and sidebar show
 * costs, craft, recycle and equip actions. Craft, recycle and equip requests go to the web API,
 * and their callbacks update the player cache, balances, headers, XP bar, alerts and telemetry. A
 * running-animation counter stops a new selection or deselection from starting while entries are
 * still moving.
 */
using System.Collections;
using System.Collections.Generic;

using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Signals;

using TMPro;

using Source.Core.Audio;
using Source.Core.Caches;
using Source.Core.Overlays;
using Source.Core.ResourceServices;
using Source.Core.ThirdParty;
using Source.Core.ThirdParty.Telemetry;
using Source.Core.Tweens;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.User;
using Source.Core.WebServices.Responses.User;
using Source.Game.Data;
using Source.Game.Tutorials;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Armory
{
	/// <summary>
	/// Main view for the Armory section, this view acts as the controller for all mod UI components
	/// </summary>
	public sealed class ModSelection : MenuView, IPointerDownHandler
	{
		private const float CraftLayoutAnimationTime = 0.15f;
		/// <summary>
		/// Half a second, used both as the wait after opening the sidebar and as the length of the
		/// screen slide in LerpCoroutine.
		/// </summary>
		private const float CraftTargetAnimationTime = 0.5f;

		/// <summary>
		/// Hashed once; UpdateDependencies sets this integer from the selected weapon's RarityID.
		/// </summary>
		private static readonly int RarityParamHash = Animator.StringToHash("Rarity");

		/// <summary>
		/// Indexed by dependency tile: the Nth ingredient placed on a locator drives the Nth trace
		/// bool, so at most four traces are lit even if more locators exist.
		/// </summary>
		private static readonly string[] TraceParams = new string[] { "TraceOneEnable", "TraceTwoEnable", "TraceThreeEnable", "TraceFourEnable" };

		private const string OpenTraceParam = "OpenTrace";
		private const string CloseTraceParam = "CloseTrace";
		private const string SidebarOpenParam = "SideBarOpen";

		/// <summary>
		/// Weapons of the current type, in the same order as _entries; LoadMods relies on index i
		/// naming the same weapon in both lists. Being static, it is shared by every instance of
		/// this view.
		/// </summary>
		private static readonly List<Weapon> _mods = new List<Weapon>();

		[Inject]
		private ArmoryContext Context { set => _context = value; }

		[Inject]
		private IDataService DataService { set => _dataService = value; }

		[Inject]
		private IClientAPIService APIService { set => _apiService = value; }

		[Inject]
		private ModEntryFactory ModEntryFactory { set => _modEntryFactory = value; }

		[Inject]
		private IPlayerCache PlayerCache { set => _playerCache = value; }

		[Inject]
		private CustomColors CustomColors { set => _customColors = value; }

		[Inject]
		private IMessageBox MessageBox { set => _messageBox = value; }

		[Inject]
		private CurrencyView CurrencyView { set => _currencyView = value; }

		[Inject]
		private Spinner Spinner { get; set; }

		[Inject]
		private CoinFountainFactory CoinFountainFactory { get; set; }

		[Header("Header")]
		[SerializeField] private TMP_Text _weaponName = null;
		[SerializeField] private WeaponXPView _xpView = null;
		[SerializeField] private Transform _animationPlaceholderPrefab = null;
		[SerializeField] private TMP_Text _recycleXPText = null;

		[Header("Mod List")]
		[SerializeField] private ModListView _modListView = null;
		[SerializeField] private Transform _modListViewport = null;
		[SerializeField] private RectTransform _modListContent = null;
		[SerializeField] private AudioEvent _modEquipAudioEvent = null;
		[SerializeField] private AudioEvent _modSelect = null;
		[SerializeField] private AudioEvent _modDeselect = null;

		[Header("Crafting")]
		[SerializeField] private ModSidebarView _sidebarPrefab = null;
		[SerializeField] private Transform _sidebarLocator = null;
		[SerializeField] private Graphic _background = null;
		[SerializeField] private CraftEntry _craftEntryPrefab = null;
		[SerializeField] private GameObject _craftingLayout = null;
		[SerializeField] private Transform _craftingTargetLocator = null;
		/// <summary>
		/// One locator per ingredient slot; its Length caps how many ingredients UpdateDependencies
		/// lays out and checks.
		/// </summary>
		[SerializeField] private Transform[] _craftingDependencyLocators = null;
		[SerializeField] private Animator _animator = null;
		[SerializeField] private WeaponCraftingAnimation _craftingAnimation = null;
		[SerializeField] private AudioEvent _recyclingAudioEvent = null;

		[Header("Tutorial")]
		[SerializeField] private ArmoryTutorialButton _armoryTutorialButton = null;

		/// <summary>
		/// Handlers for XP fountain events, stored as fields so each delegate is created once in
		/// the constructor and every += and -= on a fountain uses that same instance.
		/// </summary>
		private readonly ParticleAttractorComplete _onParticleAttractorComplete;
		private readonly InitialParticleDeath _onInitialParticleDeath;

		private ArmoryContext _context;
		private IDataService _dataService;
		private IClientAPIService _apiService;

		/// <summary>
		/// Every spawned list entry for the current weapon type; emptied only by
		/// DestroyAllListEntries on transition out.
		/// </summary>
		private List<ModEntry> _entries;

		/// <summary>
		/// The single craft and recycle panel, created in Awake and reparented to whichever entry
		/// is the crafting target.
		/// </summary>
		private CraftEntry _craftEntry;
		private ModEntryFactory _modEntryFactory;
		private IPlayerCache _playerCache;
		private CustomColors _customColors;

		/// <summary>
		/// Recycle XP fountains still in flight, kept so that transition out can stop them and drop
		/// their handlers.
		/// </summary>
		private List<ParticleAttractor> _activeXPFountains;

		/// <summary>
		/// The entry currently shown as the crafting target. It stays set after deselection, and
		/// OnModSelected puts its placeholder back before replacing it.
		/// </summary>
		private ModEntry _craftingTargetEntry;
		/// <summary>
		/// Ingredient entries currently out on the dependency locators, each holding a list
		/// placeholder.
		/// </summary>
		private List<ModEntry> _craftingDependencyEntries;

		/// <summary>
		/// True from a selection until the next DeselectMod that gets past its animation check;
		/// OnBackButtonPressed uses it to decide whether back collapses the layout or leaves the
		/// menu.
		/// </summary>
		private bool _isCraftingLayout;
		/// <summary>
		/// Number of MoveCoroutine runs in progress; any nonzero value makes OnModSelected and
		/// DeselectMod return without acting.
		/// </summary>
		private int _runningAnimations;

		private Weapon _modContext;
		/// <summary>
		/// The entry whose weapon matches the context's WeaponID, found by RefreshEntry or
		/// SetEquippedState; OnMenuActive centers the list on it.
		/// </summary>
		private ModEntry _equippedEntry;
		private WeaponType _weaponType;
		private ModSidebarView _sidebarView;
		private IMessageBox _messageBox;
		private CurrencyView _currencyView;
		private CraftingAnimationComplete _craftingCompleteEvent;

		[Inject] private Source.Core.Caches.CurrencyUpdatedSignal CurrencyUpdatedSignal { get; set; }

		[Inject] private IAudioService AudioService { get; set; }

		[Inject] private Source.Core.ThirdParty.Telemetry.TelemetryService TelemetryService { get; set; }

		[Inject] private IVisualDataService VisualDataService { get; set; }

		[Inject] private AlertService AlertService { get; set; }

		/// <summary>
		/// _craftingCompleteEvent is also built here, so OnWeaponCrafted and
		/// OnCraftingAnimationComplete add and remove one shared delegate.
		/// </summary>
		public ModSelection()
		{
			_onParticleAttractorComplete = OnCoinFountainComplete;
			_onInitialParticleDeath = OnInitialParticleDeath;
			_craftingCompleteEvent = OnCraftingAnimationComplete;
		}

		protected override void Awake()
		{
			base.Awake();

			// Created before any menu callback can run, since OnDestroy and the list methods use
			// these lists without null checks.
			_craftingDependencyEntries = new List<ModEntry>();
			_entries = new List<ModEntry>();

			_activeXPFountains = new List<ParticleAttractor>(4);

			// Missing references are only logged. Awake carries on, and later code checks some of
			// them for null before use.
			if (_animationPlaceholderPrefab == null)
			{
				LogError($"{nameof(_animationPlaceholderPrefab)} is null!");
			}
			if (_modListView == null)
			{
				LogError($"{nameof(_modListView)} is null!");
			}
			if (_modListViewport == null)
			{
				LogError($"{nameof(_modListViewport)} is null!");
			}
			if (_craftingTargetLocator == null)
			{
				LogError($"{nameof(_craftingTargetLocator)} is null!");
			}
			if (_background == null)
			{
				LogError($"{nameof(_background)} is null!");
			}
			if (_xpView == null)
			{
				LogError($"{nameof(_xpView)} is null!");
			}
			if (_animator == null)
			{
				LogError($"{nameof(_animator)} is null!");
			}
			if (_sidebarPrefab == null)
			{
				LogError($"{nameof(_sidebarPrefab)} is null!");
			}
			if (_sidebarLocator == null)
			{
				LogError($"{nameof(_sidebarLocator)} is null!");
			}

			if (_craftEntryPrefab != null)
			{
				// The craft panel starts hidden and parented under the target locator;
				// UpdateDependencies later moves it onto the selected entry's CraftingLocator and
				// shows it.
				_craftEntry = Instantiate(_craftEntryPrefab, _craftingTargetLocator);
				_craftEntry.CraftSelected += OnCraftSelected;
				_craftEntry.RecycleSelected += OnRecycleSelected;
				_craftEntry.gameObject.SetActive(false);
			}
			else
			{
				LogError($"{nameof(_craftEntry)} is null!");
			}

			if (_craftingLayout != null)
			{
				_craftingLayout.SetActive(false);
			}
			else
			{
				LogError($"{nameof(_craftingLayout)} is null!");
			}

			// The sidebar is created only when both its prefab and locator are set, so
			// _sidebarView can stay null.
			if (_sidebarPrefab != null && _sidebarLocator != null)
			{
				_sidebarView = Instantiate(_sidebarPrefab, _sidebarLocator);
				_sidebarView.EquipSelected += OnModEquipped;
			}
		}

		public override void Initialize()
		{
			base.Initialize();

			// Registered here and unregistered in OnDestroy; the null-conditional skips
			// registration if the signal was not injected.
			CurrencyUpdatedSignal?.Register(OnCurrencyUpdated);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Handlers are removed before the craft panel is destroyed. Pooled list entries are
			// not touched here.
			if (_sidebarView != null)
			{
				_sidebarView.EquipSelected -= OnModEquipped;
			}

			if (_craftEntry != null)
			{
				_craftEntry.CraftSelected -= OnCraftSelected;
				_craftEntry.RecycleSelected -= OnRecycleSelected;
				Destroy(_craftEntry.gameObject);
			}

			_craftingDependencyEntries.Clear();

			CurrencyUpdatedSignal?.UnRegister(OnCurrencyUpdated);

			// Injected references are cleared last, after the signal has been unregistered through
			// its property.
			_context = null;
			_dataService = null;
			_apiService = null;
			_modEntryFactory = null;
			_playerCache = null;
			_customColors = null;
			_messageBox = null;

			Spinner = null;
			CoinFountainFactory = null;
			CurrencyUpdatedSignal = null;
		}

		protected override void OnMenuTransitionIn(object menuContext)
		{
			List<Weapon> weapons = _dataService.Weapons;
			// The selected weapon comes from the context's SelectionID, and its type decides which
			// weapons get listed.
			_modContext = _dataService.GetWeapon(_context.SelectionID);

			// With no list view, no selected weapon, no weapon list or no weapon type, the menu
			// opens with nothing loaded.
			if (_modListView == null || _modContext == null || weapons == null || _modContext.WeaponType == null)
			{
				return;
			}

			if (_weaponName != null)
			{
				_weaponName.text = _modContext.WeaponType.Name;
			}

			if (_currencyView != null)
			{
				_currencyView.Refresh(false);
			}

			// The outline sprite arrives through a callback and is then applied to every rarity
			// category icon.
			WeaponTypeVisualData weaponType = VisualDataService.GetWeaponType(_modContext.WeaponType.ID);
			VisualDataService.LoadWeaponOutline(weaponType, OnWeaponInventoryAssetLoaded);
			// Rarity counters are filled at once, while the entries themselves load over several
			// frames.
			GatherWeaponTotals();

			StartCoroutine(LoadMods(weapons, _modContext.WeaponType.ID));

			_armoryTutorialButton.CheckTutorial();
		}

		private void OnWeaponInventoryAssetLoaded(Sprite asset, bool fullyLoaded)
		{
			// i holds the category count and j walks from 0 up to it, giving each category the
			// same sprite.
			for (int i = _modListView.NumberOfRarityCategories, j = 0; j < i; j++)
			{
				_modListView.SetRarityIcon(j, asset);
			}
		}

		/// <summary>
		/// Chooses one header for an entry from its rarity, ownership, level and equip state. The
		/// first matching branch wins, and an entry matching no branch keeps its current header.
		/// </summary>
		private void RefreshEntry(ModEntry entry)
		{
			Weapon weapon = entry.Card.Weapon;
			if (weapon != null)
			{
				PlayerWeaponData playerWeapon = _playerCache.GetPlayerWeaponData(weapon.ID);
				int weaponLevel = weapon.Level;
				PlayerWeaponType weaponType = _playerCache.GetWeaponType(weapon.WeaponTypeID);

				// unLockedWeapon is true when the weapon's Level is above the player's LevelID for
				// the type. Worked cases with LevelID 3: an unowned Level 5 weapon gets the
				// level-required header showing 5; an unowned Level 2 weapon with RarityID 2 gets
				// the level-met header; an unowned Level 2 weapon with RarityID 0 matches no
				// branch unless it is equipped.
				bool unLockedWeapon = weaponLevel > weaponType.LevelID;
				bool hasOwnedWeapon = playerWeapon != null;
				bool isEquipped = weapon.ID == _context.WeaponID;
				bool hasWeaponSelectionAlert = AlertService.HasAlert(AlertType.Weapon, weapon.ID);

				if (weapon.RarityID != 0 && playerWeapon == null && !unLockedWeapon)
				{
					entry.SetLevelMetHeader();
				}
				else if (hasOwnedWeapon && playerWeapon.Amount >= 0 && !isEquipped)
				{
					// Reached for any owned weapon that is not equipped, so an owned equipped
					// weapon falls through to the equipped branch.
					entry.RemoveHeader();
				}
				else if (unLockedWeapon && !hasOwnedWeapon)
				{
					entry.SetLevelRequiredHeader(weaponLevel, _weaponName.text);
				}
				else if (isEquipped)
				{
					entry.SetEquippedHeader();
					// Recording the entry here lets OnMenuActive and LerpCoroutine see which entry
					// is equipped.
					_equippedEntry = entry;
				}

				// The alert dot mirrors AlertService; OnModSelected clears it once the entry is
				// opened.
				entry.SetAlerted(hasWeaponSelectionAlert);
			}
		}

		/// <summary>
		/// Builds the list in two passes. First it spawns hidden entries for every weapon of the
		/// type and records those weapons in _mods. After a frame, it binds each entry to its
		/// weapon, sets amounts and headers, and finally shows all cards with an owned or unowned
		/// tint. _entries must be empty when this starts, or index i would pair an old entry with a
		/// new weapon.
		/// </summary>
		private IEnumerator LoadMods(List<Weapon> weapons, int weaponTypeID)
		{
			_mods.Clear();

			for (int w = 0; w < weapons.Count; w++)
			{
				Weapon weapon = weapons[w];
				if (weapon.WeaponType != null && weapon.WeaponType.ID == weaponTypeID)
				{
					ModEntry entry = _modEntryFactory.Spawn();
					// Cards stay hidden until the final loop, so partly filled cards are not
					// displayed.
					entry.Card.Display(false);
					_modListView.Add(entry, weapon.RarityID);
					_entries.Add(entry);
					_mods.Add(weapon);
				}
			}

			yield return null;

			if (_playerCache != null)
			{
				int entryCount = _entries.Count;
				for (int i = 0; i < entryCount; i++)
				{
					ModEntry entry = _entries[i];
					Weapon weapon = _mods[i];

					PlayerWeaponType playerWeaponType = _playerCache.GetWeaponType(weapon.WeaponTypeID);
					PlayerWeaponData playerWeapon = _playerCache.GetPlayerWeaponData(weapon.ID);
					bool hasOwnedWeapon = playerWeapon != null;

					// Subscribed once per load; DestroyAllListEntries removes the handler before
					// despawning the entry.
					entry.EntrySelected += OnModSelected;

					if (entry.Card != null)
					{
						entry.Card.SetWeapon(weapon);

						if (playerWeaponType != null)
						{
							// Amount is set only when the cache has data for the weapon type;
							// unowned weapons show 0.
							entry.Card.SetAmount(hasOwnedWeapon ? playerWeapon.Amount : 0);
						}

						RefreshEntry(entry);
					}

					// Yields after entries 0, 5, 10 and so on. With 12 entries, binding spans four
					// frames: entry 0, then 1 to 5, 6 to 10, and finally 11 together with the
					// reveal loop.
					if (i % 5 == 0)
					{
						yield return null;
					}
				}

				for (int i = 0; i < entryCount; i++)
				{
					ModEntry entry = _entries[i];
					// All cards are revealed together once every one is bound; the tint only
					// reflects whether the player has data for that weapon.
					entry.Card.Display(true);
					PlayerWeaponData playerWeaponData = _playerCache.GetPlayerWeaponData(entry.Card.Weapon.ID);
					entry.Card.SetCardTint(playerWeaponData != null);
				}
			}

			if (_modListView != null)
			{
				// The list view is shown even when the player cache is missing, in which case the
				// cards stay hidden.
				_modListView.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Runs when the slide-in ends. It sets up the XP bar without fanfare and scrolls to the
		/// equipped entry if one has been found by then.
		/// </summary>
		protected override void OnMenuActive()
		{
			if (_xpView != null)
			{
				WeaponType weaponType = _dataService.GetWeaponType(_modContext.WeaponTypeID);
				_xpView.Init(weaponType);
				UpdateXPBar(false);
			}

			if (_equippedEntry != null)
			{
				CenterToItem(_equippedEntry.RectTransform);
			}
		}

		protected override void OnMenuTransitionOut()
		{
			// Layout controllers are turned back on, since MoveToCraftingLayout may have disabled
			// them.
			_modListView.ToggleLayoutControllers(true);
			// Stopped before the entries are destroyed, so no move coroutine touches a despawned
			// entry or decrements _runningAnimations after DestroyAllListEntries resets it.
			StopAllCoroutines();
			DestroyAllListEntries();

			// Walks backward because each pass removes the current fountain. The initial-death
			// event is fired before its handler is removed.
			for (int i = _activeXPFountains.Count - 1; i >= 0; i--)
			{
				ParticleAttractor fountain = _activeXPFountains[i];
				fountain.StopCoinFountain();
				fountain.FireInitialParticleDeathEvent();
				fountain.ParticleAttractorCompleteEvent -= _onParticleAttractorComplete;
				fountain.InitialParticleDeathEvent -= _onInitialParticleDeath;
				_activeXPFountains.RemoveAt(i);
			}
		}

		protected override void OnMenuDeactivated()
		{
			base.OnMenuDeactivated();

			// Deselects without animation, snapping entries back to their placeholders; it does
			// nothing if moves are still counted as running.
			DeselectMod(false);
		}

		/// <summary>
		/// Slides the screen with an ease-out curve over CraftTargetAnimationTime, but the loop
		/// runs only while no equipped entry is known. Once one is set, the screen jumps straight
		/// to its end placement. Afterwards it runs the active or deactivated callback and clears
		/// the base class's coroutine handle.
		/// </summary>
		protected override IEnumerator LerpCoroutine(ScreenPlacement from, ScreenPlacement to, bool showPlayerAvatar)
		{
			float elapsed = 0;
			float duration = CraftTargetAnimationTime;

			while (_equippedEntry == null && elapsed < duration)
			{
				float interpolant = Quart.EaseOut(elapsed, 0, 1, duration);
				PlaceScreen(from, to, interpolant);
				elapsed += Time.deltaTime;
				yield return null;
			}

			PlaceScreen(to);

			if (to == ScreenPlacement.InView)
			{
				OnMenuActive();
			}
			else
			{
				ActivatePanel(false);
				OnMenuDeactivated();
			}

			_coroutine = null;
		}

		/// <summary>
		/// Rarity counters are written only when the cache returns exactly one total per category.
		/// The list is sorted by RarityID in place so that index i lines up with category i; on a
		/// count mismatch the counters keep their old values.
		/// </summary>
		private void GatherWeaponTotals()
		{
			List<PlayerWeaponRarityData> playerWeaponTotals = _playerCache.GetPlayerWeaponTotals(_modContext.WeaponType.ID);
			int rarityCategoryCount = _modListView.NumberOfRarityCategories;

			if (playerWeaponTotals.Count == rarityCategoryCount)
			{
				playerWeaponTotals.Sort((PlayerWeaponRarityData x, PlayerWeaponRarityData y) => x.RarityID.CompareTo(y.RarityID));

				for (int i = 0; i < rarityCategoryCount; i++)
				{
					PlayerWeaponRarityData weaponRarityData = playerWeaponTotals[i];
					_modListView.SetRarityCounter(i, weaponRarityData.Count, weaponRarityData.MaxNumberOfMods);
				}
			}
		}

		/// <summary>
		/// Unsubscribes each entry and returns it to the factory, then empties the list view. The
		/// animation counter is zeroed because the coroutines stopped just before this never
		/// decrement it.
		/// </summary>
		private void DestroyAllListEntries()
		{
			for (int i = 0; i < _entries.Count; i++)
			{
				if (_entries[i] != null)
				{
					_entries[i].EntrySelected -= OnModSelected;
					_modEntryFactory.Despawn(_entries[i]);
				}
			}

			_entries.Clear();

			if (_modListView != null)
			{
				_modListView.Clear();
			}

			_runningAnimations = 0;
		}

		/// <summary>
		/// Leaves the crafting layout. It hides the layout, sidebar and craft panel, shows the
		/// list, and returns the target and ingredients to their list slots, tweened when animate
		/// is true and snapped otherwise. It then re-derives every header and closes the sidebar
		/// and trace animations. It does nothing while a move is running.
		/// </summary>
		private void DeselectMod(bool animate)
		{
			if (_runningAnimations != 0)
			{
				return;
			}

			_isCraftingLayout = false;

			if (_craftingLayout != null)
			{
				_craftingLayout.SetActive(false);
			}

			if (_sidebarView != null)
			{
				_sidebarView.Display(false);
			}

			if (_craftEntry != null)
			{
				// The craft panel goes back under the target locator so it no longer follows the
				// deselected entry.
				_craftEntry.Transform.SetParent(_craftingTargetLocator, false);
				_craftEntry.Display(false);
			}

			if (_modListView != null)
			{
				_modListView.gameObject.SetActive(true);
			}

			if (animate)
			{
				// These tweens run in the list viewport, and each one increments
				// _runningAnimations, blocking further selection until all of them land.
				if (_craftingTargetEntry != null)
				{
					StartCoroutine(MoveToListLayout(_craftingTargetEntry, false));
				}

				for (int i = 0; i < _craftingDependencyEntries.Count; i++)
				{
					if (_craftingDependencyEntries[i].Card != null)
					{
						StartCoroutine(MoveToListLayout(_craftingDependencyEntries[i], false));
					}
				}
			}
			else
			{
				ResetEntry(_craftingTargetEntry);
				for (int i = 0; i < _craftingDependencyEntries.Count; i++)
				{
					ModEntry dependency = _craftingDependencyEntries[i];
					ResetEntry(dependency);
				}
			}

			// Dependencies are forgotten right after their tweens start; each coroutine holds its
			// own reference.
			_craftingDependencyEntries.Clear();

			// Headers are rebuilt for every entry because UpdateDependencies gave ingredient
			// entries not-enough headers.
			for (int i = 0; i < _entries.Count; i++)
			{
				ModEntry entry = _entries[i];
				RefreshEntry(entry);
			}

			if (_animator != null)
			{
				_animator.SetBool(SidebarOpenParam, false);
				_animator.SetTrigger(CloseTraceParam);
			}

			if (_craftingTargetEntry != null)
			{
				// The target entry accepts input again but stays recorded as _craftingTargetEntry.
				_craftingTargetEntry.IgnoreInput = false;
			}

			if (_recycleXPText != null)
			{
				_recycleXPText.enabled = false;
			}

			AudioService.Play(_modDeselect);
		}

		/// <summary>
		/// Sets only the equipped or level-required header and leaves any other header untouched;
		/// it is used when an entry returns to the list. The level test matches RefreshEntry's,
		/// true when the weapon's Level exceeds the player's LevelID.
		/// </summary>
		private void SetEquippedState(ModEntry entry)
		{
			if (entry == null || entry.Card == null || _playerCache == null)
			{
				return;
			}

			Weapon weapon = entry.Card.Weapon;
			int weaponLevel = weapon.Level;
			PlayerWeaponType weaponType = _playerCache.GetWeaponType(weapon.WeaponTypeID);
			bool unLockedWeapon = weaponLevel > weaponType.LevelID;

			if (weapon.ID == _context.WeaponID)
			{
				entry.SetEquippedHeader();
				_equippedEntry = entry;
			}
			else if (unLockedWeapon)
			{
				entry.SetLevelRequiredHeader(weaponLevel, _weaponName.text);
			}
		}

		/// <summary>
		/// Opens the sidebar through the animator, then waits CraftTargetAnimationTime.
		/// </summary>
		private IEnumerator AnimateCraftingLayout()
		{
			if (_animator == null || _craftEntry == null)
			{
				yield break;
			}

			_animator.SetBool(SidebarOpenParam, true);

			yield return new WaitForSeconds(CraftTargetAnimationTime);
		}

		/// <summary>
		/// Leaves a placeholder in the entry's list slot, tweens the entry under the crafting
		/// layout to the locator, then disables the list view's layout controllers.
		/// </summary>
		private IEnumerator MoveToCraftingLayout(ModEntry entry, Transform moveTo)
		{
			if (entry == null || moveTo == null || _craftingLayout == null)
			{
				yield break;
			}

			CreatePlaceholder(entry);
			yield return MoveCoroutine(entry, _craftingLayout.transform, moveTo);
			_modListView.ToggleLayoutControllers(false);
		}

		/// <summary>
		/// Returns an entry to its placeholder. Headers are set before the tween starts, the tween
		/// runs under either the crafting layout or the list viewport, and the placeholder is
		/// swapped back on arrival. Entries without a placeholder are left where they are.
		/// </summary>
		private IEnumerator MoveToListLayout(ModEntry entry, bool tweenOnCraftingLayout)
		{
			if (entry == null || _craftingLayout == null || entry.ListPlaceholder == null)
			{
				yield break;
			}

			Transform placeholder = entry.ListPlaceholder;
			Transform parent = tweenOnCraftingLayout ? _craftingLayout.transform : _modListViewport;

			SetEquippedState(entry);
			UpdateLevelLockedState(entry);

			yield return MoveCoroutine(entry, parent, placeholder);
			ReplacePlaceholder(entry);
		}

		/// <summary>
		/// Tweens an entry's world position toward a target over about one second of frame time.
		/// Each frame lerps from the current position by the growing t, and once t passes 1 the
		/// entry snaps exactly onto the target. Null arguments exit before the counter is touched,
		/// so the increment and decrement pair up unless the coroutine is stopped.
		/// </summary>
		private IEnumerator MoveCoroutine(ModEntry entry, Transform tweeningParent, Transform moveTo)
		{
			if (entry == null || tweeningParent == null || moveTo == null)
			{
				yield break;
			}

			_runningAnimations++;

			const float DISTANCE = 1f;
			// worldPositionStays is true, so the entry does not jump when reparented; its scale is
			// then reset to one under the new parent.
			entry.Transform.SetParent(tweeningParent, true);
			entry.Transform.localScale = Vector3.one;
			float t = 0f;

			while (t <= DISTANCE)
			{
				// Example at 60 fps: the first frame moves nothing because t is 0, the next covers
				// about 1.7% of the gap, and as t nears 1 each step covers nearly all of the
				// remaining gap.
				entry.Transform.position = Vector3.Lerp(entry.Transform.position, moveTo.position, t);
				t += Time.deltaTime;
				yield return null;
			}

			entry.Transform.position = moveTo.position;

			_runningAnimations--;
		}

		/// <summary>
		/// Instantiates a placeholder in the entry's current parent at the same position and
		/// sibling index, so the list keeps its slot while the entry is away. An entry that already
		/// has a placeholder keeps it.
		/// </summary>
		private void CreatePlaceholder(ModEntry entry)
		{
			if (_animationPlaceholderPrefab == null || entry.ListPlaceholder != null)
			{
				return;
			}

			Transform placeholder = Instantiate(_animationPlaceholderPrefab, entry.Transform.parent);
			int siblingIndex = entry.Transform.GetSiblingIndex();

			placeholder.position = entry.transform.position;
			placeholder.SetSiblingIndex(siblingIndex);
			entry.ListPlaceholder = placeholder;
		}

		/// <summary>
		/// Puts the entry back under the placeholder's parent at its sibling index, re-enables
		/// layout controllers and destroys the placeholder. With no placeholder it does nothing, so
		/// a second call has no effect.
		/// </summary>
		private void ReplacePlaceholder(ModEntry entry)
		{
			Transform placeholder = entry.ListPlaceholder;

			if (placeholder != null)
			{
				entry.Transform.SetParent(placeholder.parent, true);
				entry.Transform.position = placeholder.position;
				entry.Transform.SetSiblingIndex(placeholder.GetSiblingIndex());
				_modListView.ToggleLayoutControllers(true);

				entry.ListPlaceholder = null;
				Destroy(placeholder.gameObject);
			}
		}

		/// <summary>
		/// Moves the list content so that the given entry's horizontal offset is cancelled and its
		/// distance from the content's top becomes the vertical offset.
		/// </summary>
		public void CenterToItem(RectTransform entry)
		{
			if (entry == null || _modListContent == null)
			{
				return;
			}

			Vector3 localPointInListContent = _modListContent.InverseTransformPoint(entry.transform.position);
			// Example: for a content rect from x -200 to 200 and y -1000 to 0 (height 1000), an
			// entry at local (50, -300) gives normalized X 0.625 and Y 1 - 0.7 = 0.3, so the
			// content moves to (-50, 300). InverseLerp clamps points outside the rect.
			float normalizedPointInListContentSpaceX = Mathf.InverseLerp(_modListContent.rect.xMin, _modListContent.rect.xMax, localPointInListContent.x);
			float normalizedPointInListContentSpaceY = 1f - Mathf.InverseLerp(_modListContent.rect.yMin, _modListContent.rect.yMax, localPointInListContent.y);
			float listContentCenteredLocalPointInListContentSpaceX = -Mathf.Lerp(_modListContent.rect.xMin, _modListContent.rect.xMax, normalizedPointInListContentSpaceX);
			float listContentCenteredLocalPointInListContentSpaceY = Mathf.Lerp(0, _modListContent.rect.height, normalizedPointInListContentSpaceY);
			Vector3 localPointInListContentCenteredInListContentSpace = new Vector3(listContentCenteredLocalPointInListContentSpaceX, listContentCenteredLocalPointInListContentSpaceY);
			_modListContent.localPosition = localPointInListContentCenteredInListContentSpace;
		}

		/// <summary>
		/// Lays out the recipe for the selected weapon. First it sends back dependencies that are
		/// not ingredients of this recipe. Then, for each list entry that is an ingredient, it sets
		/// the not-enough header, craftable flag and trace, adds the entry to
		/// _craftingDependencyEntries and, unless updateValues is set, tweens it to the next
		/// dependency locator. Finally it fills the craft panel's costs, buttons, glow and XP
		/// reward and parents the panel under the entry. A weapon with RarityID 0 only gets the
		/// hidden panel, the closed traces and the Rarity parameter.
		/// </summary>
		private void UpdateDependencies(ModEntry entry, Weapon selectedMod, bool updateValues = false, bool showCraftingLines = false, bool updateBalances = false)
		{
			bool craftable = selectedMod != null && selectedMod.RarityID > 0;

			_craftEntry.Display(false);
			_animator.SetTrigger(CloseTraceParam);
			_animator.SetInteger(RarityParamHash, selectedMod.RarityID);

			bool isWeaponEquipped = _context.WeaponID == entry.Card.Weapon.ID;

			if (craftable)
			{
				int dependencyTileIndex = 0;
				WeaponRecipe weaponRecipe = _dataService.GetWeaponRecipe(selectedMod.ID);

				if (_craftingDependencyEntries.Count > 0)
				{
					// The loop runs backward because Remove shortens the list during iteration;
					// the entry being selected is never sent back.
					for (int i = _craftingDependencyEntries.Count - 1; i >= 0; --i)
					{
						ModEntry dependency = _craftingDependencyEntries[i];
						if (EntryInRecipe(dependency.Card.Weapon, weaponRecipe) == null && dependency != entry)
						{
							StartCoroutine(MoveToListLayout(dependency, false));
							_craftingDependencyEntries.Remove(dependency);
						}
					}
				}

				CurrencyData[] currenciesRequired = weaponRecipe.Recipe.Currencies;
				int paragonRequired = _playerCache.FindCurrency(currenciesRequired, CurrencyType.Paragon);
				int goldRequired = _playerCache.FindCurrency(currenciesRequired, CurrencyType.Gold);
				// Both currencies must cover the recipe. For example, 500 gold owned against 600
				// required fails even with plenty of Paragon.
				bool enoughCoin = _playerCache.UserData.Profile.Paragon >= paragonRequired && _playerCache.UserData.Profile.Gold >= goldRequired;
				bool hasDependencyWeapons = true;

				for (int i = 0; i < _entries.Count; i++)
				{
					ModEntry entry2 = _entries[i];
					WeaponCard card = entry2.Card;
					Weapon dependencyMod = card.Weapon;
					// Tile order follows _entries order, counting only ingredients, and stops once
					// every locator is used. With four locators and five matching entries, the
					// fifth is neither laid out nor checked.
					WeaponIngredient weaponForRecipe = EntryInRecipe(dependencyMod, weaponRecipe);
					if (entry2 == entry || weaponForRecipe == null)
					{
						continue;
					}

					PlayerWeaponData playerWeaponData = _playerCache.GetPlayerWeaponData(weaponForRecipe.ID);

					if (card != null)
					{
						WeaponRecipe dependencyModRecipe = _dataService.GetWeaponRecipe(weaponForRecipe.ID);
						bool hasIngredientsForWeapon = _playerCache.HasWeaponIngredient(weaponForRecipe.ID, weaponForRecipe.Amount);

						// The header shows the owned amount against the required amount, with 0
						// owned when the player has no data.
						entry2.SetNotEnoughHeader(playerWeaponData != null ? playerWeaponData.Amount : 0, weaponForRecipe.Amount);
						hasDependencyWeapons &= hasIngredientsForWeapon;
						card.SetCraftable(_playerCache.CanCraftWeapons(dependencyModRecipe));

						if (updateBalances)
						{
							int dependencyAmount = _playerCache.GetWeaponIngredient(weaponForRecipe.ID);
							card.SetNewBalance(dependencyAmount);
						}

						// Entries already in _craftingDependencyEntries are kept once, but still
						// move to this recipe's locator.
						if (!_craftingDependencyEntries.Contains(entry2))
						{
							_craftingDependencyEntries.Add(entry2);
						}

						if (!updateValues)
						{
							// Skipped when updateValues is set, so a refresh after crafting or
							// recycling does not re-tween entries that are already on their
							// locators.
							StartCoroutine(MoveToCraftingLayout(entry2, _craftingDependencyLocators[dependencyTileIndex]));
						}

						if (showCraftingLines && _animator != null && dependencyTileIndex < TraceParams.Length)
						{
							// Trace N is lit only when the player holds enough of ingredient N.
							_animator.SetBool(TraceParams[dependencyTileIndex], hasIngredientsForWeapon);
						}
					}

					dependencyTileIndex++;
					if (_craftingDependencyLocators.Length == dependencyTileIndex)
					{
						break;
					}
				}

				// Crafting needs every laid-out ingredient in sufficient amount, plus both
				// currencies.
				bool canRecipeBeCrafted = hasDependencyWeapons && enoughCoin;
				if (_craftEntry != null)
				{
					int ownedRecipeBaseCount = _playerCache.GetWeaponIngredient(selectedMod.ID);
					bool hasRecipeBase = ownedRecipeBaseCount > 0;

					_craftEntry.SetGlow(canRecipeBeCrafted ? _customColors.GreenModStat : _customColors.RedModStat);
					bool hasWeaponOwned = _playerCache.GetPlayerWeaponData(entry.Card.Weapon.ID) != null;
					_craftEntry.SetWeaponOwnedState(hasWeaponOwned);

					// The sidebar offers equip only when the player holds at least one of the base
					// weapon.
					if (!hasRecipeBase)
					{
						_sidebarView.SetNotEquippable();
					}
					else
					{
						_sidebarView.SetEquipped(isWeaponEquipped);
					}

					_craftEntry.SetCraftButton(canRecipeBeCrafted);
					_craftEntry.SetCraftCost(currenciesRequired, canRecipeBeCrafted);

					CurrencyData[] recycleCurrenciesRequired = weaponRecipe.RecycleCost.Currencies;
					int paragonRecycleRequired = _playerCache.FindCurrency(recycleCurrenciesRequired, CurrencyType.Paragon);
					int goldRecycleRequired = _playerCache.FindCurrency(recycleCurrenciesRequired, CurrencyType.Gold);

					// Recycling needs at least one base weapon plus the recycle cost in both
					// currencies. The +XP label is only turned on here, and DeselectMod turns it
					// off.
					bool enoughRecycleCurrency = hasRecipeBase && _playerCache.UserData.Profile.Paragon >= paragonRecycleRequired
						&& _playerCache.UserData.Profile.Gold >= goldRecycleRequired;
					_craftEntry.SetRecycleButton(enoughRecycleCurrency);
					_craftEntry.SetRecycleCost(recycleCurrenciesRequired, enoughRecycleCurrency);
					_craftEntry.SetXpGainAmount(weaponRecipe.RecycleReward);
					if (enoughRecycleCurrency && _recycleXPText != null)
					{
						_recycleXPText.enabled = true;
						_recycleXPText.text = $"+{weaponRecipe.RecycleReward}";
					}

					// worldPositionStays is false, so the panel takes its local layout relative to
					// the entry's CraftingLocator.
					_craftEntry.Transform.SetParent(entry.CraftingLocator, false);
					_craftEntry.Display(true);
				}

				_animator.SetTrigger(OpenTraceParam);
				WeaponCard baseCard = entry.Card;
				// The target's own header is cleared once the layout is set.
				entry.RemoveHeader();
			}
		}

		/// <summary>
		/// After a craft, recomputes the balance of each ingredient of the target's recipe from the
		/// cache and pulses its cost display.
		/// </summary>
		private void UpdateDependencyBalances()
		{
			Weapon selectedMod = _craftingTargetEntry.Card.Weapon;

			for (int i = 0; i < _entries.Count; i++)
			{
				ModEntry entry = _entries[i];
				WeaponCard card = entry.Card;

				WeaponRecipe weaponRecipe = _dataService.GetWeaponRecipe(selectedMod.ID);
				Weapon dependencyMod = card.Weapon;
				WeaponIngredient weaponForRecipe = EntryInRecipe(dependencyMod, weaponRecipe);

				if (weaponForRecipe == null)
				{
					continue;
				}

				int dependencyAmount = _playerCache.GetWeaponIngredient(weaponForRecipe.ID);
				card.SetNewBalance(dependencyAmount);
				entry.TriggerCostPulse();
			}
		}

		/// <summary>
		/// Reads the player's level and XP for the current type. Fanfare is used when recycled XP
		/// arrives; the plain tween is used when the menu becomes active.
		/// </summary>
		private void UpdateXPBar(bool fanfare)
		{
			if (_xpView != null && _playerCache != null)
			{
				PlayerWeaponType playerWeaponType = _playerCache.GetWeaponType(_modContext.WeaponTypeID);
				_xpView.SetXP(playerWeaponType.LevelID, playerWeaponType.XP);

				if (fanfare)
				{
					_xpView.TweenWithFanfare();
				}
				else
				{
					_xpView.Tween();
				}
			}
		}

		/// <summary>
		/// Opens the crafting layout for an entry and is ignored while moves are running. The
		/// previous target first returns to its list slot and takes input again. Then the new
		/// target ignores input, the sidebar is filled, the entry and its ingredients move out, and
		/// the list view is hidden.
		/// </summary>
		private void OnModSelected(ModEntry entry)
		{
			if (entry == null || entry.Card == null)
			{
				return;
			}

			if (_runningAnimations != 0)
			{
				return;
			}

			_isCraftingLayout = true;

			if (_craftingTargetEntry != null)
			{
				ReplacePlaceholder(_craftingTargetEntry);
			}

			if (_craftingTargetEntry != null)
			{
				_craftingTargetEntry.RemoveHeader();
				_craftingTargetEntry.IgnoreInput = false;
			}

			_craftingTargetEntry = entry;
			_craftingTargetEntry.IgnoreInput = true;
			Weapon baseWeapon = entry.Card.Weapon;

			if (_craftingLayout != null)
			{
				_craftingLayout.SetActive(true);
			}

			if (_sidebarView != null)
			{
				PlayerWeaponData playerWeaponData = _playerCache.GetPlayerWeaponData(_craftingTargetEntry.Card.Weapon.ID);
				bool hasOwnedWeapon = playerWeaponData != null;
				_sidebarView.SetWeaponOwnedState(hasOwnedWeapon);
				_sidebarView.SetWeapon(baseWeapon);
				_sidebarView.SetEquipped(_context.WeaponID == baseWeapon.ID);
				_sidebarView.Display(true);
			}

			StartCoroutine(MoveToCraftingLayout(entry, _craftingTargetLocator));
			// showCraftingLines is true, so traces reflect the player's ingredient counts;
			// updateValues is false, so ingredients tween to their locators.
			UpdateDependencies(entry, baseWeapon, false, true);
			StartCoroutine(AnimateCraftingLayout());

			if (_modListView != null)
			{
				_modListView.gameObject.SetActive(false);
			}

			// Opening an entry clears its alert both in AlertService and on the entry itself.
			AlertService.RemoveAlert(AlertType.Weapon, baseWeapon.ID);
			entry.SetAlerted(false);

			AudioService.Play(_modSelect);
		}

		/// <summary>
		/// Marks the current target as owned and refreshes its count, sidebar, tint and craft panel
		/// from the cache; a target entry must already be selected.
		/// </summary>
		public void OnWeaponSlam()
		{
			int weaponCount = _playerCache.GetWeaponIngredient(_craftingTargetEntry.Card.Weapon.ID);

			_craftingTargetEntry.Card.SetNewBalance(weaponCount);
			_sidebarView.SetWeaponOwnedState(true);
			_craftingTargetEntry.Card.SetCardTint(true);
			_craftEntry.SetWeaponOwnedState(true);
		}

		/// <summary>
		/// Linear search of the recipe's ingredient list. It returns the first ingredient whose ID
		/// matches the weapon, or null when the weapon is not an ingredient.
		/// </summary>
		private static WeaponIngredient EntryInRecipe(Weapon dependencyMod, WeaponRecipe recipe)
		{
			WeaponIngredient outWeapon = null;
			foreach (WeaponIngredient weaponInRecipe in recipe.Recipe.Weapons)
			{
				if (weaponInRecipe.ID == dependencyMod.ID)
				{
					outWeapon = weaponInRecipe;
					break;
				}
			}
			return outWeapon;
		}

		// Currently equips weapon, not mod
		private void OnModEquipped()
		{
			// Sends a loadout edit for the slot being edited, passing 0 for the other slot. For
			// example, with SelectionType PrimaryWeapon and weapon 42, it sends 42 and 0.
			if (_craftingTargetEntry == null || _craftingTargetEntry.Card == null || _craftingTargetEntry.Card.Weapon == null)
			{
				return;
			}

			if (_apiService != null && _context != null)
			{
				LoadoutData selectedLoadout = _context.Loadout;
				if (selectedLoadout != null)
				{
					Weapon newWeapon = _craftingTargetEntry.Card.Weapon;
					int newPrimaryWeaponID = (_context.SelectionType == ArmorySelectionType.PrimaryWeapon) ? newWeapon.ID : 0;
					int newSecondaryWeaponID = (_context.SelectionType == ArmorySelectionType.SecondaryWeapon) ? newWeapon.ID : 0;
					_apiService.EditLoadout(selectedLoadout.ID, newPrimaryWeaponID, newSecondaryWeaponID, OnLoadoutConfirmed);
					AudioService.Play(_modEquipAudioEvent);
				}
			}
		}

		private void OnLoadoutConfirmed(EditLoadoutResponse response)
		{
			// Only a successful response with a target still selected updates state; otherwise
			// nothing on screen changes.
			if (response.Success && _sidebarView != null && _craftingTargetEntry != null && _craftingTargetEntry.Card != null && _craftingTargetEntry.Card.Weapon != null)
			{
				// The context is pointed at the cached loadout and the target weapon before the
				// equip check below.
				_context.Loadout = _playerCache.GetLoadout(response.Data.LoadoutID);
				_context.SelectionID = _craftingTargetEntry.Card.Weapon.ID;
				_modContext = _craftingTargetEntry.Card.Weapon;
				bool weaponEquipped = _context.WeaponID == _modContext.ID;

				_sidebarView.SetEquipped(weaponEquipped);

				if (weaponEquipped)
				{
					PlayerWeaponType baseWeaponType = _playerCache.GetWeaponType(_modContext.WeaponType.ID);
					baseWeaponType.WeaponSelected = _context.WeaponID;
				}

				// The old equipped header is removed and _equippedEntry moves to the entry
				// matching the new WeaponID. With no previous equipped entry, this step is
				// skipped.
				if (_equippedEntry != null)
				{
					_equippedEntry.RemoveHeader();

					for (int i = 0; i < _entries.Count; i++)
					{
						ModEntry entry = _entries[i];
						Weapon mod = entry.Card.Weapon;
						if (mod.ID == _context.WeaponID)
						{
							_equippedEntry = entry;
						}
					}
				}
			}
		}

		/// <summary>
		/// Shows the spinner on the craft button and posts a craft request with the target weapon's
		/// ID in the path; OnWeaponCrafted handles the reply.
		/// </summary>
		private void OnCraftSelected(CraftEntry clickedEntry)
		{
			clickedEntry.SetCraftSpinner(Spinner, true);

			string url = $"/api/user/weapons/{_craftingTargetEntry.Card.Weapon.ID}/craft";
			ModifyWeaponPayload modifyWeaponPayload = new ModifyWeaponPayload()
			{
				Auth = _apiService.ClientAuthenicationPayload
			};

			_apiService.Post<ModifyWeaponPayload, WeaponCraftedResponse>(url, modifyWeaponPayload, OnWeaponCrafted);
		}

		/// <summary>
		/// Follows the same pattern for recycling; the recycle sound plays when the request is
		/// sent, before any reply arrives.
		/// </summary>
		private void OnRecycleSelected(CraftEntry clickedEntry)
		{
			clickedEntry.SetRecycleSpinner(Spinner, true);

			string url = $"/api/user/weapons/{_craftingTargetEntry.Card.Weapon.ID}/recycle";
			ModifyWeaponPayload modifyWeaponPayload = new ModifyWeaponPayload()
			{
				Auth = _apiService.ClientAuthenicationPayload
			};

			_apiService.Post<ModifyWeaponPayload, WeaponRecycledResponse>(url, modifyWeaponPayload, OnWeaponRecycled);

			AudioService.Play(_recyclingAudioEvent);
		}

		private void OnCraftingDependencySelected(ModEntry entry)
		{
			// Dependency taps take the same path as a list selection.
			OnModSelected(entry);
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			// Only a press whose raycast hit the background object itself deselects; presses on
			// its children or on other UI do not.
			if (eventData.pointerPressRaycast.gameObject == _background.gameObject)
			{
				DeselectMod(true);
			}
		}

		public override void OnBackButtonPressed()
		{
			// While the crafting layout is open and in view, back collapses it instead of leaving
			// the menu.
			if (_inView && _isCraftingLayout)
			{
				DeselectMod(true);
			}
			else
			{
				base.OnBackButtonPressed();
			}
		}

		/// <summary>
		/// On success, applies inventory changes and refreshes ingredient balances, the equip
		/// button, currency, craftable flags and rarity counters, then starts the crafting
		/// animation; the spinner is cleared when that animation completes. On failure, the spinner
		/// is cleared at once and a message box shows the server's error text or a default.
		/// Telemetry with the recipe's ingredient and currency costs is sent in both cases.
		/// </summary>
		private void OnWeaponCrafted(WeaponCraftedResponse craftedResponse)
		{
			Weapon weapon = _craftingTargetEntry.Card.Weapon;

			if (craftedResponse.Success)
			{
				_playerCache.ProcessInventoryUpdates(craftedResponse.Data.InventoryUpdates);
				UpdateDependencyBalances();

				int weaponCount = _playerCache.GetWeaponIngredient(weapon.ID);
				PlayerWeaponType weaponType = _playerCache.GetWeaponType(weapon.WeaponTypeID);
				// Here usable needs the weapon's Level at or below the player's LevelID and at
				// least one owned, the opposite level comparison from RefreshEntry's
				// unLockedWeapon.
				bool weaponLevelUnlocked = weapon.Level <= weaponType.LevelID;
				bool usable = weaponLevelUnlocked && (weaponCount > 0);
				bool isWeaponEquipped = weapon.ID == _context.WeaponID;

				// The equip button is toggled only for a weapon that is not already equipped.
				if (!isWeaponEquipped)
				{
					_sidebarView.ToggleEquipButtonState(usable);
				}

				if (_currencyView != null)
				{
					_currencyView.Refresh();
				}

				RefreshCraftableState();
				GatherWeaponTotals();
				// Subscribed for each craft and removed in OnCraftingAnimationComplete, so each
				// animation has one subscription.
				_craftingAnimation.CraftingAnimationCompleteEvent += _craftingCompleteEvent;
				_craftingAnimation.StartCraftingAnimation(_craftingTargetEntry.Card.WeaponCardImage);
				AlertService.RemoveAlert(AlertType.Weapon, weapon.ID);
			}
			else
			{
				if (_craftEntry != null)
				{
					_craftEntry.SetCraftSpinner(Spinner, false);
				}

				string body = "Unable to craft this weapon at this time.";
				if (craftedResponse != null && craftedResponse.Error != null)
				{
					body = craftedResponse.Error.Message;
				}

				_messageBox.Show("UNABLE TO CRAFT", body, MessageBoxType.Confirm, "CONFIRM", "CANCEL");

				_logger.LogError($"Unable to craft weapon! Response: {craftedResponse?.Error} Gold: {_playerCache.UserData.Profile.Gold} Paragon: {_playerCache.UserData.Profile.Paragon}");
			}

			WeaponRecipe recipe = _dataService.GetWeaponRecipe(weapon.ID);
			WeaponIngredient[] ingredients = recipe.Recipe.Weapons;
			AnalyticsWeaponIngredient[] analyticsIngredients = new AnalyticsWeaponIngredient[ingredients.Length];

			for (int i = 0; i < ingredients.Length; i++)
			{
				analyticsIngredients[i] = new AnalyticsWeaponIngredient()
				{
					ID = ingredients[i].ID,
					Amount = ingredients[i].Amount
				};
			}

			CraftingAnalyticsInfo analyticsInfo = new CraftingAnalyticsInfo()
			{
				WeaponID = weapon.ID,
				TypeID = weapon.WeaponTypeID,
				IngredientCosts = analyticsIngredients
			};

			// Costs are summed per type, so a recipe listing gold twice, as 100 and 50, reports
			// 150.
			CurrencyData[] ingredientsCosts = recipe.Recipe.Currencies;
			for (int i = 0; i < ingredientsCosts.Length; i++)
			{
				if (ingredientsCosts[i].Type == CurrencyType.Gold)
				{
					analyticsInfo.GoldCost += ingredientsCosts[i].Amount;
				}
				if (ingredientsCosts[i].Type == CurrencyType.Paragon)
				{
					analyticsInfo.ParagonCost += ingredientsCosts[i].Amount;
				}
			}

			TelemetryService.CraftMod(analyticsInfo);
		}

		/// <summary>
		/// Clears the spinner and re-runs UpdateDependencies with updateValues set, so entries stay
		/// on their locators while headers, traces and costs reflect the new inventory. It then
		/// unsubscribes.
		/// </summary>
		private void OnCraftingAnimationComplete()
		{
			if (_craftEntry != null)
			{
				_craftEntry.SetCraftSpinner(Spinner, false, true);
			}
			else
			{
				LogError($"{nameof(_craftEntry)} is null! Could not clear spinner!");
			}

			UpdateDependencies(_craftingTargetEntry, _craftingTargetEntry.Card.Weapon, true, true);
			_craftingAnimation.CraftingAnimationCompleteEvent -= _craftingCompleteEvent;
		}

		/// <summary>
		/// Clears the spinner first in every case. On success, it applies inventory changes,
		/// re-lays out the recipe without moving entries, and updates the target's count. It also
		/// blocks equip when none remain, refreshes currency, launches an XP fountain from the
		/// recycle button to the XP bar, and reports telemetry.
		/// </summary>
		private void OnWeaponRecycled(WeaponRecycledResponse recycledResponse)
		{
			if (_craftEntry != null)
			{
				_craftEntry.SetRecycleSpinner(Spinner, false);
			}
			else
			{
				LogError($"{nameof(_craftEntry)} is null! Could not clear spinner!");
			}

			if (recycledResponse.Success)
			{
				_playerCache.ProcessInventoryUpdates(recycledResponse.Data.InventoryUpdates);
				Weapon recycledWeapon = _craftingTargetEntry.Card.Weapon;
				UpdateDependencies(_craftingTargetEntry, recycledWeapon, true, true);
				int weaponCount = _playerCache.GetWeaponIngredient(recycledWeapon.ID);
				_craftingTargetEntry.Card.SetNewBalance(weaponCount);

				bool usable = weaponCount > 0;

				if (!usable)
				{
					_sidebarView.SetNotEquippable();
				}

				if (_currencyView != null)
				{
					_currencyView.Refresh();
				}

				WeaponRecipe weaponRecipe = _dataService.GetWeaponRecipe(recycledWeapon.ID);
				// The fountain is tracked until it completes, so transition out can stop it; the
				// XP bar updates when its first particles arrive.
				ParticleAttractor fountain = CoinFountainFactory.StartNewCoinFountain(transform, _craftEntry.RecycleButtonLocator.position, _xpView.AttractorLocator.position, weaponRecipe.RecycleReward, ParticleAttractor.ParticleType.Xp, _onInitialParticleDeath, _onParticleAttractorComplete);
				_activeXPFountains.Add(fountain);

				CurrencyData[] recipeCost = weaponRecipe.Recipe.Currencies;

				RecyclingAnalyticsInfo recyclingAnalytics = new RecyclingAnalyticsInfo()
				{
					WeaponID = recycledWeapon.ID,
					RewardXP = weaponRecipe.RecycleReward
				};

				for (int i = 0; i < recipeCost.Length; i++)
				{
					if (recipeCost[i].Type == CurrencyType.Gold)
					{
						recyclingAnalytics.GoldCost += recipeCost[i].Amount;
					}
					if (recipeCost[i].Type == CurrencyType.Paragon)
					{
						recyclingAnalytics.ParagonCost += recipeCost[i].Amount;
					}
				}

				TelemetryService.RecycleMod(recyclingAnalytics);
			}
			else
			{
				string body = "Unable to recycle this weapon at this time.";
				if (recycledResponse != null && recycledResponse.Error != null)
				{
					body = recycledResponse.Error.Message;
				}

				_messageBox.Show("UNABLE TO CRAFT", body, MessageBoxType.Confirm, "CONFIRM", "CANCEL");

				_logger.LogError($"Unable to recycle weapon! Response: {recycledResponse?.Error} Gold: {_playerCache.UserData.Profile.Gold} Paragon: {_playerCache.UserData.Profile.Paragon}");
			}
		}

		/// <summary>
		/// Remove event listener and remove attractor from active list when the particle fountain is finished
		/// </summary>
		private void OnCoinFountainComplete(ParticleAttractor attractor)
		{
			// A null attractor is ignored; the initial-death handler is removed separately in
			// OnInitialParticleDeath.
			if (attractor != null)
			{
				_activeXPFountains.Remove(attractor);
				attractor.ParticleAttractorCompleteEvent -= _onParticleAttractorComplete;
			}
		}

		/// <summary>
		/// Update the XP bar when the initial set of particles reaches the attractor
		/// </summary>
		private void OnInitialParticleDeath(ParticleAttractor attractor)
		{
			// Uses the fanfare tween, since this is when the recycled XP reaches the bar.
			UpdateXPBar(true);
			attractor.InitialParticleDeathEvent -= _onInitialParticleDeath;
		}

		/// <summary>
		/// Callback used to refresh the craftable and recycle state after gold or paragon have been updated
		/// </summary>
		private void OnCurrencyUpdated()
		{
			// Craftable flags refresh for all entries even with no target. The recycle button is
			// then re-evaluated with the same rule UpdateDependencies uses: at least one base
			// weapon plus both recycle currencies.
			RefreshCraftableState();

			if (_craftingTargetEntry == null || _craftEntry == null)
			{
				return;
			}

			Weapon craftingEntryWeapon = _craftingTargetEntry.Card.Weapon;
			int ownedRecipeBaseCount = _playerCache.GetWeaponIngredient(craftingEntryWeapon.ID);
			bool hasRecipeBase = ownedRecipeBaseCount > 0;

			WeaponRecipe craftingWeaponRecipe = _dataService.GetWeaponRecipe(craftingEntryWeapon.ID);

			CurrencyData[] recycleCurrenciesRequired = craftingWeaponRecipe.RecycleCost.Currencies;
			int playerParagon = _playerCache.UserData.Profile.Paragon;
			int playerGold = _playerCache.UserData.Profile.Gold;
			bool enoughRecycleCurrency = hasRecipeBase && playerParagon >= _playerCache.FindCurrency(recycleCurrenciesRequired, CurrencyType.Paragon)
				&& playerGold >= _playerCache.FindCurrency(recycleCurrenciesRequired, CurrencyType.Gold);
			_craftEntry.SetRecycleButton(enoughRecycleCurrency);
			_craftEntry.SetRecycleCost(recycleCurrenciesRequired, enoughRecycleCurrency);

			CurrencyData[] currenciesRequired = craftingWeaponRecipe.Recipe.Currencies;
			int dependencyTileIndex = 0;
			bool enoughCurrencyForCraft = playerParagon >= _playerCache.FindCurrency(currenciesRequired, CurrencyType.Paragon)
				&& playerGold >= _playerCache.FindCurrency(currenciesRequired, CurrencyType.Gold);
			bool hasDependencyWeapons = true;

			if (enoughCurrencyForCraft)
			{
				for (int i = 0; i < _entries.Count; i++)
				{
					ModEntry entry = _entries[i];
					WeaponCard card = entry.Card;
					Weapon dependencyMod = card.Weapon;
					WeaponIngredient weaponForRecipe = EntryInRecipe(dependencyMod, craftingWeaponRecipe);
					if (entry == _craftingTargetEntry || weaponForRecipe == null)
					{
						continue;
					}

					if (card != null)
					{
						bool hasIngredientsForWeapon = _playerCache.HasWeaponIngredient(weaponForRecipe.ID, weaponForRecipe.Amount);
						hasDependencyWeapons &= hasIngredientsForWeapon;
					}

					dependencyTileIndex++;
					if (_craftingDependencyLocators.Length == dependencyTileIndex)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Refreshes the equipped state of every mod entry
		/// </summary>
		private void RefreshModEntries()
		{
			// Applies only equipped or level-required headers; other headers stay as they are.
			for (int i = 0; i < _entries.Count; i++)
			{
				ModEntry entry = _entries[i];
				SetEquippedState(entry);
			}
		}

		/// <summary>
		/// Unlike SetEquippedState, this always sets a header: level-required when the weapon's
		/// Level is above the player's LevelID, otherwise equipped if the weapon matches
		/// _equippedEntry, otherwise none.
		/// </summary>
		private void UpdateLevelLockedState(ModEntry entry)
		{
			if (entry == null || entry.Card == null || _playerCache == null)
			{
				return;
			}

			Weapon weapon = entry.Card.Weapon;
			int weaponLevel = weapon.Level;
			PlayerWeaponType weaponType = _playerCache.GetWeaponType(weapon.WeaponTypeID);
			bool unLockedWeapon = weaponLevel > weaponType.LevelID;
			bool isEquipped = _equippedEntry != null && _equippedEntry.Card != null && _equippedEntry.Card.Weapon != null && _equippedEntry.Card.Weapon.ID == weapon.ID;

			if (unLockedWeapon)
			{
				entry.SetLevelRequiredHeader(weaponLevel, _weaponName.text);
			}
			else if (!isEquipped)
			{
				entry.RemoveHeader();
			}
			else
			{
				entry.SetEquippedHeader();
			}
		}

		private void RefreshCraftableState()
		{
			for (int i = 0; i < _entries.Count; i++)
			{
				ModEntry entry = _entries[i];
				Weapon weapon = entry.Card.Weapon;
				WeaponRecipe weaponRecipe = _dataService.GetWeaponRecipe(weapon.ID);
				// An entry with no recipe is shown as not craftable.
				bool canCraft = weaponRecipe != null && _playerCache.CanCraftWeapons(weaponRecipe);
				entry.Card.SetCraftable(canCraft);
			}
		}

		/// <summary>
		/// Snaps an entry back to its list slot without a tween. An entry still showing a
		/// not-enough header first gets its equipped or level-required header back. Entries without
		/// a placeholder are left alone.
		/// </summary>
		private void ResetEntry(ModEntry entry)
		{
			if (entry == null || _craftingLayout == null || entry.ListPlaceholder == null)
			{
				return;
			}

			Transform previous = entry.ListPlaceholder;

			if (entry.HeaderState == ModEntryHeaderState.NotEnoughIngredients)
			{
				SetEquippedState(entry);
			}
			entry.transform.position = entry.transform.position;
			ReplacePlaceholder(entry);
		}
	}
}
