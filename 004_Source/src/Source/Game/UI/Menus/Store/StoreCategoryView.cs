/*
 * Builds one pooled store category section: a title and a grid of store entries, three per row,
 * plus a buy-currency tile and refresh timer for the dynamic category. Populate is a coroutine
 * that counts valid bundles and sets the layout height from the row count. It then grows or
 * shrinks the pooled entry list with EnsureEntryCount and fills the entries with PopulateEntries,
 * yielding to spread the work over frames. The other public methods forward currency updates,
 * preview visibility, timer text, refresh state and asset clean-up to the entries. The factory
 * pools these views, starting with ten by default.
 */
using System.Collections;
using System.Collections.Generic;
using SYBEVAN.DependencyInjection.Factories;
using SYBEVAN.WebServices.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Source.Core.Util;
using Source.Core.WebServices.Data;
using Source.Game.Data;

namespace Source.Game.UI.Menus.Store
{
    public class StoreCategoryView : MonoPoolable
    {
        /// <summary>
        /// Starting capacity of the entry list; the list grows past this as needed.
        /// </summary>
        private const int StoreEntryListInitialSize = 6;
        /// <summary>
        /// The layout height is this base plus the per-row amount for each row; see Populate.
        /// </summary>
        private const int LayoutMinHeightBase = 40;
        private const int LayoutMinHeightPerRow = 432;
        private const int ColumnCount = 3;

        // Dynamic store values
        private const int DynamicCategoryItemCount = 5;
        /// <summary>
        /// The category with this ID is the dynamic one: it shows a fixed five entries plus the
        /// buy-currency tile.
        /// </summary>
        private const int DynamicCategoryID = 3;

        // Required references
        [SerializeField] private TextMeshProUGUI _nameText;
        [SerializeField] private Transform _entryListTransform;
        [SerializeField] private LayoutElement _layoutElement;

        // Dynamic store required references
        [SerializeField] private GameObject _dynamicStoreRefreshTimerParent;
        [SerializeField] private GameObject _dynamicStoreRefreshIconObj;
        [SerializeField] private TMP_Text _dynamicStoreRefreshTimerText;
        [SerializeField] private Button _dynamicStoreRefreshButton;

        // Captured references
        private List<StoreEntry> _storeEntries;

        // Other references
        private StoreBuyCurrencyEntry _storeBuyCurrencyEntry;

        // Properties
        public float Height { get; private set; }

        // Self references
        public StoreView StoreView { get; set; }

        /// <summary>
        /// The entry list is created here so it exists before any Populate runs.
        /// </summary>
        private StoreCategoryView() {
            _storeEntries = new List<StoreEntry>(StoreEntryListInitialSize);
        }

        protected override void Awake()
        {
            base.Awake();

            // The refresh button is optional, so adding and removing its listener are both
            // guarded.
            if (_dynamicStoreRefreshButton != null)
            {
                _dynamicStoreRefreshButton.onClick.AddListener(OnRefreshDynamicStorePressed);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_dynamicStoreRefreshButton != null)
            {
                _dynamicStoreRefreshButton.onClick.RemoveListener(OnRefreshDynamicStorePressed);
            }
        }

        public override void Create()
        {
            // Sets the base class's _active flag when the view is created.
            _active = true;
        }

        public IEnumerator Populate(StoreView storeView, int categoryIndex, StoreBundleCategoryData bundleCategory)
        {
            // A category index past the service's category list hides the view and ends without
            // touching the layout.
            if (categoryIndex >= storeView.DataService.StoreBundleCategories.Count)
            {
                gameObject.SetActive(false);
                yield break;
            }

            int categoryID = bundleCategory.ID;
            bool isDynamic = (categoryID == DynamicCategoryID);
            // Only the dynamic category shows the refresh timer.
            _dynamicStoreRefreshTimerParent.SetActive(isDynamic);

            var storeBundles = storeView.DataService.StoreBundles;
            // The dynamic category uses the fixed count of 5; every other category counts its
            // bundles that pass IsValid.
            int visibleEntryCount = isDynamic ? DynamicCategoryItemCount : GetVisibleEntryCount(categoryID, storeBundles);

            // Calculate row count based on visible entry count
            int rowCount = visibleEntryCount / ColumnCount;

            // Rounds up: e.g. 7 entries give 7 / 3 = 2, plus one row for the remainder, so 3 rows.
            if (visibleEntryCount % ColumnCount > 0)
            {
                rowCount++;
            }

            // e.g. 3 rows give 40 + 3 × 432 = 1336 as the minimum height; zero entries still give
            // 40.
            Height = LayoutMinHeightBase + (rowCount * LayoutMinHeightPerRow);
            _layoutElement.minHeight = Height;

            // Entries are resized before they are filled, because PopulateEntries indexes
            // _storeEntries directly and needs at least visibleEntryCount of them; the view is
            // activated only after both steps finish.
            if (visibleEntryCount > 0)
            {
                _nameText.text = bundleCategory.Name;

                yield return EnsureEntryCount(visibleEntryCount, storeView);
                yield return PopulateEntries(categoryID, storeView, storeBundles);

                gameObject.SetActive(true);
            }
            else
            {
                gameObject.SetActive(false);
                yield break;
            }
        }

        /// <summary>
        /// Grows the list by spawning from the factory or shrinks it by releasing from the end, so
        /// afterwards it holds exactly visibleEntryCount entries.
        /// </summary>
        private IEnumerator EnsureEntryCount(int visibleEntryCount, StoreView storeView)
        {
            if (_storeEntries.Count < visibleEntryCount)
            {
                int missingEntryCount = visibleEntryCount - _storeEntries.Count;

                for (int i = 0; i < missingEntryCount; i++)
                {
                    var storeEntry = storeView.StoreEntryFactory.Spawn();
                    // Passing false to SetParent keeps the entry's local layout values instead of
                    // its world position.
                    storeEntry.transform.SetParent(_entryListTransform, false);
                    storeEntry.StoreView = storeView;
                    _storeEntries.Add(storeEntry);

                    storeView.UIRenderables.Add(storeEntry.UIRenderable);

                    // Spread out the UI creation to prevent creating a massive stutter
                    if (((i + 1) % ColumnCount) == 0)
                    {
                        // Yields a frame after every third spawn, e.g. 7 spawns pause after the
                        // 3rd and the 6th.
                        yield return null;
                    }
                }
            }
            else if (_storeEntries.Count > visibleEntryCount)
            {
                int remainingEntryCount = _storeEntries.Count - visibleEntryCount;

                for (int i = 0; i < remainingEntryCount; i++)
                {
                    // Always removes the last entry, so the entries kept are the first
                    // visibleEntryCount in their original order.
                    int index = _storeEntries.Count - 1;
                    var storeEntry = _storeEntries[index];
                    storeEntry.Release();
                    _storeEntries.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Must apply the same filter as the static branch of PopulateEntries, because that loop
        /// indexes entries by the number of matches counted here.
        /// </summary>
        private static int GetVisibleEntryCount(int categoryID, List<StoreBundleData> storeBundles)
        {
            int entryCount = 0;

            for (int i = 0; i < storeBundles.Count; i++)
            {
                var bundle = storeBundles[i];

                if (bundle.CategoryID == categoryID
                    && bundle.IsValid())
                {
                    entryCount++;
                }
            }

            return entryCount;
        }

        private IEnumerator PopulateEntries(int categoryID,
                                            StoreView storeView,
                                            List<StoreBundleData> storeBundles)
        {
            bool isDynamic = (categoryID == DynamicCategoryID);

            if (isDynamic) // Dynamic bundles/buy currency entry
            {
                for (int i = 0; i < DynamicCategoryItemCount; i++)
                {
                    // Uses entries 0 to 4, which EnsureEntryCount created because the dynamic
                    // count is also 5.
                    var storeEntry = _storeEntries[i];
                    storeEntry.PopulateDynamic(i);
                    storeEntry.gameObject.SetActive(true);

                    // Spread out the UI creation to prevent creating a massive stutter
                    if ((i % 2) == 0)
                    {
                        // Yields after i = 0, 2 and 4, giving three pauses for five entries.
                        yield return null;
                    }
                }

                // Populate currency buy entry if it doesn't already exist
                if (_storeBuyCurrencyEntry == null)
                {
                    // Created once with Instantiate rather than the factory, then kept for later
                    // populates.
                    _storeBuyCurrencyEntry = Instantiate(storeView.StoreBuyCurrencyEntryPrefab);
                    _storeBuyCurrencyEntry.StoreView = storeView;
                    _storeBuyCurrencyEntry.transform.SetParent(_entryListTransform, false);
                    storeView.UIRenderables.Add(_storeBuyCurrencyEntry.UIRenderable);
                }

                // Gold is offered when running under TestFlight, and paragon otherwise.
                if (TestFlightChecker.IsRunningInTestFlight())
                {
                    _storeBuyCurrencyEntry.Populate(CurrencyType.Gold);
                }
                else
                {
                    _storeBuyCurrencyEntry.Populate(CurrencyType.Paragon);
                }

                // Index 5 makes the tile the sixth child of the list, so it follows the five
                // dynamic entries when they are the first children.
                _storeBuyCurrencyEntry.transform.SetSiblingIndex(5);
                _storeBuyCurrencyEntry.gameObject.SetActive(true);
            }
            else // Standard bundle category
            {
                // Hide currency buy entry if needed
                if (_storeBuyCurrencyEntry != null && _storeBuyCurrencyEntry.gameObject.activeSelf)
                {
                    // Hidden rather than destroyed, so a later dynamic populate reuses the same
                    // tile.
                    _storeBuyCurrencyEntry.gameObject.SetActive(false);
                }

                int processedEntryCount = 0;

                for (int i = 0; i < storeBundles.Count; i++)
                {
                    var bundle = storeBundles[i];

                    if (bundle.CategoryID == categoryID
                        && bundle.IsValid())
                    {
                        // processedEntryCount walks the pooled entries in bundle order; it stays
                        // below the list size because GetVisibleEntryCount counted the same
                        // matches.
                        StoreEntry storeEntry = _storeEntries[processedEntryCount];
                        storeEntry.PopulateStatic(bundle);
                        storeEntry.gameObject.SetActive(true);

                        processedEntryCount++;

                        // Spread out the UI creation to prevent creating a massive stutter
                        if ((processedEntryCount % 2) == 0)
                        {
                            // Yields after every second populated entry.
                            yield return null;
                        }
                    }
                }
            }
        }

        public void OnCurrencyUpdated(int paragon, int gold)
        {
            for (int i = 0; i < _storeEntries.Count; i++)
            {
                _storeEntries[i].OnCurrencyUpdated(paragon, gold);
            }
        }

        public void SetPreviewObjectsActive(bool newActive)
        {
            for (int i = 0; i < _storeEntries.Count; i++)
            {
                _storeEntries[i].SetPreviewObjectActive(newActive);
            }

            if (_storeBuyCurrencyEntry != null)
            {
                _storeBuyCurrencyEntry.SetPreviewObjectActive(newActive);
            }
        }

        public void UpdateTimer(int timeRemainingToRefresh)
        {
            // Zero or negative time shows the refresh icon and prompt; otherwise a countdown is
            // shown. The alpha tags dim the leading words to hex 80 opacity, and the FF tag
            // restores full opacity.
            if (timeRemainingToRefresh <= 0)
            {
                _dynamicStoreRefreshIconObj.SetActive(true);
                _dynamicStoreRefreshTimerText.text = "<alpha=#80>New Items Available. Press to Refresh. <alpha=#FF>";
            }
            else
            {
                _dynamicStoreRefreshIconObj.SetActive(false);
                _dynamicStoreRefreshTimerText.text = $"<alpha=#80>New Items Available in <alpha=#FF>{timeRemainingToRefresh.ToDisplayTime()}";
            }
        }

        public void RefreshDynamicBundleDisplay()
        {
            for (int i = 0; i < _storeEntries.Count; i++)
            {
                // Passes each entry its own index, the same slot index that PopulateDynamic used.
                _storeEntries[i].RefreshDynamicBundleDisplay(i);
            }
        }

        public void SetEntriesAsRefreshing()
        {
            for (int i = 0; i < _storeEntries.Count; i++)
            {
                _storeEntries[i].SetAsRefreshing();
            }
        }

        public void CleanUpAssets()
        {
            for (int i = 0; i < _storeEntries.Count; i++)
            {
                _storeEntries[i].CleanUpAsset();
            }
        }

        private void OnRefreshDynamicStorePressed()
        {
            // Forwards the button press to the store view.
            StoreView.OnRefreshDynamicStorePressed();
        }
    }

    public sealed class StoreCategoryViewFactory : MonoFactory<StoreCategoryView>
    {
        /// <summary>
        /// The pool starts with 10 views unless a different size is given.
        /// </summary>
        public StoreCategoryViewFactory(StoreCategoryView prefab, int initialSize = 10) : base(prefab, initialSize) { }
    }
}
