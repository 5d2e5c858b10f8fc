/*
 * Places the omni menu under the UI root and shows it only when the build's OmniMenu feature
 * setting allows it. A background blocker image catches clicks only while the menu is open. An
 * Opened state turns its raycasting on, CloseRequested turns it off, and a click that lands on the
 * blocker itself fires CloseRequested. NavigationToggleSignal shows or hides the whole menu, still
 * limited by the feature setting.
 */
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.Settings;
using Source.Game.UI.Menus;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Source.Game.UI.OmniMenu
{
    public sealed class OmniMenu : SYBEVANBehaviour,
                                   IInitialize,
                                   IPointerClickHandler
    {
        [SerializeField] private RectTransform _rectTransform;

        [SerializeField] private Image _backgroundBlockerImage;

        private OmniMenuStateSignal _omniStateSignal;
        private UIRootController _uiRootController;
        private BuildSettings _buildSettings;
        private NavigationToggleSignal _navigationToggleSignal;

        public RectTransform RectTransform => _rectTransform;

        /// <summary>
        /// Write-only injection points; the values go into private fields used by Initialize and
        /// the handlers.
        /// </summary>
        [Inject]
        public OmniMenuStateSignal OmniMenuStateSignal
        {
            set => _omniStateSignal = value;
        }

        [Inject]
        public UIRootController UIRootController
        {
            set => _uiRootController = value;
        }

        [Inject]
        public BuildSettings BuildSettings
        {
            set => _buildSettings = value;
        }

        [Inject]
        public NavigationToggleSignal NavigationToggleSignal
        {
            set => _navigationToggleSignal = value;
        }

        /// <summary>
        /// Reads _buildSettings first, so BuildSettings must be injected before Initialize runs. A
        /// missing reference is logged, and the step that needs it is skipped.
        /// </summary>
        public void Initialize()
        {
            gameObject.SetActive(_buildSettings.FeatureSettings.OmniMenu);

            if (_rectTransform == null)
                LogError("The rect transform reference is null! GameObject: {0}", name);
            
            if (_uiRootController != null)
            {
                // Parented without keeping world position, then moved to last sibling so it draws
                // above the earlier children of Root2d.
                _rectTransform.SetParent(_uiRootController.Root2d, false);
                _rectTransform.SetAsLastSibling();
            }
            else
                LogError("The UIRootController is null! GameObject: {0}", name);
            
            if (_backgroundBlockerImage == null)
                LogError("The background blocker image is null! GameObject: {0}", name);

            if (_omniStateSignal != null)
                _omniStateSignal.Register(OmniStateSignalHandler);
            else
                LogError("The OmniMenuStateSignal is null! GameObject: {0}", name);

            if (_navigationToggleSignal != null)
                _navigationToggleSignal.Register(OnNavigationToggled);
            else
                LogError("_navigationToggleSignal is null! GameObject: {0}", name);
        }

        /// <summary>
        /// Unregisters both handlers and drops the signal references.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_omniStateSignal != null)
                _omniStateSignal.UnRegister(OmniStateSignalHandler);

            if (_navigationToggleSignal != null)
                _navigationToggleSignal.UnRegister(OnNavigationToggled);
            
            _omniStateSignal = null;
            _navigationToggleSignal = null;
        }

        /// <summary>
        /// Only a click whose raycast hit the blocker's own object closes the menu; clicks on other
        /// children are ignored.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (_backgroundBlockerImage != null)
            {
                if (eventData.pointerCurrentRaycast.gameObject == _backgroundBlockerImage.gameObject)
                    _omniStateSignal.Fire(OmniMenuState.CloseRequested);
            }
        }

        /// <summary>
        /// Any other state leaves the blocker as it is.
        /// </summary>
        private void OmniStateSignalHandler(OmniMenuState state)
        {
            if (state == OmniMenuState.Opened)
            {
                _backgroundBlockerImage.raycastTarget = true;
            }
            else if (state == OmniMenuState.CloseRequested)
            {
                _backgroundBlockerImage.raycastTarget = false;
            }
        }

        private void OnNavigationToggled(bool show)
        {
            // A show request takes effect only when the feature setting is on; a hide request
            // always does.
            if (_buildSettings != null)
                show &= _buildSettings.FeatureSettings.OmniMenu;
            
            gameObject.SetActive(show);
        }
    }
}
