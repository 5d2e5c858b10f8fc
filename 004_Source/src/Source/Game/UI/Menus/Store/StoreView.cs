/*
 * Drives the in-game store menu: it builds one category view per eligible bundle category, routes
 * purchases to either an in-game currency request or the platform purchasing service, and reacts
 * to the results. Opening the menu starts a coroutine that sizes and fills the category list and
 * only then runs the base transition-in, recording where the Paragon and Gold sections begin so
 * ScrollTo can jump to them. Tick shows the rotating dynamic store's countdown while the menu is
 * visible and otherwise requests a refresh once the server's next-refresh time has passed.
 * Purchase signals, currency updates and game requests arrive through handlers registered in
 * Initialize and removed in Dispose, which must therefore run after Initialize.
 */
using SYBEVAN;
using Neon.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using SYBEVAN.Tickers;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Signals;
using SYBEVAN.WebServices.Data;

using Source.Core;
using Source.Core.Audio;
using Source.Core.Caches;
using Source.Core.Overlays;
using Source.Core.Purchasing;
using Source.Core.Tweens;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Server;
using Source.Core.WebServices.Responses.User;
using Source.Game.Atlases;
using Source.Game.Data;
using Source.Game.UI.Menus.Armory;
using Source.Game.UI.Menus.BountyBoxOpen;

using GetDynamicStoreResponse = Source.Core.WebServices.Responses.User.GetDynamicStoreResponse;

namespace Source.Game.UI.Menus.Store
{
    public sealed class StoreView : MenuView, ITickable, IDisposable
    {
        /// <summary>
        /// Minimum gap in seconds, measured on Time.time, between two dynamic store refresh
        /// requests; RefreshDynamicStoreSlots pushes _timeNextRefreshAvailable forward by this
        /// amount on every request.
        /// </summary>
        private const float MinTimeBetweenRefreshes = 15.0f;

        [SerializeField] private ScrollRect _scrollRect = null;
        [SerializeField] private Transform _categoryListTransform = null;
        [SerializeField] private SpinnerTarget _spinnerTarget = null;
        [SerializeField] private StoreBuyCurrencyEntry _storeBuyCurrencyEntryPrefab = null;

        [Header("Glow Backing Assets")]
        [SerializeField] private Sprite _glowBackingCommon = null;
        [SerializeField] private Sprite _glowBackingRare = null;
        [SerializeField] private Sprite _glowBackingEpic = null;
        [SerializeField] private Sprite _glowBackingLegendary = null;
        [SerializeField] private Sprite _glowBackingBlueprint = null;
        [SerializeField] private Sprite _glowBackingGold = null;
        [SerializeField] private Sprite _glowBackingParagon = null;

        [Header("CurrencyIcon Assets")]
        [SerializeField] private Sprite _goldSprite = null;
        [SerializeField] private Sprite _paragonSprite = null;
        [SerializeField] private Sprite _checkmarkSprite = null;

        [Header("Audio Events")]
        [SerializeField] private AudioEvent _purchaseSuccessGoldAudioEvent = null;
        [SerializeField] private AudioEvent _purchaseSuccessParagonAudioEvent = null;
        [SerializeField] private AudioEvent _purchaseDeniedAudioEvent = null;
        [SerializeField] private AudioEvent _purchaseCompletedAudioEvent = null;
        [SerializeField] private AudioEvent _purchaseSuccessAudioEvent = null;
        [SerializeField] public AudioEvent _buttonPressAudioEvent = null;

        [SerializeField] private EasingTypes _scrollToEaseType = EasingTypes.QuadIn;
        [SerializeField] private float _scrollToSpeed = 1200.0f;

        /// <summary>
        /// Single-element list shared by every instance and reused for each dynamic store purchase:
        /// OnPurchaseWithGameCurrency overwrites its one entry with the purchased slot's item
        /// before firing the signal, so it does not build a new list each time.
        /// </summary>
        private static readonly List<StoreBundleItemData> TempDynamicItems = new List<StoreBundleItemData> { new StoreBundleItemData() };

        /// <summary>
        /// Unity-facing scene references and tuning values are above; the fields below hold runtime
        /// state shared between the populate, scroll and purchase paths.
        /// </summary>
        private StoreEntry _selectedEntry;
        private List<StoreCategoryView> _storeCategoryViews;
        private InitialParticleDeath _attractorOnInitialParticleDeath;
        private bool _isFirstRun;
        private float _timeNextRefreshAvailable;
        /// <summary>
        /// The category view showing the dynamic store, assigned during Populate; it stays null
        /// until a populate has reached that category, so Tick and the refresh paths check it
        /// first.
        /// </summary>
        private StoreCategoryView _dynamicCategory;
        /// <summary>
        /// Context passed into OnMenuTransitionIn, kept so Populate can hand it to the base
        /// transition once population finishes.
        /// </summary>
        private object _menuContext;

        private SYBEVANCoroutine _populateCoroutine;
        private SYBEVANCoroutine _scrollToCoroutine;
        /// <summary>
        /// Scroll offsets of the Paragon and Gold categories, computed at the end of Populate and
        /// read by ScrollTo; until the first populate completes they remain 0.
        /// </summary>
        private float _paragonCategoryVerticalPosition;
        private float _goldCategoryVerticalPosition;
        private ResponseHandler<PurchaseWithGameCurrencyResponse> _onPurchaseWithGameCurrency;

        [Inject] public IDataService DataService { get; private set; }
        [Inject] public IVisualDataService VisualDataService { get; private set; }
        [Inject] public IPlayerCache PlayerCache { get; private set; }
        [Inject] public CustomColors CustomColors { get; private set; }
        [Inject] public StoreEntryFactory StoreEntryFactory { get; private set; }
        [Inject] public IBadgeAtlas BadgeAtlas { get; private set; }
        [Inject] public IAudioService AudioService { get; set; }

        [Inject] private StoreCategoryViewFactory StoreCategoryViewFactory { get; set; }
        [Inject] private IPurchasingService PurchasingService { get; set; }
        [Inject] private IClientAPIService ClientAPIService { get; set; }
        [Inject] private Spinner Spinner { get; set; }
        [Inject] private IMessageBox MessageBox { get; set; }
        [Inject] private BlockingMessage BlockingMessage { get; set; }
        [Inject] private CoinFountainFactory CoinFountainFactory { get; set; }
        [Inject] private CurrencyView CurrencyView { get; set; }
        [Inject] private ServerTime ServerTime { get; set; }
        [Inject] private IBlueprintCompleteContext BlueprintCompleteContext { get; set; }
        [Inject] private Pathing Pathing { get; set; }

        [Inject] private PurchaseSuccessSignal PurchaseSuccessSignal { get; set; }
        [Inject] private PurchaseFailureSignal PurchaseFailureSignal { get; set; }
        [Inject] private PurchaseDeferredSignal PurchaseDeferredSignal { get; set; }
        [Inject] private CurrencyUpdatedSignal CurrencyUpdatedSignal { get; set; }
        [Inject] private RequestingGameSignal RequestingGameSignal { get; set; }
        [Inject] private PurchasedWithGameCurrencySignal PurchasedWithGameCurrencySignal { get; set; }

        public Sprite GlowBackingCommon { get { return _glowBackingCommon; } }
        public Sprite GlowBackingRare { get { return _glowBackingRare; } }
        public Sprite GlowBackingEpic { get { return _glowBackingEpic; } }
        public Sprite GlowBackingLegendary { get { return _glowBackingLegendary; } }
        public Sprite GlowBackingBlueprint { get { return _glowBackingBlueprint; } }
        public Sprite GlowBackingGold { get { return _glowBackingGold; } }
        public Sprite GlowBackingParagon { get { return _glowBackingParagon; } }

        public Sprite GoldSprite { get { return _goldSprite; } }
        public Sprite ParagonSprite { get { return _paragonSprite; } }
        public Sprite CheckmarkSprite { get { return _checkmarkSprite; } }

        public StoreBuyCurrencyEntry StoreBuyCurrencyEntryPrefab { get { return _storeBuyCurrencyEntryPrefab; } }

        /// <summary>
        /// True from the moment a dynamic store refresh is requested until its response arrives;
        /// while set, further refreshes are blocked and purchases of dynamic store bundles are
        /// ignored.
        /// </summary>
        public bool WaitingForDynamicStoreRefresh { get; private set; }

        /// <summary>
        /// Besides the base setup, rejects a zero or negative scroll speed because ScrollTo divides
        /// by it, and creates the two callbacks once so the same delegate objects are reused for
        /// every coin fountain and purchase request.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            if (_scrollToSpeed.IsZero() || _scrollToSpeed < 0)
            {
                LogError($"{nameof(_scrollToSpeed)}: {_scrollToSpeed} is invalid! Setting it to 1.");
                _scrollToSpeed = 1;
            }

            WaitingForDynamicStoreRefresh = false;
            _isFirstRun = true;
            _storeCategoryViews = new List<StoreCategoryView>();
            _attractorOnInitialParticleDeath = OnParticleAttractorInitialParticleDeath;
            _onPurchaseWithGameCurrency = OnPurchaseWithGameCurrency;

        }

        /// <summary>
        /// Subscribes the five signal handlers; Dispose removes exactly these five, so the two
        /// lists have to change together.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            PurchaseSuccessSignal?.Register(OnPurchaseSuccess);
            PurchaseFailureSignal?.Register(OnPurchaseFailure);
            PurchaseDeferredSignal?.Register(OnPurchaseDeferred);
            CurrencyUpdatedSignal?.Register(OnCurrencyUpdated);
            RequestingGameSignal?.Register(OnRequestingGameSignal);
        }

        /// <summary>
        /// Releases assets held by each category view, unsubscribes the handlers added in
        /// Initialize, and drops injected references; after this any late callback sees null
        /// services, which OnRefreshDynamicStore checks for through PlayerCache.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < _storeCategoryViews.Count; i++)
            {
                _storeCategoryViews[i].CleanUpAssets();
            }

            PurchaseSuccessSignal?.UnRegister(OnPurchaseSuccess);
            PurchaseFailureSignal?.UnRegister(OnPurchaseFailure);
            PurchaseDeferredSignal?.UnRegister(OnPurchaseDeferred);
            CurrencyUpdatedSignal?.UnRegister(OnCurrencyUpdated);
            RequestingGameSignal?.UnRegister(OnRequestingGameSignal);

            StoreCategoryViewFactory = null;
            StoreEntryFactory = null;

            DataService = null;
            PurchasingService = null;
            VisualDataService = null;
            ClientAPIService = null;
            PlayerCache = null;
            BadgeAtlas = null;

            Spinner = null;
            MessageBox = null;
            BlockingMessage = null;
            CoinFountainFactory = null;
            CurrencyView = null;
            CustomColors = null;
            ServerTime = null;
            BlueprintCompleteContext = null;
            Pathing = null;

            PurchaseSuccessSignal = null;
            PurchaseFailureSignal = null;
            PurchaseDeferredSignal = null;
            CurrencyUpdatedSignal = null;
            RequestingGameSignal = null;
        }

        /// <summary>
        /// While hidden, attempts a dynamic store refresh every tick, relying on
        /// RefreshDynamicStoreSlots' own gating to send at most one request per due period; while
        /// visible, updates the dynamic category's countdown instead.
        /// </summary>
        public void Tick()
        {
            if (!_isVisible)
            {
                RefreshDynamicStoreSlots();
            }
            else
            {
                long currentServerTime;
                if (_dynamicCategory != null && ServerTime.TryGetServerTime(out currentServerTime))
                {
                    // Clamped at zero so an overdue refresh shows 0 rather than a negative time:
                    // with DateNextStoreRefresh 1000 and server time 1030, Math.Max(0, -30) gives
                    // 0.
                    long secondsLeft = Math.Max(0, PlayerCache.UserData.Profile.DateNextStoreRefresh - currentServerTime);
                    _dynamicCategory.UpdateTimer((int)secondsLeft);
                }
            }
        }

        /// <summary>
        /// Restarts population from scratch; stopping a running pass first keeps two coroutines
        /// from filling the same category views at once.
        /// </summary>
        private void StartPopulate()
        {
            if (_populateCoroutine != null && _populateCoroutine.IsRunning)
            {
                _populateCoroutine.Stop();
            }
            _populateCoroutine = SYBEVANStartCoroutine(Populate());
        }

        /// <summary>
        /// Fills each category view in order, waiting on each view's own Populate and an extra
        /// frame between categories, and sums their heights to find where the Paragon and Gold
        /// sections start. The base transition-in runs only at the end, so the menu animates in
        /// after its contents are built; if the coroutine is stopped first, that call never
        /// happens.
        /// </summary>
        private IEnumerator Populate()
        {
            yield return EnsureCategoryViewCount();

            List<StoreBundleCategoryData> bundleCategories = DataService.StoreBundleCategories;
            int storeCategoriesProcessed = 0;

            float totalVerticalSpace = 0;
            float verticalSpaceUntilParagon = 0;
            float verticalSpaceUntilGold = 0;

            for (int i = 0; i < bundleCategories.Count; i++)
            {
                StoreBundleCategoryData bundleCategory = bundleCategories[i];
                // Uses the same skip rules as EnsureCategoryViewCount, so storeCategoriesProcessed
                // indexes a view that exists; Promotions is left out when TestFlightChecker
                // reports a TestFlight build.
                if(!bundleCategory.IsValidForStore() || (bundleCategories[i].ID == (int)StoreBundleCategoryType.Promotions && TestFlightChecker.IsRunningInTestFlight()) )
                {
                    continue;
                }

                if (bundleCategory.ID == (int)StoreBundleCategoryType.DynamicStore)
                {
                    _dynamicCategory = _storeCategoryViews[storeCategoriesProcessed];
                }
                else if (bundleCategory.ID == (int)StoreBundleCategoryType.Paragon)
                {
                    // Records the height of everything placed before this category. For example,
                    // if a 300-unit category precedes Paragon and Paragon itself is 200 units
                    // tall, Paragon starts at 300 and a Gold category after it starts at 500.
                    verticalSpaceUntilParagon = totalVerticalSpace;
                }
                else if (bundleCategory.ID == (int)StoreBundleCategoryType.Gold)
                {
                    verticalSpaceUntilGold = totalVerticalSpace;
                }

                yield return _storeCategoryViews[storeCategoriesProcessed].Populate(this, storeCategoriesProcessed, bundleCategory);
                // Height is read after the view's Populate has finished, so it reflects the newly
                // filled contents.
                float categoryVerticalSpace = _storeCategoryViews[storeCategoriesProcessed].Height;
                totalVerticalSpace += categoryVerticalSpace;
                yield return null;
                storeCategoriesProcessed++;
            }
            // Both offsets get the same fixed addition of 16 before ScrollTo uses them.
            _paragonCategoryVerticalPosition = verticalSpaceUntilParagon + 16;
            _goldCategoryVerticalPosition = verticalSpaceUntilGold + 16;

            base.OnMenuTransitionIn(_menuContext);
        }

        /// <summary>
        /// Brings the number of pooled category views in line with the number of categories
        /// Populate will show, spawning the shortfall or releasing the surplus from the end of the
        /// list.
        /// </summary>
        private IEnumerator EnsureCategoryViewCount()
        {
            List<StoreBundleCategoryData> bundleCategories = DataService.StoreBundleCategories;
            int bundleCategoryCount = 0;
            for (int i = 0; i < bundleCategories.Count; i++)
            {
                if (bundleCategories[i].ID == (int)StoreBundleCategoryType.Promotions && TestFlightChecker.IsRunningInTestFlight())
                {
                    continue;
                }
                // The count must follow the same filter as Populate; if it counted more or fewer
                // categories, Populate would index views that don't exist or leave extra ones
                // unfilled.
                if (bundleCategories[i].IsValidForStore())
                {
                    bundleCategoryCount++;
                }
            }

            if (_storeCategoryViews.Count < bundleCategoryCount)
            {
                int missingEntryCount = bundleCategoryCount - _storeCategoryViews.Count;
                for (int i = 0; i < missingEntryCount; i++)
                {
                    // New views are parented under the list transform without keeping world
                    // position, and are told which store owns them before Populate uses them.
                    StoreCategoryView storeCategory = StoreCategoryViewFactory.Spawn();
                    storeCategory.StoreView = this;
                    storeCategory.transform.SetParent(_categoryListTransform, false);
                    _storeCategoryViews.Add(storeCategory);
                    // Spreads spawning over frames by yielding after every second spawn; with 5
                    // missing views it yields at i = 0, 2 and 4.
                    if (i % 2 == 0)
                    {
                        yield return null;
                    }
                }
            }
            else if (_storeCategoryViews.Count > bundleCategoryCount)
            {
                int entriesToRemove = _storeCategoryViews.Count - bundleCategoryCount;
                for (int i = 0; i < entriesToRemove; i++)
                {
                    // Removes from the end so the remaining views keep their indexes, which match
                    // category order in Populate.
                    int lastIndex = _storeCategoryViews.Count - 1;
                    StoreCategoryView toRemove = _storeCategoryViews[lastIndex];
                    toRemove.Release();
                    _storeCategoryViews.RemoveAt(lastIndex);
                }
            }
        }

        /// <summary>
        /// Does not call the base transition right away: it resets the scroll to the top and starts
        /// Populate, which makes that call when finished.
        /// </summary>
        protected override void OnMenuTransitionIn(object menuContext)
        {
            _menuContext = menuContext;
            _scrollRect.verticalNormalizedPosition = 1;
            StartPopulate();
            for (int i = 0; i < _storeCategoryViews.Count; i++)
            {
                _storeCategoryViews[i].SetPreviewObjectsActive(true);
            }
        }

        /// <summary>
        /// Stopping an unfinished populate also cancels its deferred base transition-in.
        /// </summary>
        protected override void OnMenuTransitionOut()
        {
            base.OnMenuTransitionOut();
            if (_populateCoroutine != null && _populateCoroutine.IsRunning)
            {
                _populateCoroutine.Stop();
            }
        }

        /// <summary>
        /// Hides each category's preview objects while the menu is inactive; OnMenuTransitionIn
        /// shows them again.
        /// </summary>
        protected override void OnMenuDeactivated()
        {
            for (int i = 0; i < _storeCategoryViews.Count; i++)
            {
                _storeCategoryViews[i].SetPreviewObjectsActive(false);
            }
        }

        /// <summary>
        /// Ignores unknown bundles and dynamic store bundles while a refresh is pending, since that
        /// slot's contents may be about to change. Bundles with an in-game price go through a
        /// confirmation box and a server request; all others go to the platform purchasing service,
        /// which is skipped in the Unity editor on any desktop OS.
        /// </summary>
        public void Purchase(int bundleID)
        {
            StoreBundleData bundleData = DataService.GetStoreBundleData(bundleID);
            if (bundleData == null || (bundleData.CategoryID == (int)StoreBundleCategoryType.DynamicStore && WaitingForDynamicStoreRefresh))
            {
                return;
            }

            PlayStoreEntryClickAudioEvent();

            if (bundleData.PriceGold > 0 || bundleData.PriceParagon > 0)
            {
                // Gold takes precedence: a bundle with both prices set is offered and charged in
                // gold.
                bool isGold = bundleData.PriceGold > 0;

                string coloredName = bundleData.GetColoredName(DataService, PlayerCache, CustomColors);
                string colorHex;
                string currencyName;
                if (isGold)
                {
                    colorHex = StoreBundleColorSet.Gold.GetColorHex(CustomColors);
                    currencyName = "Gold";
                }
                else
                {
                    colorHex = StoreBundleColorSet.Paragon.GetColorHex(CustomColors);
                    currencyName = "Paragon";
                }

                // Builds rich text with the bundle's colored name and a price tinted in the
                // currency's color, e.g. "Buy <name> using <COLOR=#hex>250 Gold</COLOR>?".
                string bodyMessageFormat = $"Buy {coloredName} using <COLOR=#{colorHex}>{(isGold ? bundleData.PriceGold : bundleData.PriceParagon)} {currencyName}</COLOR>?";

                int tempBundleID = bundleID;
                if (isGold)
                {
                    // The spinner, server request and sound only run when the player presses BUY;
                    // cancelling does nothing. The reply comes back through
                    // OnPurchaseWithGameCurrency.
                    MessageBox.Show("CONFIRM PURCHASE?", bodyMessageFormat, MessageBoxType.ConfirmCancel, "BUY", "CANCEL", () =>
                    {
                        Spinner.SetIsSpinning(true, _spinnerTarget);
                        ClientAPIService.PurchaseWithGameCurrency(StoreBundleItemType.Gold, tempBundleID, _onPurchaseWithGameCurrency);
                        AudioService.Play(_purchaseSuccessAudioEvent);
                    });
                }
                else
                {
                    MessageBox.Show("CONFIRM PURCHASE?", bodyMessageFormat, MessageBoxType.ConfirmCancel, "BUY", "CANCEL", () =>
                    {
                        Spinner.SetIsSpinning(true, _spinnerTarget);
                        ClientAPIService.PurchaseWithGameCurrency(StoreBundleItemType.Paragon, tempBundleID, _onPurchaseWithGameCurrency);
                        AudioService.Play(_purchaseSuccessAudioEvent);
                    });
                }
            }
            else if (Application.platform != RuntimePlatform.WindowsEditor &&
                     Application.platform != RuntimePlatform.OSXEditor &&
                     Application.platform != RuntimePlatform.LinuxEditor)
            {
                // The spinner started here is stopped by OnPurchaseSuccess, OnPurchaseFailure or
                // OnPurchaseDeferred when the purchasing service raises its signal.
                Spinner.SetIsSpinning(true, _spinnerTarget);
                PurchasingService.Purchase(bundleID);
            }
        }

        /// <summary>
        /// Shows a single-button notice naming the missing currency, with the name in lower case in
        /// both title and body, and plays the denied sound.
        /// </summary>
        public void DisplayCantAffordDialog(bool isParagon)
        {
            string currencyType = isParagon ? "paragon" : "gold";
            MessageBox.Show($"NOT ENOUGH {currencyType}", $"You don't have enough {currencyType}. Visit the store to get more!",
                            MessageBoxType.Confirm, "OK", "CANCEL", null, null);
            AudioService.Play(_purchaseDeniedAudioEvent);
        }

        /// <summary>
        /// Replaces any scroll already in progress so two coroutines don't fight over the content
        /// position; only Gold and Paragon have stored targets, and any other value is logged.
        /// </summary>
        public void ScrollTo(CurrencyType currencyType)
        {
            if (_scrollToCoroutine != null && _scrollToCoroutine.IsRunning)
            {
                _scrollToCoroutine.Stop();
            }

            switch (currencyType)
            {
                case CurrencyType.Gold:
                    _scrollToCoroutine = SYBEVANStartCoroutine(ScrollTo(_goldCategoryVerticalPosition));
                    break;
                case CurrencyType.Paragon:
                    _scrollToCoroutine = SYBEVANStartCoroutine(ScrollTo(_paragonCategoryVerticalPosition));
                    break;
                default:
                   LogError($"{nameof(ScrollTo)} called with invalid {nameof(currencyType)}: {currencyType}");
                    break;
            }
        }

        public void PlayStoreEntryClickAudioEvent()
        {
            AudioService.Play(_buttonPressAudioEvent);
        }

        /// <summary>
        /// Maps a failure state to the text shown to the player; any state not listed gives an
        /// empty string, and OnPurchaseFailure then shows no dialog.
        /// </summary>
        private static string GetErrorMessage(PurchaseFailState failState)
        {
            switch (failState)
            {
                case PurchaseFailState.PurchasingServiceNotInitialized:
                case PurchaseFailState.InitializationError:
                    return "Purchasing is currently not available, please try again later!";
                case PurchaseFailState.VerificationError:
                    return "Purchase could not be verified, please restart the game to try again.";
                case PurchaseFailState.RedemptionError:
                    return "Purchase could not be redeemed, please restart the game to try again.";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Scans inventory updates for the first path whose first token is an array element of
        /// weapon_types or perks with is_owned as the next token, and opens the blueprint-complete
        /// screen for that item's ID.
        /// </summary>
        private void HandleFinishedBlueprints(InventoryUpdate[] updates)
        {
            for (int i = 0; i < updates.Length; i++)
            {
                PathToken[] pathTokens = Pathing.Pathify(updates[i].Path);
                // Needs at least two tokens and an array first token, because the checks below
                // read pathTokens[1] and the array element's Id.
                if (pathTokens.Length <= 1 || !pathTokens[0].IsArray)
                {
                    continue;
                }

                if (pathTokens[0].Identifier == "weapon_types" && pathTokens[1].Identifier == "is_owned")
                {
                    BlueprintCompleteContext.RewardType = BountyRewardType.WeaponBlueprint;
                    BlueprintCompleteContext.RewardID = pathTokens[0].Id;
                    RequestActiveMenuSignal.Fire(ScreenTransitionType.Push, ScreenId.BlueprintComplete);
                    // Stops at the first match, so a purchase that finishes several blueprints
                    // opens the screen only for the first one found.
                    break;
                }
                else if (pathTokens[0].Identifier == "perks" && pathTokens[1].Identifier == "is_owned")
                {
                    BlueprintCompleteContext.RewardType = BountyRewardType.PerkBlueprint;
                    BlueprintCompleteContext.RewardID = pathTokens[0].Id;
                    RequestActiveMenuSignal.Fire(ScreenTransitionType.Push, ScreenId.BlueprintComplete);
                    break;
                }
            }
        }

        /// <summary>
        /// Sends a refresh only when none is pending, the throttle has expired, the server time is
        /// known and is past the profile's next-refresh time. For example, a request at Time.time
        /// 100 blocks the next one until after 115, even if the first one failed.
        /// </summary>
        private void RefreshDynamicStoreSlots()
        {
            long currentServerTime;
            if (!WaitingForDynamicStoreRefresh && Time.time > _timeNextRefreshAvailable && ServerTime.TryGetServerTime(out currentServerTime) && currentServerTime > PlayerCache.UserData.Profile.DateNextStoreRefresh)
            {
                ClientAPIService.RefreshDynamicStore(OnRefreshDynamicStore);
                if (_dynamicCategory != null)
                {
                    // Puts the dynamic category's entries into their refreshing state until
                    // OnRefreshDynamicStore repopulates them.
                    _dynamicCategory.SetEntriesAsRefreshing();
                }
                WaitingForDynamicStoreRefresh = true;//We need to prevent refreshing multiple times to prevent race conditions, and it would also be better on the server to not constantly attempt to refresh data
                _timeNextRefreshAvailable = Time.time + MinTimeBetweenRefreshes;
            }
        }

        /// <summary>
        /// Animates the menu between placements over 0.5 seconds with a quartic ease-out, then
        /// snaps to the exact target, activates or deactivates the menu, and clears the blocker.
        /// </summary>
        protected override IEnumerator LerpCoroutine(ScreenPlacement from, ScreenPlacement to, bool showPlayerAvatar)
        {
            float elapsed = 0.0f;
            if (_isFirstRun)//LerpCoroutine is relatively exhaustive, especially since our scroll fired almost immediately, so we'll delay instead of place
            {
                // On the first run the screen is placed at its start position and held there for
                // 0.2 seconds before the normal animation begins.
                PlaceScreen(from, to, 0.0f);
                while (elapsed < 0.2f)
                {
                    elapsed += Time.deltaTime;
                    yield return null;
                }
                elapsed = 0;
                _isFirstRun = false;
            }

            while (elapsed < 0.5f)
            {
                float interpolant = Quart.EaseOut(elapsed, 0.0f, 1.0f, 0.5f);
                PlaceScreen(from, to, interpolant);
                elapsed += Time.deltaTime;
                yield return null;
            }
            // The loop can end just before the final position, so the screen is set exactly on the
            // target afterwards.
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
            Blocker.SetActive(false, "Please Wait...");

            // Clearing the coroutine reference marks the transition as finished.
            _coroutine = null;
        }

        /// <summary>
        /// Eases the scroll content's y position to the target at a fixed speed, so longer jumps
        /// take longer: from 200 to 800 at speed 1200, change is 600 and duration is 0.5 seconds.
        /// </summary>
        private IEnumerator ScrollTo(float targetVerticalPosition)
        {
            RectTransform scrollRectContent = _scrollRect.content;
            float sizeDeltaY = scrollRectContent.sizeDelta.y;
            // Clamps targets beyond the content height to that height.
            if (targetVerticalPosition > sizeDeltaY)
            {
                targetVerticalPosition = sizeDeltaY;
            }
            float startPos = scrollRectContent.anchoredPosition.y;

            float timeElapsed = 0f;
            float change = targetVerticalPosition - startPos;
            float duration = Mathf.Abs(change / _scrollToSpeed);

            // The easing method takes elapsed time, start value, total change and duration; if
            // duration is 0 the loop is skipped and only the final assignment runs.
            while (timeElapsed < duration)
            {
                float newY = _scrollToEaseType.GetMethod()(timeElapsed, startPos, change, duration);

                scrollRectContent.anchoredPosition = scrollRectContent.anchoredPosition.WithY(newY);
                timeElapsed += Time.deltaTime;
                yield return null;
            }
            // Sets the exact target because the last eased frame can stop slightly short of it.
            scrollRectContent.anchoredPosition = scrollRectContent.anchoredPosition.WithY(targetVerticalPosition);
        }

        /// <summary>
        /// The pending flag is cleared before the success check, so a failed refresh can be retried
        /// once the throttle time passes.
        /// </summary>
        private void OnRefreshDynamicStore(GetDynamicStoreResponse response)
        {
            WaitingForDynamicStoreRefresh = false;
            if (!response.Success)
            {
                LogError($"RefreshDynamicStore Error: {response.Error}");
                return;
            }

            if (PlayerCache != null) //This can be null if we go to another screen before this callback is initiated.
            {
                PlayerCache.ProcessInventoryUpdates(response.InventoryUpdates);//This also sets DateNextStoreRefresh
                // The new slots are stored before repopulating so the dynamic category shows them;
                // when the menu is hidden, the next transition-in populates instead.
                PlayerCache.UserData.DynamicStoreSlots = response.StoreSlots;
                if (_isVisible)
                {
                    StartPopulate();
                }
            }
        }

        /// <summary>
        /// Handles the server reply to a gold or paragon purchase: any failure shows the generic
        /// "not available" message through the InitializationError state. On success it sets the
        /// balance from the server's remaining amount, applies inventory changes, opens any
        /// completed blueprint screen, runs the success feedback, and fires the purchase signal
        /// with the items actually received.
        /// </summary>
        private void OnPurchaseWithGameCurrency(PurchaseWithGameCurrencyResponse response)
        {
            if (!response.Success)
            {
                OnPurchaseFailure(PurchaseFailState.InitializationError);
                AudioService.Play(_purchaseDeniedAudioEvent); //any reason that the purchase through gold or paragon would be unsuccessful is probably because of not having the funds anyways... and even if it didn't, it doesn't really matter.
                return;
            }
            PurchaseWithGameCurrencyResponseData responseData = response.Data;
            StoreBundleItemType purchaseType = (StoreBundleItemType)responseData.Currency;
            int currencyAmount = responseData.CurrencyAmountLeft;

            if (purchaseType == StoreBundleItemType.Gold)
            {
                // Takes the remaining balance from the server response instead of subtracting the
                // price locally.
                PlayerCache.UserData.Profile.Gold = currencyAmount;
                CurrencyView.Refresh(true);
            }
            else
            {
                PlayerCache.UserData.Profile.Paragon = currencyAmount;
                CurrencyView.Refresh(true);
            }

            PlayerCache.ProcessInventoryUpdates(response.InventoryUpdates);
            HandleFinishedBlueprints(response.InventoryUpdates);
            StoreBundleData bundleData = DataService.GetStoreBundleData(responseData.BundleID);
            OnPurchaseSuccess(bundleData);

            if (bundleData != null)
            {
                // Casting -1 gives a value outside the two handled currencies, used as a marker
                // that the response named neither gold nor paragon.
                CurrencyType cuencyType = (CurrencyType)(-1);
                if (purchaseType == StoreBundleItemType.Gold)
                {
                    cuencyType = CurrencyType.Gold;
                }
                else if (purchaseType == StoreBundleItemType.Paragon)
                {
                    cuencyType = CurrencyType.Paragon;
                }

                if (cuencyType != (CurrencyType)(-1))
                {
                    if (bundleData.CategoryID == (int)StoreBundleCategoryType.DynamicStore)
                    {
                        if (_dynamicCategory != null)
                        {
                            // Refreshes the dynamic category display before the signal is fired.
                            _dynamicCategory.RefreshDynamicBundleDisplay();
                        }

                        DynamicStoreSlotData targetSlot = null;
                        DynamicStoreSlotData[] dynamicSlots = PlayerCache.UserData.DynamicStoreSlots;
                        // Finds the slot holding the bought bundle; the loop does not stop early,
                        // so if several slots match, the last one is used.
                        for (int i = 0; i < dynamicSlots.Length; i++)
                        {
                            if (dynamicSlots[i].BundleID == bundleData.ID)
                            {
                                targetSlot = dynamicSlots[i];
                            }
                        }

                        if (targetSlot != null)
                        {
                            // Dynamic bundles take their item from the player's slot, so the
                            // shared single-entry list is filled with that slot's item. If no slot
                            // matches, the entry keeps whatever it held from the previous dynamic
                            // purchase.
                            TempDynamicItems[0].ItemTypeID = targetSlot.ItemTypeID;
                            TempDynamicItems[0].ItemID = targetSlot.ItemID;
                            TempDynamicItems[0].Amount = targetSlot.Amount;
                        }

                        PurchasedWithGameCurrencySignal.Fire(bundleData, TempDynamicItems, cuencyType);
                    }
                    else
                    {
                        PurchasedWithGameCurrencySignal.Fire(bundleData, bundleData.Items, cuencyType);
                    }
                }
                else
                {
                    LogError($"Successful {nameof(PurchaseWithGameCurrencyResponse)} returned invalid Currency: {responseData.Currency}");
                }
            }
            else
            {
                LogError($"Successful {nameof(PurchaseWithGameCurrencyResponse)} returned invalid BundleID: {responseData.BundleID}");
            }
        }

        /// <summary>
        /// Used both for platform purchases raised by the success signal and for in-game currency
        /// purchases; stops the spinner, shows a 1.5-second message and the completed sound, then
        /// starts a coin fountain toward the matching currency display for each gold or paragon
        /// item.
        /// </summary>
        private void OnPurchaseSuccess(StoreBundleData bundleData)
        {
            Spinner.SetIsSpinning(false, _spinnerTarget);
            string purchaseName = bundleData.GetColoredName(DataService, PlayerCache, CustomColors);
            BlockingMessage.Display($"{purchaseName} successfully purchased!", 1.5f);

            AudioService.Play(_purchaseCompletedAudioEvent);
            if (bundleData != null)
            {
                List<StoreBundleItemData> items = bundleData.Items;
                for (int i = 0; i < items.Count; i++)
                {
                    StoreBundleItemData itemData = bundleData.Items[i];
                    StoreBundleItemType itemType = (StoreBundleItemType)itemData.ItemTypeID;
                    if (itemType == StoreBundleItemType.Gold || itemType == StoreBundleItemType.Paragon)
                    {
                        bool isGold = itemType == StoreBundleItemType.Gold;
                        ParticleAttractor.ParticleType particleType = (ParticleAttractor.ParticleType)(isGold ? 1 : 2);
                        Vector3 targetCurrencyViewPosition = isGold ? CurrencyView.GoldLocator : CurrencyView.ParagonLocator;
                        if (isGold)
                        {
                            AudioService.Play(_purchaseSuccessGoldAudioEvent);
                        }
                        else
                        {
                            AudioService.Play(_purchaseSuccessParagonAudioEvent);
                        }
                        // Each fountain carries the item amount and the callback created in Awake,
                        // which refreshes the currency display when it is raised.
                        CoinFountainFactory.StartNewCoinFountain(transform, transform.position, targetCurrencyViewPosition, itemData.Amount, particleType, _attractorOnInitialParticleDeath);
                    }
                }
            }
        }

        /// <summary>
        /// Always stops the spinner, but shows a dialog and plays the denied sound only when
        /// GetErrorMessage returns text for the state.
        /// </summary>
        private void OnPurchaseFailure(PurchaseFailState failState)
        {
            Spinner.SetIsSpinning(false, _spinnerTarget);
            string message = GetErrorMessage(failState);
            if (!string.IsNullOrEmpty(message))
            {
                MessageBox.Show("Purchase Failed", message, MessageBoxType.Confirm, "CONFIRM", "CANCEL",
                                null, null);
                AudioService.Play(_purchaseDeniedAudioEvent);
            }
        }

        /// <summary>
        /// A deferred purchase only clears the spinner; no message is shown.
        /// </summary>
        private void OnPurchaseDeferred()
        {
            Spinner.SetIsSpinning(false, _spinnerTarget);
        }

        /// <summary>
        /// Refreshes the currency display and then unsubscribes from this attractor, so each
        /// attractor triggers at most one refresh.
        /// </summary>
        private void OnParticleAttractorInitialParticleDeath(ParticleAttractor attractor)
        {
            CurrencyView.Refresh(true);
            attractor.InitialParticleDeathEvent -= _attractorOnInitialParticleDeath;//we really just want it to fire once, and this is where we would've usually removed it
        }

        /// <summary>
        /// Passes the current paragon and gold balances to every category view so each can update
        /// its own entries.
        /// </summary>
        private void OnCurrencyUpdated()
        {
            ProfileData profileData = PlayerCache.UserData.Profile;
            int currencyParagon = profileData.Paragon;
            int currencyGold = profileData.Gold;

            for (int i = 0; i < _storeCategoryViews.Count; i++)
            {
                _storeCategoryViews[i].OnCurrencyUpdated(currencyParagon, currencyGold);
            }
        }

        /// <summary>
        /// Sends the store back to the Home screen with a scroll transition when a game is
        /// requested, but only if the store is currently visible.
        /// </summary>
        private void OnRequestingGameSignal()
        {
            if (_isVisible)
            {
                RequestActiveMenuSignal.Fire(ScreenTransitionType.Scroll, ScreenId.Home);
            }
        }

        /// <summary>
        /// Goes through the same gate as Tick, so pressing the button cannot get around the pending
        /// flag, the 15-second throttle or the server refresh time.
        /// </summary>
        public void OnRefreshDynamicStorePressed()
        {
            RefreshDynamicStoreSlots();
        }
    }
}
