/*
 * Lists the player's remembered login profiles and lets them resume one, forget one, or start a
 * fresh log-in. Awake wires the buttons and the entry events. Initialize fills the entry widgets
 * from AccountService's remembered list, and Dispose unhooks everything and drops the injected
 * references. Picking an entry stores it as the current login and reloads into the boot scene.
 * Pressing login, or removing the last remembered profile, sets LogIn on SBIDContext and opens
 * SBIDVerification.
 */
using Source.Core.Account;
using Source.Core.Connectivity;
using Source.Core.Overlays;
using Source.Core.WebServices;
using Source.Core.WebServices.Payloads;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Game.UI.Menus.Settings;
using System.Collections.Generic;
using SYBEVAN.DependencyInjection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Login
{
    public sealed class SBIDLoginSelect : OtherMenus.OtherMenu, IInitialize
    {
        /// <summary>
        /// Backing field for the write-only injected property; OnLoginPressed and
        /// OnLoginEntryXPressed set its LogIn flag to true before opening SBIDVerification.
        /// </summary>
        private SBIDContext _context = null;
        [Inject]
        private SBIDContext Context { set => _context = value; }

        private AccountService _accountService = null;
        [Inject]
        private AccountService AccountService { set => _accountService = value; }
        
        private ApplicationReloadSignal _applicationReloadSignal = null;
        [Inject]
        private ApplicationReloadSignal ApplicationReloadSignal { set => _applicationReloadSignal = value; }
        
        [SerializeField]
        private PressedButton _xButton = null;
    
        [SerializeField]
        private PressedButton _loginButton = null;
    
        /// <summary>
        /// A fixed pool of entry widgets assigned in the inspector. Its length caps how many
        /// remembered profiles are shown. It must be assigned, since Awake and Dispose index it
        /// directly.
        /// </summary>
        [SerializeField]
        private RememberedLoginEntry[] _loginEntries = null;

        protected override void Awake()
        {
            base.Awake();
            
            if (_xButton != null)
            {
                _xButton.onClick.AddListener(OnXPressed);
            }
            
            if (_loginButton != null)
            {
                _loginButton.onClick.AddListener(OnLoginPressed);
            }
            
            // Subscribe to events by the login entries.
            for (int i = 0; i < _loginEntries.Length; i++)
            {
                // Each entry passes itself as the event argument, so one handler pair serves the
                // whole pool.
                _loginEntries[i].EntryPressed += OnLoginEntryPressed;
                _loginEntries[i].XPressed += OnLoginEntryXPressed;
            }
        }
        
        public override void Initialize()
        {
            base.Initialize();
            
            // Fill in the entries with rembered profiles.
            if (_accountService != null)
            {
                // When the service was not injected, both loops are skipped and the entries keep
                // the active state they had in the scene.
                List<ProfileSettingsData> remembered = _accountService.RememberedMidatorProfiles;
                // For example, 5 entries and 2 profiles give max 2, so entries 0 and 1 are shown
                // and populated and entries 2 to 4 are hidden. With 3 entries and 7 profiles, only
                // the first 3 profiles appear.
                int max = Mathf.Min(_loginEntries.Length, remembered.Count);
                for (int i = 0; i < max; i++)
                {
                    var profile = remembered[i];
                    _loginEntries[i].gameObject.SetActive(true);
                    _loginEntries[i].Populate(profile);
                }

                for (int i = max; i < _loginEntries.Length; i++)
                {
                    _loginEntries[i].gameObject.SetActive(false);
                }
            }
        }
        
        public override void Dispose()
        {
            base.Dispose();
            
            if (_xButton != null)
            {
                _xButton.onClick.RemoveListener(OnXPressed);
            }
            
            if (_loginButton != null)
            {
                _loginButton.onClick.RemoveListener(OnLoginPressed);
            }
            
            for (int i = 0; i < _loginEntries.Length; i++)
            {
                _loginEntries[i].EntryPressed -= OnLoginEntryPressed;
                _loginEntries[i].XPressed -= OnLoginEntryXPressed;
            }

            // Dropping the injected references makes later handler calls hit their null guards and
            // do nothing.
            _context = null;
            _accountService = null;
            _applicationReloadSignal = null;
        }
        
        // Event subscription methods
        private void OnXPressed()
        {
            // Destroys the whole GameObject instead of going through Close like the other exits.
            Destroy(gameObject);
        }
        
        private void OnLoginEntryXPressed(RememberedLoginEntry entry)
        {
            // The loop compares references, so only the widget that raised the event is hidden,
            // and only its profile is forgotten.
            for (int i = 0; i < _loginEntries.Length; i++)
            {
                if (_loginEntries[i] == entry)
                {
                    _loginEntries[i].gameObject.SetActive(false);

                    if (_accountService != null)
                    {
                        _accountService.UnrememberProfile(entry.Profile);
                    }
                }
            }

            // Once the last remembered profile is gone there is nothing left to pick, so the
            // player is sent to a fresh log-in with LogIn set to true.
            if (_accountService != null && _accountService.RememberedMidatorProfiles.Count == 0)
            {
                if (_context != null)
                {
                    _context.LogIn = true;
                }

                this.Open<SBIDVerification>();
            }
        }
        
        private void OnLoginEntryPressed(RememberedLoginEntry entry)
        {
            if (entry != null)
            {
                // The menu closes first. Then the chosen profile is stored as the current login
                // and a reload into the boot scene is requested. If either service is missing,
                // that step is skipped silently.
                Close();

                // Set the remembered login.
                _accountService?.SetMidatorLogin(entry.Profile);
                
                // Ask the boot sequence to load the file.
                _applicationReloadSignal?.Fire(SceneLocation.Boot);
            }
        }
        
        private void OnLoginPressed()
        {
            if (_context != null)
            {
                // LogIn true marks this as a log-in, as opposed to SBIDUpsell's register path,
                // which sets it to false before opening the same verification menu.
                _context.LogIn = true;
            }
                
            this.Open<SBIDVerification>();
        }
    }
}
