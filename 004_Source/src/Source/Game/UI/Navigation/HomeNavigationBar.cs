/*
 * Shows or hides the home navigation bar, gated by the HomeNavigation feature flag in the injected
 * build settings. Initialize applies the flag once and subscribes to the navigation toggle signal.
 * After that, each toggle request is ANDed with the flag, so the bar can always be hidden but is
 * only shown when the feature is on. OnDestroy unsubscribes and drops both references.
 */
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Signals;
using Source.Core.Settings;
using Source.Game.UI.Menus;

namespace Source.Game.UI.Navigation
{
    public sealed class HomeNavigationBar : SYBEVANBehaviour, IInitialize
    {
        /// <summary>
        /// Both injected properties are write-only; the values are read only through the backing
        /// fields below.
        /// </summary>
        [Inject] public BuildSettings BuildSettings
        {
            set => _buildSettings = value;
        }
        
        [Inject] public NavigationToggleSignal NavigationToggleSignal 
        { 
            set => _navigationToggleSignal = value;
        }
        
        private BuildSettings _buildSettings;
        private NavigationToggleSignal _navigationToggleSignal;

        public void Initialize()
        {
            if (_buildSettings != null)
            {
                gameObject.SetActive(_buildSettings.FeatureSettings.HomeNavigation);
            }
            else
            {
                // Missing settings are only logged, and the bar keeps whatever active state it
                // had.
                LogError($"{nameof(_buildSettings)} not found!");
            }

            if (_navigationToggleSignal != null)
            {
                _navigationToggleSignal.Register(OnNavigationToggled);
            }
            else
            {
                LogError($"{nameof(_navigationToggleSignal)} not found!");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_navigationToggleSignal != null)
            {
                _navigationToggleSignal.UnRegister(OnNavigationToggled);
            }

            _buildSettings = null;
            _navigationToggleSignal = null;
        }

        private void OnNavigationToggled(bool show)
        {
            if (_buildSettings != null)
            {
                // Example: show true with the flag false gives false; if the settings were never
                // injected, the request passes through unchanged.
                show &= _buildSettings.FeatureSettings.HomeNavigation;
            }

            gameObject.SetActive(show);
        }
    }
}
