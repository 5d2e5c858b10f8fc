/*
 * Account menu for a logged-in player. It shows the current login's ID in the email text and
 * offers log-out. Buttons are wired in Awake and unwired in Dispose. Log-out first asks for
 * confirmation through the message box. On confirm, the menu closes and AccountService.LogOut is
 * called with the current ID, and a successful reply reloads the application into the boot scene.
 */
using Source.Core.Account;
using Source.Core.Connectivity;
using Source.Core.Overlays;
using Source.Core.WebServices;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Game.UI.Menus.Settings;

using SYBEVAN.DependencyInjection;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Login
{
    public sealed class SBIDMenu : OtherMenus.OtherMenu
    {
        private AccountService _accountService = null;
        [Inject]
        private AccountService AccountService { set => _accountService = value; }
        
        /// <summary>
        /// Used only by OnLogOutPressed; if it was not injected, the log-out button does nothing.
        /// </summary>
        private IMessageBox _messageBox = null;
        [Inject]
        private IMessageBox MessageBox { set => _messageBox = value; }        
        
        private ApplicationReloadSignal _applicationReloadSignal = null;
        [Inject]
        private ApplicationReloadSignal ApplicationReloadSignal { set => _applicationReloadSignal = value; }
        
        [SerializeField]
        private PressedButton _xButton = null;
        
        [SerializeField]
        private TMP_Text _emailText = null;
        
        [SerializeField]
        private PressedButton _logOutButton = null;
        
        protected override void Awake()
        {
            base.Awake();
            
            if (_xButton != null)
            {
                _xButton.onClick.AddListener(OnXPressed);
            }
            
            if (_logOutButton != null)
            {
                _logOutButton.onClick.AddListener(OnLogOutPressed);
            }
        }
        
        public override void Initialize()
        {
            base.Initialize();
            
            // Update with email of the user.
            ProfileSettingsData data = _accountService == null ? null : _accountService.MidatorLogin;
            // A null data value covers both a missing service and no current login. The error is
            // also logged when the text field is unassigned, even if the player is logged in.
            if (data != null && _emailText != null)
            {
                _emailText.text = data.ID;
            }
            else
            {
                LogError("The logout menu was opened but the user isn't logged in!");
            }
        }
        
        public override void Dispose()
        {
            base.Dispose();
            
            if (_xButton != null)
            {
                _xButton.onClick.RemoveListener(OnXPressed);
            }
            
            if (_logOutButton != null)
            {
                _logOutButton.onClick.RemoveListener(OnLogOutPressed);
            }
            
            // These are cleared only after the listeners are removed above, because RemoveListener
            // needs the button references.
            _xButton = null;
            _emailText = null;
            _logOutButton = null;
        }
        
        private void OnXPressed()
        {
            Close();
        }
        
        private void OnLogOutPressed()
        {
            // The lambda is the confirm action: it closes this menu and then logs out the current
            // login's ID, with OnLoggedOut handling the reply. The argument after it is null.
            _messageBox?.Show("LOGGING OUT", "Do you want to log out of your SUPER BIT ID?  Game progress will be saved.",
                MessageBoxType.ConfirmCancel, "CONFIRM", "CANCEL", () =>
                {
                    Close();
                    
                    // Get the email to log out for.
                    string email = _accountService == null ? null : _accountService.MidatorLogin.ID;
                    
                    // Tell the account service to log out.
                    _accountService?.LogOut(email, OnLoggedOut);
                }, null);
        }
        
        /// <summary>
        /// The reload happens only when the call succeeded and the returned data reports LoggedOut.
        /// Any other reply leaves the current scene as it is and shows nothing.
        /// </summary>
        private void OnLoggedOut(AccountLogoutResponse response)
        {
            if (response.Success && response.Data.LoggedOut)
            {
                _applicationReloadSignal?.Fire(SceneLocation.Boot);
            }
        }
    }
}
