/*
 * Keeps one menu screen showing at a time in a test scene by reacting to active-menu requests. The
 * constructor subscribes OnScreenDisplayed to the request signal, and LateInitialize deactivates
 * every listed panel. Each request picks a screen, falling back to the start screen from
 * SetInitialScreen. It then toggles navigation, transitions the previous screen out and the new
 * one in, and fires a change notification. Call SetInitialScreen before the first Back or unknown
 * request; otherwise the enum's default value is used as the start screen.
 */
using System.Collections.Generic;
using Source.Game.UI;
using Source.Game.UI.Menus;
using Source.Game.UI.Signals;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Test.UI
{
    using ISBMLog = SYBEVAN.Logging.ISBMLog;
    public sealed class TestMenuSystem : SYBEVAN.DependencyInjection.ILateInitialize
    {
        readonly ISBMLog                      _logger;
        readonly List<MenuView>               _screens;
        readonly RequestActiveMenuSignal      _setActiveMenuSignal;
        MenuChangedSignal                     _menuChangedSignal;
        NavigationToggleSignal                _navigationToggleSignal;
        bool                                  _showOmniMenu;
        ScreenId                              _startScreen;
        /// <summary>
        /// Back stands for no screen showing, so the first request has nothing to transition out.
        /// </summary>
        ScreenId                              _currentScreen  = ScreenId.Back;

        public TestMenuSystem(ISBMLog logger, List<MenuView> screens, RequestActiveMenuSignal setActiveMenuSignal, MenuChangedSignal menuChangeSignal, NavigationToggleSignal navigationToggleSignal)
        {
            _logger = logger;

            _screens = screens;

            _setActiveMenuSignal = setActiveMenuSignal;
            _menuChangedSignal = menuChangeSignal;
            _navigationToggleSignal = navigationToggleSignal;

            // Without the request signal no requests ever arrive; this is logged instead of
            // thrown.
            if (_setActiveMenuSignal != null)
            {
                _setActiveMenuSignal.Register(OnScreenDisplayed);
            }
            else
            {
                _logger.LogError("MenusController SetActiveMenuSignal is null!");
            }
        }
        public void LateInitialize()
        {
            // De-active panels if they are not already.
            for (int i = 0; i < _screens.Count; i++)
            {
                if (_screens[i] != null) // sometimes there is a button but no menu
                {
                    _screens[i].ActivatePanel(false);
                }
            }
        }

        public void SetInitialScreen(ScreenId screen)
        {
            _startScreen = screen;
        }

        void OnScreenDisplayed(ScreenTransitionType transition, ScreenId newScreen, bool animate, object menuContext)
        {
            // A request for Back (no screen) falls back to the start screen set by SetInitialScreen.
            if (newScreen == ScreenId.Back)
            {
                newScreen = _startScreen;
            }

            MenuView newMenu = GetMenuById(newScreen);

            // An id with no menu in the list also falls back to the start screen.
            if (newMenu==null)
            {
                newScreen = _startScreen;
                newMenu   = GetMenuById(newScreen);
            }

            // Navigation is shown unless the new menu asks to hide it.
            if (newMenu != null && _navigationToggleSignal != null)
            {
                _navigationToggleSignal.Fire(!newMenu.HideNavigation);
            }

            // Animate is fixed to false and StackCount to 1, whatever the request's animate flag
            // says.
            MenuChangeData menuChangedData = new MenuChangeData()
            {
                OldScreen = _currentScreen,
                NewScreen = newScreen,
                Animate   = false,
                Context   = menuContext,
                StackCount = 1,
            };
            // The data already holds the previous screen as OldScreen, so this can be overwritten
            // now.
            _currentScreen = newScreen;

            MenuView oldMenu = null;
            // An old screen of Back means nothing was showing, so no menu is looked up.
            if (menuChangedData.OldScreen != ScreenId.Back)
            {
                oldMenu = GetMenuById(menuChangedData.OldScreen);
            }

            // Requesting the current screen again makes old and new the same menu, which
            // transitions out and then back in.
            if (oldMenu != null)
            {
                oldMenu.TransitionOut(menuChangedData);
            }

            if (newMenu != null)
            {
                newMenu.TransitionIn(menuChangedData);
            }
            // Fired on every request, even when neither screen resolved to a menu.
            _menuChangedSignal.Fire(menuChangedData);
        }

        MenuView GetMenuById(ScreenId id)
        {
            MenuView result = null;
            // Linear search returning the first non-null menu with a matching Id, or null when
            // none match or the list is empty.
            if (_screens != null && _screens.Count > 0)
            {
                for (int i = 0; i < _screens.Count; i++)
                {
                    MenuView menu = _screens[i];
                    if (menu != null && menu.Id == id)
                    {
                        result = menu;
                        break;
                    }
                }
            }

            return result;
        }
    }
}
