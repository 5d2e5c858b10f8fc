/*
 * A popup with two buttons: the store button requests a scroll to the store screen and then closes
 * the popup, and the close button only closes it. Listeners are added in Initialize and removed in
 * Dispose. Dispose also clears the signal reference, so any later store press sends no request.
 */
using Source.Game.UI.OtherMenus;
using Source.Game.UI.Signals;
using SYBEVAN.DependencyInjection;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Razer
{
    /// <summary>
    /// Promotion popup a deeplink opens for players who do not own the promoted weapon: it leads to
    /// the store or just closes.
    /// </summary>
    public sealed class RazerPromotionPopup : OtherMenu
    {
        [SerializeField]
        private Button _storeButton = null;

        [SerializeField]
        private Button _closeButton = null;

        [Inject]
        private RequestActiveMenuSignal RequestActiveMenuSignal { get; set; }

        public override void Initialize()
        {
            base.Initialize();

            _storeButton?.onClick.AddListener(OnStorePressed);
            _closeButton?.onClick.AddListener(OnClosePressed);
        }

        public override void Dispose()
        {
            base.Dispose();

            _storeButton?.onClick.RemoveListener(OnStorePressed);
            _closeButton?.onClick.RemoveListener(OnClosePressed);
            RequestActiveMenuSignal = null;
        }

        private void OnStorePressed()
        {
            // Fired before Close, so the store request goes out first.
            RequestActiveMenuSignal?.Fire(ScreenTransitionType.Scroll, ScreenId.Store, true);
            Close();
        }

        private void OnClosePressed()
        {
            Close();
        }
    }
}
