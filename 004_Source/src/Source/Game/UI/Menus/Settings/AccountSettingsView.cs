/*
 * Drives the account section of settings. Initialize writes the user ID and alias from the player
 * cache and wires the buttons and the login-change and name-change notifications. It then sets
 * which of login or logout is visible and sets the offline button label. Login and logout open
 * account menus through OtherMenuSystem, and the three link buttons open fixed URLs with
 * Application.OpenURL. The offline button flips UserSettingsData.OfflineMode, saves it and reloads
 * from the Boot scene. Dispose removes the login, logout, link-button and login-change handlers
 * and clears four injected references.
 */
using Source.Core.Account;
using Source.Core.Audio;
using Source.Core.Caches;
using Source.Core.Connectivity;
using Source.Core.Overlays;
using Source.Game.UI.Login;
using Source.Game.UI.OtherMenus;
using SYBEVAN.DependencyInjection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Source.Game.UI.Menus.Settings
{
    internal sealed class AccountSettingsView : SYBEVAN.SYBEVANBehaviour, IInitialize, System.IDisposable
    {
        /// <summary>
        /// Placed before the ID text, so an ID of 42 shows as "USER ID: 42".
        /// </summary>
        private const string UserIDPrefix = "USER ID: ";
        /// <summary>
        /// Fixed links opened by the three link buttons.
        /// </summary>
        private const string DiscordURL = "https://discord.gg/example-community";
        private const string TermsOfServiceURL = "https://studio.example/support/terms/";
        private const string SupportURL = "https://studio.example/support/";

        // Components
        [SerializeField]
        private TMP_Text _usernameText;

        [SerializeField]
        private TMP_Text _userIDText;

        [SerializeField]
        private PressedButton _loginButton;

        [SerializeField]
        private PressedButton _logoutButton;

        [SerializeField]
        private PressedButton _discordButton;

        [SerializeField]
        private PressedButton _termsOfServiceButton;

        [SerializeField]
        private PressedButton _supportButton;

        [SerializeField]
        private PressedButton _offlineButton;

        [SerializeField]
        private TMP_Text _offlineButtonText;

        [SerializeField]
        private AudioEvent _selectAudioEvent;

        // Data
        [Inject]
        private IPlayerCache PlayerCache
        {
            get; set;
        }

        [Inject]
        private OtherMenuSystem OtherMenuSystem
        {
            get; set;
        }

        [Inject]
        private AccountService AccountService
        {
            get; set;
        }

        [Inject]
        private IMessageBox MessageBox
        {
            get; set;
        }

        [Inject]
        private UserSettingsData UserSettingsData
        {
            get;set;
        }

        [Inject]
        private ApplicationReloadSignal ApplicationReloadSignal
        {
            get;set;
        }

        [Inject]
        private IAudioService AudioService
        {
            get;set;
        }

        [Inject]
        private NameChangedSignal NameChangedSignal
        {
            get;set;
        }

        protected override void Awake()
        {
            base.Awake();
        }

        public void Initialize()
        {
            if (_userIDText != null)
            {
                // With no PlayerCache, the ?. chain yields null and string concatenation treats it
                // as empty, so the label shows only the prefix.
                string userID = PlayerCache?.UserData.Profile.UserID.ToString();
                _userIDText.text = UserIDPrefix + userID;
            }

            if (_usernameText != null)
            {
                // With no PlayerCache the alias label's text is set to null.
                _usernameText.text = PlayerCache?.UserData.Profile.Alias;
            }

            if(_loginButton != null)
            {
                _loginButton.onClick.AddListener(OnLoginPressed);
            }

            if(_logoutButton != null)
            {
                _logoutButton.onClick.AddListener(OnLogoutPressed);
            }

            if(_discordButton != null)
            {
                _discordButton.onClick.AddListener(OnDiscordPressed);
            }

            if(_termsOfServiceButton != null)
            {
                _termsOfServiceButton.onClick.AddListener(OnTermsOfServicePressed);
            }

            if(_supportButton != null)
            {
                _supportButton.onClick.AddListener(OnSupportPressed);
            }

            if(_offlineButton != null)
            {
                _offlineButton.onClick.AddListener(OnOfflinePressed);
            }

            if(AccountService != null)
            {
                // Keeps the login and logout buttons in step when the login state changes while
                // this view exists.
                AccountService.MidatorLoginChanged += OnLoginChanged;
            }

            // Lets a rename made elsewhere update the username label.
            NameChangedSignal?.Register(OnUserNameChanged);

            // Sets the initial button state once, and later login changes go through
            // OnLoginChanged.
            UpdateLoginButtons();
            UpdateOfflineButton();
        }

        public void Dispose()
        {
            if (_loginButton != null)
            {
                _loginButton.onClick.RemoveListener(OnLoginPressed);
            }

            if (_logoutButton != null)
            {
                _logoutButton.onClick.RemoveListener(OnLogoutPressed);
            }

            if (_discordButton != null)
            {
                _discordButton.onClick.RemoveListener(OnDiscordPressed);
            }

            if (_termsOfServiceButton != null)
            {
                _termsOfServiceButton.onClick.RemoveListener(OnTermsOfServicePressed);
            }

            if(_supportButton != null)
            {
                _supportButton.onClick.RemoveListener(OnSupportPressed);
            }

            if (AccountService != null)
            {
                AccountService.MidatorLoginChanged -= OnLoginChanged;
            }

            PlayerCache = null;
            OtherMenuSystem = null;
            AccountService = null;
            MessageBox = null;
        }

        /// <summary>
        /// Shows exactly one of the pair: login while logged out, logout while logged in. Without
        /// AccountService neither button is touched.
        /// </summary>
        private void UpdateLoginButtons()
        {
            if(AccountService == null)
            {
                return;
            }

            bool loggedIn = AccountService.IsMidatorLoggedIn;

            if (_loginButton != null)
            {
                _loginButton.gameObject.SetActive(!loggedIn);
            }

            if(_logoutButton != null)
            {
                _logoutButton.gameObject.SetActive(loggedIn);
            }
        }

        private void UpdateOfflineButton()
        {
            // The label names the action a press would take, so in offline mode it reads "GO
            // ONLINE".
            _offlineButtonText.text = UserSettingsData.OfflineMode ? "GO ONLINE" : "GO OFFLINE";
        }


        private void OnLoginPressed()
        {
            if(AccountService == null)
            {
                return;
            }

            // The login-state check runs again on press. If the state disagrees, only an error is
            // logged and no menu opens.
            if(!AccountService.IsMidatorLoggedIn)
            {
                if (OtherMenuSystem != null)
                {
                    OtherMenuSystem.Open<SBIDUpsell>();
                }

                AudioService.Play(_selectAudioEvent);
            }
            else
            {
                LogError("The login button is visible but the user is logged out!");
            }
        }

        private void OnLogoutPressed()
        {
            if (AccountService == null)
            {
                return;
            }

            // SBIDMenu opens only while logged in. This handler does not log out itself.
            if(AccountService.IsMidatorLoggedIn)
            {
                if (OtherMenuSystem != null)
                {
                    OtherMenuSystem.Open<SBIDMenu>();
                }

                AudioService.Play(_selectAudioEvent);
            }
            else
            {
                LogError("The logout button is visible but the user is logged in!");
            }
        }

        private void OnLoginChanged()
        {
            UpdateLoginButtons();
        }

        private void OnDiscordPressed()
        {
            Application.OpenURL(DiscordURL);
            AudioService.Play(_selectAudioEvent);
        }

        private void OnTermsOfServicePressed()
        {
            Application.OpenURL(TermsOfServiceURL);
            AudioService.Play(_selectAudioEvent);
        }

        private void OnSupportPressed()
        {
            Application.OpenURL(SupportURL);
            AudioService.Play(_selectAudioEvent);
        }

        private void OnOfflinePressed()
        {
            // The flipped value is saved before the reload signal fires, so it persists into the
            // reload to Boot.
            UserSettingsData.OfflineMode = !UserSettingsData.OfflineMode;
            UserSettingsData.Save();
            ApplicationReloadSignal.Fire(SceneLocation.Boot);
            AudioService.Play(_selectAudioEvent);
        }

        /// <summary>
        /// Called through NameChangedSignal with the new alias.
        /// </summary>
        private void OnUserNameChanged(string name)
        {
            if(_usernameText != null)
            {
                _usernameText.text = name;
            }
        }
    }
}
