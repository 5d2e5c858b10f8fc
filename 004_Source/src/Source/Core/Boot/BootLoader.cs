/*
 * Startup runs as a chain of callbacks rather than one straight sequence. Initialize either plays
 * the intro video or calls Connect, and each service call passes the next step in as its callback.
 * Only LoadServices runs as a coroutine, because it has to wait on the asset bundle service. The
 * login step can halt the chain and resume it from the view's button events, which feed the same
 * OnAuthenticated handler as the automatic paths. Offline mode, read from the saved user settings,
 * changes how login authenticates, whether a failed login reopens the panel, and where the user
 * data comes from.
 */
using System.Collections;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;
using Source.Core.Account;
using Source.Core.AssetBundleServices;
using Source.Core.Caches;
using Source.Core.Debugging;
using Source.Core.FTUE;
using Source.Core.ResourceServices;
using Source.Core.Scenes;
using Source.Core.Settings;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.User;
using Source.Game.Data;
using Source.Game.UI.Login;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.Settings;
using Source.Game.UI.OtherMenus;
using UnityEngine.Video;

namespace Source.Core.Boot
{
    /// <summary>
    /// Boots the game from the boot scene: the intro video when the build asks for it, the static
    /// data, the content services, the login (offline, a remembered ID profile, or the boot view's
    /// guest and ID buttons), the user data, then the tutorial for a player who has played no game
    /// or the home menu. Every step reports on the boot view, and a failed step stops there with
    /// its error shown.
    /// </summary>
    public sealed class BootLoader : IBootLoader
    {
        #region Private Fields
        private ISBMLog _logger;
        private IBootView _view;
        private VideoPlayer _introVideo;
        private BuildSettings _buildSettings;
        private UserSettingsData _userSettingsData;
        private IAPIService _apiService;
        private IClientAPIService _clientAPIService;
        private IResourceService _resourceService;
        private IVisualDataService _visualDataService;
        private IAssetBundleService _assetBundleService;
        private AccountService _accountService;
        private IPlayerCache _playerCache;
        private IDebugService _debugService;
        private FTUEService _ftueService;
        private ISceneLoader _sceneLoader;
        private ICoroutine _coroutine;
        private OtherMenuSystem _otherMenuSystem;
        private SBIDContext _loginContext;
        #endregion

        #region Constructor
        /// <summary>
        /// Takes the concrete BootView but stores it as IBootView, so the rest of the class uses
        /// only the interface's events and progress calls.
        /// </summary>
        public BootLoader(
            ISBMLog logger,
            BootView view,
            VideoPlayer introVideo,
            BuildSettings buildSettings,
            UserSettingsData userSettingsData,
            IAPIService apiService,
            IClientAPIService clientAPIService,
            IResourceService resourceService,
            IVisualDataService visualDataService,
            IAssetBundleService assetBundleService,
            AccountService accountService,
            IPlayerCache playerCache,
            IDebugService debugService,
            FTUEService ftueService,
            ISceneLoader sceneLoader,
            ICoroutine coroutine,
            OtherMenuSystem otherMenuSystem,
            SBIDContext loginContext)
        {
            _logger = logger;
            _view = view;
            _introVideo = introVideo;
            _buildSettings = buildSettings;
            _userSettingsData = userSettingsData;
            _apiService = apiService;
            _clientAPIService = clientAPIService;
            _resourceService = resourceService;
            _visualDataService = visualDataService;
            _assetBundleService = assetBundleService;
            _accountService = accountService;
            _playerCache = playerCache;
            _debugService = debugService;
            _ftueService = ftueService;
            _sceneLoader = sceneLoader;
            _coroutine = coroutine;
            _otherMenuSystem = otherMenuSystem;
            _loginContext = loginContext;
        }
        #endregion

        #region Interface Methods
        public void Initialize()
        {
            // The view is optional: with none, every step still runs and reports only to the log.
            // The buttons are wired here while the panel is hidden, and the panel stays hidden
            // until LogIn finds no automatic login.
            if (_view != null)
            {
                _view.GuestLoginPressed += OnGuestLoginPressed;
                _view.MidatorLoginPressed += OnMidatorLoginPressed;
                _view.ShowBootUI();
                _view.ToggleLoginPanel(false);
            }

            // Null build settings, a disabled flag or a missing video player all skip the video
            // and connect at once.
            var featureSettings = _buildSettings?.FeatureSettings;
            if (featureSettings != null && featureSettings.IntroVideo && _introVideo != null)
            {
                _logger.Log("Boot: intro video");
                // Connect waits until the video reaches its end, which the player signals through
                // loopPointReached.
                _introVideo.loopPointReached += OnIntroVideoFinished;
                _introVideo.Play();
            }
            else
            {
                Connect();
            }
        }

        /// <summary>
        /// Removes the same handlers Initialize added; removing a C# event handler that was never
        /// added does nothing, so this also holds when the video was skipped.
        /// </summary>
        public void Dispose()
        {
            if (_view != null)
            {
                _view.GuestLoginPressed -= OnGuestLoginPressed;
                _view.MidatorLoginPressed -= OnMidatorLoginPressed;
            }

            if (_introVideo != null)
            {
                _introVideo.loopPointReached -= OnIntroVideoFinished;
            }

            // Only these references are cleared here; the other fields keep their values.
            _view = null;
            _introVideo = null;
            _apiService = null;
            _clientAPIService = null;
            _otherMenuSystem = null;
        }
        #endregion

        #region Boot Steps
        private void OnIntroVideoFinished(VideoPlayer source)
        {
            // Unsubscribes first so that a looping or replayed video cannot start a second
            // connection.
            _introVideo.loopPointReached -= OnIntroVideoFinished;
            Connect();
        }

        private void Connect()
        {
            // Progress rises through 0.1, 0.3, 0.6, 0.8 and 1.0 across the steps, and any error
            // sets it back to 0.
            ShowProgress("Connecting", "Loading game data", 0.1f);
            _apiService.Connect(OnConnected);
        }

        private void OnConnected(Response response)
        {
            // A failed connection ends the boot here, since this class has no retry.
            if (!response.Success)
            {
                ShowError("Unable to connect", response);
                return;
            }

            // Handed to the coroutine runner because the asset bundle initialization below is
            // awaited with yield return.
            _coroutine.StartCoroutine(LoadServices());
        }

        /// <summary>
        /// Content comes after the static data because the asset bundles are fetched from the CDN
        /// that the static data names.
        /// </summary>
        private IEnumerator LoadServices()
        {
            ShowProgress("Loading", "Loading content", 0.3f);
            // The resource service is initialized before its ClientManifest is passed to the asset
            // bundle service.
            _resourceService.Initialize();
            _visualDataService.LoadVisualDatas();

            yield return _assetBundleService.Initialize(PlatformUtility.GetCurrentPlatformName(), _apiService.GetCDNLocation(), _resourceService.ClientManifest);

            // Checked after the wait; on failure the error stays on the view and login is never
            // reached.
            if (_assetBundleService.HasFailed)
            {
                ShowError("Unable to load content", "The game content could not be downloaded.");
                yield break;
            }

            LogIn();
        }

        /// <summary>
        /// Offline mode and a remembered ID profile log in at once; otherwise the login panel waits
        /// for the player.
        /// </summary>
        private void LogIn()
        {
            // The order is offline first, then a remembered ID login, then the manual panel.
            if (_userSettingsData != null && _userSettingsData.OfflineMode)
            {
                ShowProgress("Logging in", "Playing offline", 0.6f);
                var profile = _userSettingsData.LastLoggedUserData?.Profile;
                // With no saved profile the offline call gets user ID 0.
                _clientAPIService.AuthenticateOffline(profile != null ? profile.UserID : 0, OnAuthenticated);
            }
            else if (_accountService != null && _accountService.IsMidatorLoggedIn)
            {
                // The login ID is shown as the progress description while the request is pending.
                ShowProgress("Logging in", _accountService.MidatorLogin.ID, 0.6f);
                _clientAPIService.Authenticate(PlatformUtility.GetDeviceID(), _accountService.MidatorLogin.ID, _accountService.MidatorLogin.Token, OnAuthenticated);
            }
            else
            {
                // The chain stops here and resumes only when one of the view's login buttons is
                // pressed.
                ShowProgress("Log in", string.Empty, 0.6f);
                _view?.ToggleLoginPanel(true);
            }
        }

        private void OnGuestLoginPressed()
        {
            // Hides the panel first so that its buttons are out of reach while this request is
            // pending.
            _view?.ToggleLoginPanel(false);
            ShowProgress("Logging in", "Guest", 0.6f);
            // A guest sends a null login ID and token, so the device ID alone identifies the
            // account.
            _clientAPIService.Authenticate(PlatformUtility.GetDeviceID(), null, null, OnAuthenticated);
        }

        /// <summary>
        /// Opens the ID login menus; a finished login or registration reloads the game from boot
        /// with the profile.
        /// </summary>
        private void OnMidatorLoginPressed()
        {
            // Without the menu system the press is only logged, and the login panel stays as it
            // is.
            if (_otherMenuSystem == null)
            {
                _logger.LogError("The login menus are not available in this scene!");
                return;
            }

            if (_loginContext != null)
            {
                // Set before either menu opens, so whichever ID menu the player finishes in sees
                // the flag.
                _loginContext.ForceRestartWhenRegistered = true;
            }

            // With at least one remembered ID profile the player picks among them; with none, or
            // with no account service, the upsell menu opens instead.
            if (_accountService != null && _accountService.RememberedMidatorProfiles != null && _accountService.RememberedMidatorProfiles.Count > 0)
            {
                _otherMenuSystem.Open<SBIDLoginSelect>();
            }
            else
            {
                _otherMenuSystem.Open<SBIDUpsell>();
            }
        }

        private void OnAuthenticated(AccountAccessResponse response)
        {
            if (!response.Success)
            {
                ShowError("Login failed", response);
                // Offline there is no panel to retry from, so only the error shows; online, the
                // panel reopens for another attempt.
                if (_userSettingsData == null || !_userSettingsData.OfflineMode)
                {
                    _view?.ToggleLoginPanel(true);
                }
                return;
            }

            // Data or Auth may be null here, and the log line then shows an empty user.
            _logger.Log("Boot: logged in as user {0}", response.Data?.Auth?.UserID);

            if (_userSettingsData != null && _userSettingsData.OfflineMode)
            {
                // Offline there is no server to ask: the user data saved by the last online session
                // is used.
                _playerCache.UserData = _userSettingsData.LastLoggedUserData;
                // Skips the server load and goes straight to the final step that both paths share.
                OnUserReady();
            }
            else
            {
                // The home screen offers the switch when the platform's user has another account.
                if (_buildSettings?.FeatureSettings != null && _buildSettings.FeatureSettings.CheckPlatform)
                {
                    _accountService?.CheckPlatform();
                }

                ShowProgress("Logging in", "Loading player data", 0.8f);
                // OnUserReady reads the player cache after this, so the loaded user data must be
                // in it by then.
                _clientAPIService.Initialize(OnInitialized);
            }
        }

        private void OnInitialized(GetUserDataResponse response)
        {
            if (!response.Success)
            {
                ShowError("Unable to load player data", response);
                return;
            }

            OnUserReady();
        }

        private void OnUserReady()
        {
            // Both paths end here, so this check also catches offline mode with no saved user
            // data.
            if (_playerCache.UserData == null || _playerCache.UserData.Profile == null)
            {
                ShowError("Unable to load player data", "No player data is available.");
                return;
            }

            ShowProgress("Starting", string.Empty, 1.0f);
            _debugService?.ValidateAccess();

            var profile = _playerCache.UserData.Profile;
            // ForceFTUE overrides SkipFTUE. Otherwise a profile with 0 total games gets the
            // tutorial: TotalGames 0 with SkipFTUE false starts it, while TotalGames 3 loads Home.
            if (FTUEService.ForceFTUE || (!FTUEService.SkipFTUE && profile.TotalGames == 0))
            {
                _logger.Log("Boot: starting the tutorial");
                // The static flag is cleared so the forced tutorial runs once, not on every later
                // boot in the same process.
                FTUEService.ForceFTUE = false;
                _ftueService.Start();
            }
            else
            {
                _logger.Log("Boot: loading the menus");
                _sceneLoader.LoadMenuScene(ScreenId.Home);
            }
        }
        #endregion

        #region Private Methods
        private void ShowProgress(string title, string description, float progress)
        {
            // The {2:P0} format prints the fraction as a whole percentage, so 0.6 shows as 60 with
            // the culture's percent sign.
            _logger.Log("Boot: {0} {1} ({2:P0})", title, description, progress);
            _view?.UpdateProgress(title, description, progress);
        }

        private void ShowError(string title, Response response)
        {
            // Prefers the server's error message. A null response or an empty message falls back
            // to the status code, and a null response gives -1.
            string message = response?.Error?.Message;
            if (string.IsNullOrEmpty(message))
            {
                message = "Status " + (response != null ? response.StatusCode : -1);
            }
            ShowError(title, message);
        }

        private void ShowError(string title, string message)
        {
            _logger.LogError("Boot: {0}: {1}", title, message);
            // Progress 0 empties the bar while the title and message show the failure.
            _view?.UpdateProgress(title, message, 0.0f);
        }
        #endregion
    }
}
