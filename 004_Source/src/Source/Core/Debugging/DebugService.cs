/*
 * Controls the in-game debug panel. It builds menu entries from the scripter's handlers, toggles
 * the view with the back-quote key, and allows display only after an admin check on the cached
 * player profile. Dependencies arrive by property injection after construction, so Initialize must
 * run after injection. ValidateAccess must be called before the panel can open, because
 * _accessible starts false and Display combines every request with it.
 */
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;
using SYBEVAN.Tickers;
using Source.Core.Caches;
using Source.Core.WebServices;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Source.Core.Debugging
{
    public sealed class DebugService : IDebugService
    {
        private IDebugView _view;
        private DebugMenuItemFactory _menuItemFactory;
        private ISBMLog _logger;
        /// <summary>
        /// Holds the last state requested through Display, already limited by _accessible.
        /// </summary>
        private bool _visible;
        private bool _accessible;
       
        private IClientAPIService _apiService;
        private DebugScripter _scripter;

        private IPlayerCache _playerCache;

        private Overlay _overlay;

        public DebugService(IPlayerCache playerCache)
        {
            _playerCache = playerCache;

            if(_playerCache == null)
            {
                _logger.LogError(string.Format("{0} is not injected!", nameof(_playerCache)));
            }
        }

        [Inject]
        public ISBMLog Logger
        {
            get { return _logger; }
            set { _logger = value; }
        }

        [Inject]
        internal IDebugView View
        {
            get { return _view; }
            set { _view = value; }
        }

        [Inject]
        public IClientAPIService APIService
        {
            get { return _apiService; }
            set { _apiService = value; }
        }

        [Inject]
        public DebugMenuItemFactory DebugMenuItemFactory
        {
            get { return _menuItemFactory; }
            set { _menuItemFactory = value; }
        }

        [Inject]
        internal DebugScripter DebugScripter
        {
            get { return _scripter; }
            set { _scripter = value; }
        }

        [Inject]
        public Overlay Overlay
        {
            get { return _overlay; }
            set { _overlay = value; }
        }

        #region IDisplayable

        public bool Visible
        {
            get
            {
                return _visible;
            }
        }

        #endregion

        #region IInitialize

        public void Initialize()
        {
            if(_view != null)
            {
                // The view starts hidden, and its quit button routes through Display(false) so
                // _visible stays in step with it.
                _view.Display(false);
                _view.QuitButtonPressed += OnQuitButtonPressed;
            }
            else
            {
                _logger.LogError("view reference not injected!");
            }

            if(_menuItemFactory == null)
            {
                _logger.LogError("Menu item factory reference not injected!");
            }

            if(_apiService == null)
            {
                _logger.LogError("APIService not injected!");
            }

            if (_scripter != null)
            {
                List<DebugScript> scripts = _scripter.Scripts;

                for (int i = 0; i < scripts.Count; ++i)
                {
                    if (_menuItemFactory != null)
                    {
                        DebugMenuItem item = _menuItemFactory.Spawn();

                        if (item != null && _view != null)
                        {
                            // Copied to a local so each lambda captures its own handler rather
                            // than the shared loop index.
                            var handler = scripts[i].Handler;

                            // A press first closes the sub-menu area and then runs the script, so
                            // a script that opens a menu is not hidden straight afterwards.
                            item.MenuItemPressed += (DebugMenuItem d) => 
                            {
                                if (_view != null)
                                {
                                    _view.HideMenu();
                                }

                                if (handler != null)
                                {
                                    handler();
                                }
                            };

                            // The label is the handler's C# method name, so renaming a tagged
                            // method changes the visible entry and what the search field matches.
                            _view.AddMenuItem(scripts[i].Handler.Method.Name, item);
                        }
                    }
                }
            }
        }

        #endregion

        #region ITickable

        public void Tick()
        {
            // The key does nothing until access has been granted.
            if (_accessible && Input.GetKeyDown(KeyCode.BackQuote))
            {
                Display(!_visible);
            }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            if(_view != null)
            {
                _view.QuitButtonPressed -= OnQuitButtonPressed;
            }

            _view = null;

            _playerCache = null;
        }

        #endregion

        public void ValidateAccess()
        {
            // Only an explicit true grants access, and a null cache denies it. The result is also
            // pushed to the view, so its double-tap gesture follows the same rule.
            _accessible = _playerCache != null && _playerCache.UserData.Profile.IsAdmin == true;

            _view.Accessible = _accessible;
        }

        #region IDisplayable

        public void Display(bool show)
        {
            // Show requests are refused without access: with _accessible false, Display(true) sets
            // _visible to false and hides the view.
            _visible = show && _accessible;
            
            // The view is only called when its own visibility differs from the requested state.
            if(_view != null && _visible != _view.Visible)
            {
                _view.Display(_visible);
            }
        }

        #endregion

        #region Events

        private void OnQuitButtonPressed()
        {
            Display(false);
        }

        #endregion
    }
}
