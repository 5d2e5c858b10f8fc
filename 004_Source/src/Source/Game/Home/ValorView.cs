/*
 * Shows the player's valor count from the player cache on the home screen and pushes the
 * leaderboard screen when its button is pressed. Dependencies come through write-only injected
 * properties into private fields. Initialize hides the whole object when the HomeValor feature is
 * off, hooks the button and calls Refresh once. Refresh can be called again to redraw the number.
 */
using Source.Core.Caches;
using Source.Core.Settings;
using Source.Game.UI;
using Source.Game.UI.Menus;
using Source.Game.UI.Signals;
using UnityEngine;
using UnityEngine.UI;
using SYBEVAN.DependencyInjection;
using TMPro;

namespace Source.Game.Home
{
    public sealed class ValorView : SYBEVAN.SYBEVANBehaviour, SYBEVAN.DependencyInjection.IInitialize
    {
        [SerializeField]
        private TMP_Text _valor;
        
        [SerializeField]
        private PressedButton _button;

        private BuildSettings _buildSettings;
        private IPlayerCache _playerCache;
        private RequestActiveMenuSignal _requestActiveMenuSignal;
        
        [SYBEVAN.DependencyInjection.Inject]
        public BuildSettings BuildSettings
        {
            set => _buildSettings = value;
        }

        [SYBEVAN.DependencyInjection.Inject]
        public IPlayerCache PlayerCache
        {
            set => _playerCache = value;
        }
        
        [SYBEVAN.DependencyInjection.Inject]
        private RequestActiveMenuSignal RequestActiveMenuSignal
        {
            set => _requestActiveMenuSignal = value;
        }
        
        public void Initialize()
        {
            if (_buildSettings != null)
            {
                // Deactivating the object does not stop Initialize; the button is still hooked and
                // the text still refreshed.
                gameObject.SetActive(_buildSettings.FeatureSettings.HomeValor);   
            }

            if (_button != null)
            {
                _button.onClick.AddListener(OnPressed);
            }

            Refresh();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            if (_button != null)
            {
                _button.onClick.RemoveListener(OnPressed);
            }

            _buildSettings = null;
            _playerCache = null;
        }

        public void Refresh()
        {
            if (_playerCache != null)
            {
                // Requires UserData and its Profile to be loaded, and _valor assigned. A missing
                // cache leaves the text unchanged.
                _valor.text = _playerCache.UserData.Profile.Valor.ToString();
            }
        }

        private void OnPressed()
        {
            // Without the signal, a press does nothing.
            if (_requestActiveMenuSignal != null)
            {
                _requestActiveMenuSignal.Fire(ScreenTransitionType.Push, ScreenId.Leaderboard);
            }
        }
    }
    
}
