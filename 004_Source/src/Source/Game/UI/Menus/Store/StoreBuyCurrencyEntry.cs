/*
 * Shows a store tile that offers gold or paragon currency, with a 3D preview of the chosen
 * currency. The owning store view sets StoreView; Populate then loads the preview prefab through
 * the store's visual data service. The cached handler, OnPrefabLoaded, parents the loaded object
 * under the tile and turns on its stencil. SetPreviewObjectActive shows or hides that preview, and
 * a click scrolls the store to the matching currency.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SYBEVAN;
using Source.Core.ResourceServices;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using Source.Game.Util;

namespace Source.Game.UI.Menus.Store
{
    public class StoreBuyCurrencyEntry : SYBEVANBehaviour
    {
        // Store values
        private const int GoldAssetID = 10;
        /// <summary>
        /// Store visual data IDs passed to GetStoreVisualData for the gold and paragon previews.
        /// </summary>
        private const int ParagonAssetID = 4;

        [SerializeField] private TMP_Text _headerText;
        [SerializeField] private Transform _currencyObjParent;
        [SerializeField] private Button _button;
        [SerializeField] private UIRenderable _uiRenderable;
        [SerializeField] private Image _glowBackingImage;

        private CurrencyType _currencyType;
        private GameObject _previewObject;
        private readonly AssetLoadedHandler<GameObject> _prefabLoadedHandler;

        /// <summary>
        /// The handler delegate is created once here so every Populate reuses it, and the type
        /// starts as Invalid so the first Populate never returns early.
        /// </summary>
        private StoreBuyCurrencyEntry() {
            _prefabLoadedHandler = OnPrefabLoaded;

            _currencyType = CurrencyType.Invalid;
        }

        // Self references
        public StoreView StoreView { get; set; }
        public UIRenderable UIRenderable { get => _uiRenderable; }

        protected override void Awake()
        {
            base.Awake();

            _button.onClick.AddListener(OnClick);
        }

        public void Populate(CurrencyType currencyType)
        {
            // Asking for the same type again keeps the existing preview and skips reloading.
            if (currencyType == _currencyType)
            {
                return;
            }

            // The previous preview is destroyed before the next load begins.
            Destroy(_previewObject);

            _currencyType = currencyType;

            // Only Gold and Paragon are handled; any other type leaves the header and glow
            // unchanged and loads no preview.
            switch (currencyType)
            {
                case CurrencyType.Gold:
                    StoreVisualData goldAssetData = StoreView.VisualDataService.GetStoreVisualData(GoldAssetID);
					StoreView.VisualDataService.LoadStoreItemAsset(goldAssetData, _prefabLoadedHandler);
                    _headerText.text = "BUY GOLD";
                    _glowBackingImage.sprite = StoreView.GlowBackingGold;
                    break;
                case CurrencyType.Paragon:
                    StoreVisualData paragonAssetData = StoreView.VisualDataService.GetStoreVisualData(ParagonAssetID);
					StoreView.VisualDataService.LoadStoreItemAsset(paragonAssetData, _prefabLoadedHandler);
                    _headerText.text = "BUY PARAGON";
                    _glowBackingImage.sprite = StoreView.GlowBackingParagon;
                    break;
            }
        }

        public void SetPreviewObjectActive(bool newActive)
        {
            if (_previewObject != null)
            {
                _previewObject.SetActive(newActive);
                // The stencil switches with visibility, between the render area's render info and
                // its don't-render info.
                _uiRenderable.SetStencilInfo(newActive ? StoreView.ValidRenderArea.RenderStencilInfo : StoreView.ValidRenderArea.DontRenderStencilInfo);
            }
        }

        private void OnClick()
        {
            StoreView.PlayStoreEntryClickAudioEvent();
            StoreView.ScrollTo(_currencyType);
        }

        private void OnPrefabLoaded(GameObject instance, bool finished)
        {
            _previewObject = instance;
            // Setting transform.parent keeps the world position, so scale and local position are
            // reset below to place the object at the parent's origin.
            _previewObject.transform.parent = _currencyObjParent;
            _previewObject.SetLayerRecursively(LayerMaskIDs.ThreeDUI);
            _uiRenderable.SetStencilInfo(StoreView.ValidRenderArea.RenderStencilInfo);

            _previewObject.transform.localScale = Vector3.one;
            _previewObject.transform.localPosition = Vector3.zero;
        }
    }
}
