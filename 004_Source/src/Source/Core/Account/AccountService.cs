/*
 * Keeps the player's account state: a platform-account check and switch, plus an ID login flow
 * (log in, register, verify, log out) whose result lives in the injected user settings as the
 * logged-in profile and a short list of remembered profiles. Public request methods send the
 * device ID and arguments to the client API service. Switch, verify and log-out store the caller's
 * handler in a field and route the reply through a private callback that updates settings and the
 * splash flag, raises MidatorLoginChanged, then calls that handler. CheckPlatform must have
 * succeeded before PromptPlatformLogin can return anything.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SYBEVAN.Logging;
using Source.Core.Platform;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Game.UI.Menus.Settings;

namespace Source.Core.Account
{
    public sealed class AccountService : IDisposable
    {
        #region Constants
        /// <summary>
        /// Cap that RememberProfile trims to: with [A, B, C] remembered, remembering D gives [D, A,
        /// B, C], and trimming drops B and C's tail entry to leave [D, A, B].
        /// </summary>
        private const int MaxRememberedProfiles = 3;
        #endregion

        #region Events
        /// <summary>
        /// Raised with no arguments; handlers read MidatorLogin or IsMidatorLoggedIn to see the new
        /// state.
        /// </summary>
        public event MidatorLoginChangedHandler MidatorLoginChanged;
        #endregion

        #region Delegate
        public delegate void MidatorLoginChangedHandler();
        #endregion

        #region Private Fields
        private ISBMLog _logger;
        private IPlatformService _platformService;
        private IClientAPIService _clientAPIService;
        private UserSettingsData _userSettingsData;
        private bool _hasPromptedPlatformLogin;
        /// <summary>
        /// Starts false, becomes true only after a confirmed log-out, and is cleared by
        /// SetMidatorLogin, a successful switch or a verified code.
        /// </summary>
        private bool _showLoginSplash;
        /// <summary>
        /// Result of the last successful platform check; a failed check leaves the previous value
        /// in place.
        /// </summary>
        private AccountCheckPlatformResponseData _platformData;
        /// <summary>
        /// Each flow keeps one handler, so a second request of the same kind before the first reply
        /// replaces it, and the first reply then calls the newer handler.
        /// </summary>
        private ResponseHandler<AccountSwitchResponse> _switchedCallback;
        private ResponseHandler<AccountLogoutResponse> _loggedOutCallback;
        /// <summary>
        /// Captured by Verify and read later in OnVerified to decide whether the new profile is
        /// remembered.
        /// </summary>
        private bool _rememberMe;
        private ResponseHandler<AccountVerifyResponse> _verifiedCallback;
        #endregion

        #region Constructor
        /// <summary>
        /// Missing dependencies are only logged, so construction always completes; later calls
        /// guard some of these fields against null and not others.
        /// </summary>
        public AccountService(
            ISBMLog logger,
            IPlatformService platformService,
            IClientAPIService clientAPIService,
            UserSettingsData userSettingsData)
        {
            _logger = logger;
            _platformService = platformService;
            _clientAPIService = clientAPIService;
            _userSettingsData = userSettingsData;

            if (_platformService == null)
            {
                _logger.LogError("{0} is null!", nameof(_platformService));
            }

            if (_clientAPIService == null)
            {
                _logger.LogError("{0} is null!", nameof(_clientAPIService));

            }

            if (_userSettingsData == null)
            {
                _logger.LogError("{0} is null!", nameof(_userSettingsData));
            }
        }

        #endregion

        #region Properties
        public bool ShowLoginSplash => _showLoginSplash;

        public bool HasPromptedPlatformLogin => _hasPromptedPlatformLogin;

        /// <summary>
        /// Checks only for null, so a profile with empty ID or Token strings counts as logged in
        /// here even though SetMidatorLogin rejects such a profile.
        /// </summary>
        public bool IsMidatorLoggedIn =>
            _userSettingsData.LoggedInProfile != null &&
            _userSettingsData.LoggedInProfile.ID != null &&
            _userSettingsData.LoggedInProfile.Token != null;

        public ProfileSettingsData MidatorLogin => _userSettingsData.LoggedInProfile;

        public List<ProfileSettingsData> RememberedMidatorProfiles =>
            _userSettingsData.RememberedProfiles;
        #endregion

        #region Interface Methods
        /// <summary>
        /// Drops the service references only; the event's subscribers and the stored handlers stay
        /// attached.
        /// </summary>
        public void Dispose()
        {
            _logger = null;
            _platformService = null;
            _clientAPIService = null;
            _userSettingsData = null;
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Returns the stored check data and sets HasPromptedPlatformLogin only when its status is
        /// AccountNeedsSwitch; otherwise returns null and leaves the flag as it was. The data is
        /// not cleared, so later calls return it again.
        /// </summary>
        public AccountCheckPlatformResponseData PromptPlatformLogin()
        {
            var isSwitchCandidate = _platformData != null && _platformData.AccountStatus == AccountStatus.AccountNeedsSwitch;
            AccountCheckPlatformResponseData data = null;
            if (isSwitchCandidate)
            {
                data = _platformData;
                _hasPromptedPlatformLogin = true;
            }

            return data;
        }

        /// <summary>
        /// Needs an authenticated platform user with a non-empty ID; the reply goes to
        /// OnPlatformChecked, which is what PromptPlatformLogin later reads.
        /// </summary>
        public void CheckPlatform()
        {
            if (_platformService.IsAuthenticated && !string.IsNullOrEmpty(_platformService.UserID))
            {
                _clientAPIService.CheckPlatform(
                    PlatformUtility.GetDeviceID(),
                    _platformService.UserID,
                    _platformService.PlatformType,
                    OnPlatformChecked);
            }
            else
            {
                _logger.Log("The user was not authenticated with a Platform ID");
            }
        }

        /// <summary>
        /// The handler is stored before the service null check, so with either service missing no
        /// request is sent and the handler is never called.
        /// </summary>
        public void SwitchAccount(AccountCheckPlatformResponseData data, ResponseHandler<AccountSwitchResponse> onSwitched)
        {
            _switchedCallback = onSwitched;
            if (_platformService != null && _clientAPIService != null)
            {
                _clientAPIService.Switch(
                    PlatformUtility.GetDeviceID(),
                    _platformService.UserID,
                    _platformService.PlatformType,
                    OnSwitched);
            }
        }

        /// <summary>
        /// Passes the caller's handler straight to the API; no state in this service changes on the
        /// reply.
        /// </summary>
        public void LogIn(string midatorID, ResponseHandler<AccountLoginResponse> onLoggedIn)
        {
            if (_clientAPIService == null)
            {
                return;
            }

            _clientAPIService.LogIn(PlatformUtility.GetDeviceID(), midatorID, onLoggedIn);
        }

        public void Register(string midatorID, bool registerNewsletter, ResponseHandler<AccountRegisterResponse> onRegistered)
        {
            if (_clientAPIService == null)
            {
                return;
            }

            _clientAPIService.Register(PlatformUtility.GetDeviceID(), midatorID, registerNewsletter, onRegistered);
        }

        /// <summary>
        /// Both values are stored before the null check, as OnVerified needs them when the reply
        /// arrives.
        /// </summary>
        public void Verify(string midatorID, string midatorCode, bool rememberMe, ResponseHandler<AccountVerifyResponse> onVerified)
        {
            _rememberMe = rememberMe;
            _verifiedCallback = onVerified;
            if (_clientAPIService == null)
            {
                return;
            }

            _clientAPIService.Verify(PlatformUtility.GetDeviceID(), midatorID, midatorCode, _rememberMe, OnVerified);
        }

        /// <summary>
        /// The reply reaches the caller only through OnLoggedOut, and only when the log-out is
        /// confirmed.
        /// </summary>
        public void LogOut(string midatorID, ResponseHandler<AccountLogoutResponse> onLoggedOut)
        {
            _loggedOutCallback = onLoggedOut;
            if (_clientAPIService == null)
            {
                return;
            }

            _clientAPIService.LogOut(PlatformUtility.GetDeviceID(), midatorID, OnLoggedOut);
        }

        /// <summary>
        /// Removes every entry whose ID matches, walking backwards so RemoveAt does not shift an
        /// unvisited index; an error is logged if no entry matched.
        /// </summary>
        public void UnrememberProfile(ProfileSettingsData profile)
        {
            if (profile == null)
            {
                _logger.LogError("Trying to remove a null profile");
                return;
            }

            var profiles = _userSettingsData == null ? null : _userSettingsData.RememberedProfiles;
            if (profiles != null)
            {
                var profileFound = false;
                for (var i = profiles.Count - 1; i >= 0; i--)
                {
                    if (profiles[i].ID == profile.ID)
                    {
                        profileFound = true;
                        profiles.RemoveAt(i);
                    }
                }

                if (!profileFound)
                {
                    _logger.LogError("Trying to remove a profile that was not found: " + profile.ID);
                }
            }
        }

        /// <summary>
        /// Null clears the login; a non-null profile needs a non-empty ID and Token, or nothing
        /// changes, the splash flag included. The event is raised only when settings exist, while
        /// the splash flag is cleared either way.
        /// </summary>
        public void SetMidatorLogin(ProfileSettingsData profile)
        {
            if (profile != null)
            {
                if (string.IsNullOrEmpty(profile.ID) || string.IsNullOrEmpty(profile.Token))
                {
                    _logger.LogError("Trying to log into a profile with invalid data, ID: {0}, Token present: {1}", profile.ID, !string.IsNullOrEmpty(profile.Token));
                    return;
                }
            }

            if (_userSettingsData != null)
            {
                _userSettingsData.LoggedInProfile = profile;
                MidatorLoginChanged?.Invoke();
            }

            _showLoginSplash = false;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Moves the profile to the front, most recent first: an existing entry with the same ID is
        /// removed before the insert, so [A, B, C] remembering B becomes [B, A, C].
        /// </summary>
        private void RememberProfile(ProfileSettingsData profile)
        {
            if (profile == null)
            {
                _logger.LogError("Trying to remember a null profile");
                return;
            }

            if (string.IsNullOrEmpty(profile.ID) || string.IsNullOrEmpty(profile.Token))
            {
                _logger.LogError("Trying to remember a profile with invalid data, ID: {0}, Token present: {1}", profile.ID, !string.IsNullOrEmpty(profile.Token));
                return;
            }

            var profiles = _userSettingsData == null ? null : _userSettingsData.RememberedProfiles;
            if (profiles != null)
            {
                for (var i = profiles.Count - 1; i >= 0; i--)
                {
                    if (profiles[i].ID == profile.ID)
                    {
                        profiles.RemoveAt(i);
                    }
                }

                profiles.Insert(0, profile);

                while (profiles.Count > MaxRememberedProfiles)
                {
                    profiles.RemoveAt(profiles.Count - 1);
                }
            }
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// Stores the data only on success, so a failed check leaves PromptPlatformLogin working
        /// from older data.
        /// </summary>
        private void OnPlatformChecked(AccountCheckPlatformResponse response)
        {
            if (response.Success)
            {
                _platformData = response.Data;
            }
        }

        /// <summary>
        /// The stored handler is called whether or not the switch succeeded, so callers must check
        /// Success themselves.
        /// </summary>
        private void OnSwitched(AccountSwitchResponse response)
        {
            if (response.Success)
            {
                // When the switched account needs no ID login, any current ID login is cleared,
                // which also raises MidatorLoginChanged.
                var showMidatorLogin = response.Data.RequiresMidatorID;
                if (!showMidatorLogin && IsMidatorLoggedIn)
                {
                    SetMidatorLogin(null);
                }

                _showLoginSplash = false;
            }

            _switchedCallback?.Invoke(response);
        }

        /// <summary>
        /// On success the handler is called even when the code was expired or invalid, so the
        /// caller can report it; on failure the handler is not called at all.
        /// </summary>
        private void OnVerified(AccountVerifyResponse response)
        {
            if (response.Success)
            {
                if (!response.Data.CodeExpired && !response.Data.CodeInvalid)
                {
                    // Stored directly rather than through SetMidatorLogin, so the ID and Token
                    // checks there are not applied to this profile.
                    var profile = new ProfileSettingsData
                    {
                        ID = response.Data.MidatorID,
                        Token = response.Data.MidatorToken
                    };

                    if (_userSettingsData != null)
                    {
                        _userSettingsData.LoggedInProfile = profile;
                    }

                    // Saved to the remembered list only when Verify was asked to remember it; the
                    // login itself is kept either way.
                    if (_rememberMe)
                    {
                        RememberProfile(profile);
                    }

                    _showLoginSplash = false;
                    MidatorLoginChanged?.Invoke();
                }

                _verifiedCallback?.Invoke(response);
            }
        }

        /// <summary>
        /// When Success is false, or LoggedOut is false, the stored handler is never called, so a
        /// caller waiting on it gets no reply.
        /// </summary>
        private void OnLoggedOut(AccountLogoutResponse response)
        {
            if (response.Success)
            {
                if (response.Data.LoggedOut)
                {
                    if (_userSettingsData != null)
                    {
                        _userSettingsData.LoggedInProfile = null;
                    }

                    _showLoginSplash = true;
                    MidatorLoginChanged?.Invoke();
                    _loggedOutCallback?.Invoke(response);
                }
                else
                {
                    _logger.LogError("Log out was successful but the user was not logged out: " + response);
                }
            }
        }
        #endregion
    }
}
