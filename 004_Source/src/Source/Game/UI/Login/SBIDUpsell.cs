/*
 * Entry menu offering log-in or registration. Login opens SBIDLoginSelect when AccountService
 * holds remembered profiles; otherwise it sets LogIn on SBIDContext and opens SBIDVerification.
 * Register clears that flag and opens SBIDVerification. Listeners are attached in Awake and
 * removed in Dispose, which also drops the injected references.
 */
namespace Source.Game.UI.Login
{
    using Source.Core.Account;
    using Source.Game.UI.OtherMenus;
    using UnityEngine.UI;
    using UnityEngine;
    using SYBEVAN.DependencyInjection;

    public sealed class SBIDUpsell : OtherMenu
    {
        private AccountService _accountService = null;
        private SBIDContext _context = null;
        
        [SerializeField]
        private PressedButton _loginButton = null;
        [SerializeField]
        private PressedButton _registerButton = null;
        [SerializeField]
        private PressedButton _xButton = null;
        
        [Inject]
        private AccountService AccountService { set => _accountService = value; }
        [Inject]
        private SBIDContext Context { set => _context = value; }
        
        protected override void Awake()
        {
            base.Awake();

            if (_loginButton != null)
                _loginButton.onClick.AddListener(OnLoginPressed);
            
            if (_registerButton != null)
                _registerButton.onClick.AddListener(OnRegisterPressed);
            
            if(_xButton != null)
                _xButton.onClick.AddListener(OnXPressed);
        }
        
        public override void Initialize()
        {
            // Adds nothing beyond the base initialization.
            base.Initialize();
        }

        public override void Dispose()
        {
            base.Dispose();

            if (_loginButton != null)
                _loginButton.onClick.RemoveListener(OnLoginPressed);
            
            if (_registerButton != null)
                _registerButton.onClick.RemoveListener(OnRegisterPressed);
            
            if(_xButton != null)
                _xButton.onClick.RemoveListener(OnXPressed);
            
            _accountService = null;
            _context = null;
        }
        
        private void OnLoginPressed()
        {
            // Without the account service the login button does nothing, because the choice
            // between the two next menus depends on its remembered list.
            if (_accountService == null)
            {
                return;
            }
            
            // For example, one remembered profile opens SBIDLoginSelect, while zero sets LogIn to
            // true and goes straight to SBIDVerification.
            if (_accountService.RememberedMidatorProfiles.Count > 0)
            {
                this.Open<SBIDLoginSelect>();
            }
            else
            {
                _context.LogIn = true;
                this.Open<SBIDVerification>();
            }
        }
        
        private void OnRegisterPressed()
        {
            // Registration opens the same verification menu as a fresh log-in; the only difference
            // is the context's LogIn flag being false.
            if (_context != null)
            {
                _context.LogIn = false;
            }
                
            this.Open<SBIDVerification>();
        }
        
        private void OnXPressed()
        {
            Close();
        }
    }
}
