/*
 * Drives navigation between menu screens. Screen requests arrive through the request-active-menu
 * signal and go to DisplayScreen, which may defer them during a tutorial step before passing them
 * to HandleDisplayScreen. That method resolves the real target (the previous stack entry for Back,
 * Lobby instead of Home once in lobby), picks a swipe direction and sound, updates the stack, back
 * button and chat button, transitions the old and new MenuView, and fires the menu-changed signal.
 * The screen stack is the shared state: its first entry is the root and its last is the screen
 * shown. Other signals only set flags, and Dispose undoes the registrations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SYBEVAN.Logging;
using Source.Core.Overlays;
using Source.Core.ArmajetClientService;
using Source.Core.Audio;
using Source.Core.FTUE;
using Source.Core.WebServices;
using Source.Game.UI.Chat;
using Source.Game.UI.CozyBar;
using Source.Game.UI.Signals;
using Source.Game.UI.OmniMenu;
using Source.Game.UI.OtherMenus;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus
{
    public class MenuController : SYBEVAN.DependencyInjection.ILateInitialize, IDisposable, SYBEVAN.Tickers.ITickable, SYBEVAN.Tickers.IBaseTicker
    {
        private readonly ISBMLog _logger;
        private RequestActiveMenuSignal _requestActiveMenuSignal;
        private MenuChangedSignal _menuChangedSignal;
        private NavigationToggleSignal _navigationToggleSignal;
        private BackButtonPressedSignal _backButtonPressedSignal;
        private IAudioService _audioService;
        /// <summary>
        /// Screen resolved by the last display request; after a Home request while in lobby it
        /// holds Lobby, not Home.
        /// </summary>
        private ScreenId _currentScreen;
        /// <summary>
        /// Set once a request resolves to Lobby; no method of this class clears it, so from then on
        /// every Home target becomes Lobby.
        /// </summary>
        private bool _inLobby;

        private readonly List<MenuView> _screens;

        [SYBEVAN.DependencyInjection.Inject] public IMessageBox MessageBox { get; set; }

        [SYBEVAN.DependencyInjection.Inject] private CozyBarPressedSignal CozyBarPressedSignal { get; set; }

        [SYBEVAN.DependencyInjection.Inject] private GameplayStartRequestedSignal GameplayStartRequested { get; set; }
        
        [SYBEVAN.DependencyInjection.Inject] private OtherMenuSystem OtherMenuSystem { get; set; }
        
        [SYBEVAN.DependencyInjection.Inject] private MatchmakingJoinedSignal MatchmakingJoinedSignal { get; set; }
        
        [SYBEVAN.DependencyInjection.Inject] private KeyBindPromptActiveSignal KeyBindPromptActive { get; set; }
        
        [SYBEVAN.DependencyInjection.Inject] private RequestingGameFailedSignal RequestingGameFailedSignal { get; set; }

        private Button _chatButton;
        private GameObject _backButton;
        private AudioEvent _navForwardAudioEvent;
        private AudioEvent _navBackAudioEvent;
        private AudioEvent _navUpAudioEvent;
        private AudioEvent _navDownAudioEvent;
        private IChatMenuController _chatMenuController;
        private IArmajetClientService _armajetClientService;
        private StartScreenContext _startScreenContext;
        /// <summary>
        /// Navigation history: index 0 is the root screen and the last entry is the shown one; each
        /// entry keeps the context it was opened with so that Back can restore it.
        /// </summary>
        private List<ScreenStackData> _menuStack;
        private SYBEVAN.DependencyInjection.ICoroutine _coroutineService;
        /// <summary>
        /// Recomputed from _currentScreen on each tab or escape press, so it only holds the last
        /// index chosen.
        /// </summary>
        private int _currentScreenIndex;
        /// <summary>
        /// Fixed order of root screens used by the keyboard tab and escape helpers; the Store skip
        /// in tab relies on Store not being the last entry.
        /// </summary>
        private ScreenId[] _orderedScreenCollection;

        private OmniMenuStateSignal _omniStateSignal;
        private bool _omniMenuOpen;
        private bool _gameplayStartRequested = false;
        private bool _matchMakingJoined = false;
        /// <summary>
        /// True while a key-binding prompt is open and for the rest of the frame after it closes;
        /// Tick returns early while it is set.
        /// </summary>
        private bool _isKeybindInProgress = false;

        public MenuController(StartScreenContext startScreenContext, List<MenuView> screens,
            RequestActiveMenuSignal setActiveMenuSignal, MenuChangedSignal menuChangeSignal, IAudioService audioService,
            ISBMLog logger,
            Button chatButton, GameObject backButton, AudioEvent navForwardAudioEvent, AudioEvent navBackAudioEvent,
            AudioEvent navUpAudioEvent, AudioEvent navDownAudioEvent, IChatMenuController chatMenuController,
            IArmajetClientService armajetClientService,
            NavigationToggleSignal navigationToggleSignal, BackButtonPressedSignal backButtonPressedSignal,
            SYBEVAN.DependencyInjection.ICoroutine coroutineService, OmniMenuStateSignal omniMenuStateSignal)
        {
            _logger = logger;
            _requestActiveMenuSignal = setActiveMenuSignal;
            _screens = screens;
            _chatButton = chatButton;
            _backButton = backButton;
            _chatMenuController = chatMenuController;
            _audioService = audioService;
            _navForwardAudioEvent = navForwardAudioEvent;
            _navBackAudioEvent = navBackAudioEvent;
            _navUpAudioEvent = navUpAudioEvent;
            _navDownAudioEvent = navDownAudioEvent;
            _armajetClientService = armajetClientService;
            _navigationToggleSignal = navigationToggleSignal;
            _menuStack = new List<ScreenStackData>();

            _startScreenContext = startScreenContext;

            _backButtonPressedSignal = backButtonPressedSignal;
            _coroutineService = coroutineService;

            _omniStateSignal = omniMenuStateSignal;

            // Missing dependencies are only logged, and construction carries on with that member
            // left null.
            if (menuChangeSignal != null)
            {
                _menuChangedSignal = menuChangeSignal;
            }
            else
            {
                _logger.LogError("MenuChangeSignal is null!");
            }

            if (_requestActiveMenuSignal != null)
            {
                // Every request fired on this signal, including the start screen fired from
                // LateInitialize, arrives at DisplayScreen.
                _requestActiveMenuSignal.Register(DisplayScreen);
            }
            else
            {
                _logger.LogError("MenusController SetActiveMenuSignal is null!");
            }

            if (_audioService == null)
            {
                _logger.LogError("MenusController's AudioService is null");
            }

            if (_chatButton != null)
            {
                _chatButton.onClick.AddListener(OnChatButtonPressed);
            }
            else
            {
                _logger.LogError("Chat button reference not set!");
            }

            if (_chatMenuController == null)
            {
                _logger.LogError("Chat menu controller reference is invalid!");
            }
            
            if(_navigationToggleSignal == null)
            {
                _logger.LogError("_navigationToggleSignal is null!");
            }
            
            if(_backButtonPressedSignal != null)
            {
                _backButtonPressedSignal.Register(OnBackButtonPressed);
            }
            else
            {
                _logger.LogError($"{nameof(_backButtonPressedSignal)} is null");
            }
            
            
            if(_omniStateSignal != null)
            {
                _omniStateSignal.Register(OnOmniMenuStateChanged);
            }
            
            _orderedScreenCollection = new[]
            {
                ScreenId.Home, ScreenId.Armory, ScreenId.Store, ScreenId.Profile, ScreenId.Clan, ScreenId.Settings
            };
        }

        /// <summary>
        /// Runs after injection, so the property-injected signals exist here. It registers them and
        /// then shows the start screen.
        /// </summary>
        public void LateInitialize()
        {
            GameplayStartRequested?.Register(OnGameplayStartRequested);
            MatchmakingJoinedSignal?.Register(OnMatchmakingJoined);
            KeyBindPromptActive.Register(OnKeyBindPromptActivated);
            RequestingGameFailedSignal?.Register(OnRequestingGameFailed);
            if (_startScreenContext != null)
            {
                // Deactivate all screens for now so that if the initial is say, not home, we don't have to transition out of home.
                for (int i = 0; i < _screens.Count; i++)
                {
                    if (_screens[i] != null && _screens[i].Id != _startScreenContext.Screen)
                    {
                        _screens[i].ActivatePanel(false);
                    }
                }
                
                // A Push onto the empty stack makes the start screen the root; the request goes
                // through DisplayScreen like any other.
                _requestActiveMenuSignal.Fire(ScreenTransitionType.Push, _startScreenContext.Screen);
            }
        }

        /// <summary>
        /// A failed game request undoes OnMatchmakingJoined, so keyboard tab stops skipping the
        /// Store unless the client is connected.
        /// </summary>
        private void OnRequestingGameFailed(string error)
        {
            _matchMakingJoined = false;
        }

        private void OnKeyBindPromptActivated(bool isKeybindInProgress)
        {
            if (isKeybindInProgress)
            {
                _isKeybindInProgress = true;
            }
            else
            {
                // Clearing waits until the end of the frame, so Tick and any other reader later in
                // the same frame still see the prompt as active.
                _coroutineService.StartCoroutine(DelayKeybindInactiveState());
            }
        }


        /// <summary>
        /// Removes the registrations made in the constructor and LateInitialize and drops the
        /// references; nothing in this class registers them again.
        /// </summary>
        public void Dispose()
        {
            if (_requestActiveMenuSignal != null)
            {
                _requestActiveMenuSignal.UnRegister(DisplayScreen);
            }

            if (_chatButton != null)
            {
                _chatButton.onClick.RemoveListener(OnChatButtonPressed);
            }

            if (_backButtonPressedSignal != null)
            {
                _backButtonPressedSignal.UnRegister(OnBackButtonPressed);
            }

            if(_omniStateSignal != null)
            {
                _omniStateSignal.UnRegister(OnOmniMenuStateChanged);
            }
            
            GameplayStartRequested?.UnRegister(OnGameplayStartRequested);
            MatchmakingJoinedSignal?.UnRegister(OnMatchmakingJoined);
            RequestingGameFailedSignal?.UnRegister(OnRequestingGameFailed);
            _requestActiveMenuSignal = null;
            _audioService = null;
            _chatButton = null;
            _backButton = null;
            _chatMenuController = null;
            _navigationToggleSignal = null;
            _backButtonPressedSignal = null;
            _omniStateSignal = null;
            GameplayStartRequested = null;
            MatchmakingJoinedSignal = null;
        }
        
        /// <summary>
        /// Entry point for every screen request. While a tutorial step sets a positive
        /// MenuTransitionDelay and the target is one of the six listed screens, the tutorial popups
        /// are cleared at once and the switch is deferred. Every other request is handled
        /// immediately.
        /// </summary>
        private void DisplayScreen(ScreenTransitionType transition, ScreenId requestedScreen, bool animate, object context)
        {
            if (FTUEService.Instance.IsActive && FTUEService.Instance.CurrentStep.MenuTransitionDelay > 0f)
            {
                if(requestedScreen == ScreenId.BountyBoxOpen || requestedScreen == ScreenId.Armory 
                                                             || requestedScreen == ScreenId.BlueprintComplete 
                                                             || requestedScreen == ScreenId.ArmoryWeaponList
                                                             || requestedScreen == ScreenId.Back
                                                             || requestedScreen == ScreenId.Home)
                {
                    FTUEService.Instance.ClearPopups();
                    _coroutineService.StartCoroutine(DisplayScreenRoutine(transition, requestedScreen, animate, context));
                    return;
                }
            }
            HandleDisplayScreen(transition, requestedScreen, animate, context);
        }
        
        private IEnumerator DisplayScreenRoutine(ScreenTransitionType transition, ScreenId requestedScreen, bool animate, object context)
        {
            // Example: a delay of 0.5 shows the requested screen half a second after the request.
            yield return new WaitForSeconds(FTUEService.Instance.CurrentStep.MenuTransitionDelay);
            HandleDisplayScreen(transition, requestedScreen, animate, context);
        }

        /// <summary>
        /// Resolves and shows one screen request. Order matters: the target, swipe direction and
        /// chat button are worked out before UpdateStack changes the stack, while the back button
        /// and the StackCount in MenuChangeData use the stack after the change.
        /// </summary>
        private void HandleDisplayScreen(ScreenTransitionType transition, ScreenId requestedScreen, bool animate, object context)
        {
            ///if we are trying to pop, make sure we are not trying to push a new menu id
            if (requestedScreen == ScreenId.Back && transition != ScreenTransitionType.Pop)
            {
                _logger.LogError("You cannot specify back as the screen for transition type: " + transition);
                return;
            }

            // requestedScreen stays unchanged for UpdateStack, which needs Back in order to only
            // pop; this variable holds the screen that is actually shown.
            ScreenId targetScreenIdOnceTransition = requestedScreen;

            if (requestedScreen == ScreenId.Back)
            {
                ///if for some reason we get an inherit here, that means back was called from a menu without a previous menu.
                ///this should never happen, but might due to animation timing.
                if (_menuStack.Count > 1)
                {
                    // Example: stack [Home, Armory, ArmoryWeaponList] with Back resolves to Armory
                    // and its saved context; the pop itself happens later in UpdateStack.
                    ScreenStackData previous = _menuStack[_menuStack.Count - 2];
                    targetScreenIdOnceTransition = previous.ScreenID;
                    context = previous.Context;
                }
                else
                {
                    _logger.LogError("Trying to pop the root menu, this is not allowed");
                    return;
                }
            }

            if (targetScreenIdOnceTransition == ScreenId.Lobby)
            {
                _inLobby = true;
                _chatMenuController.AllowChat = true;
            }

            ///when inLobby and target is Home, this is a special case where we need to show Lobby instead of Home.
            if (_inLobby && targetScreenIdOnceTransition == ScreenId.Home)
            {
                targetScreenIdOnceTransition = ScreenId.Lobby;
            }

            // Null when no MenuView has this id; the lines below read ShowPlayerAvatar and
            // HideNavigation from it, so the target has to be in the screens list.
            MenuView targetScreen = GetMenuById(targetScreenIdOnceTransition);
            if (targetScreen != null && _navigationToggleSignal != null)
            {
                _navigationToggleSignal.Fire(targetScreen.HideNavigation == false);
            }

            // Without animation the new screen appears in place and no navigation sound plays.
            ScreenPlacement swipeDirection = ScreenPlacement.InView;
            if (animate)
            {
                ///Handle the special case for Scroll
                ///when requesting a scroll, we should notice "scroll back" (scrolling the same screen twice without visiting anything else in between).
                ///we then play the scroll animation in the direction of the screen back button, automatically replacing the Scroll transition with an equal Pop.
                ///the reason we do it like this, is because we need the stack in the correct state when the transition happens.
                ///(popping the stack at the end instead would cause to screen's back button to go to wrong location in the stack).
                var tt = transition;
                // Example: with stack [Armory, ArmoryWeaponList], a Scroll to Armory becomes a Pop
                // here, so it slides from the left with the back sound; UpdateStack still receives
                // Scroll and leaves [Armory].
                if (tt == ScreenTransitionType.Scroll && _menuStack.Count > 0)
                {
                    if (_menuStack[0].ScreenID == targetScreenIdOnceTransition)
                    {
                        tt = ScreenTransitionType.Pop;
                    }
                }

                // Requesting the screen already shown never slides, whatever the transition.
                if (_currentScreen == targetScreenIdOnceTransition)
                {
                    swipeDirection = ScreenPlacement.InView;
                }
                else if (tt == ScreenTransitionType.Scroll)
                {
                    // The vertical offsets of the root and the target decide the slide. Example:
                    // root offset 0 and target 2 give Below and the down sound; equal offsets give
                    // InView with no sound.
                    ScreenId rootId = _menuStack[0].ScreenID;
                    MenuView rootScreen = GetMenuById(rootId);
                    if (rootScreen != null)
                    {
                        var rootOffset = rootScreen.VerticalOffset;
                        if (rootOffset == targetScreen.VerticalOffset)
                        {
                            swipeDirection = ScreenPlacement.InView; ///the screens are horizontally scrollable and do not affect the vertical scroll position
                        }
                        else if (rootOffset < targetScreen.VerticalOffset)
                        {
                            swipeDirection = ScreenPlacement.Below;
                            _audioService.Play(_navDownAudioEvent);
                        }
                        else
                        {
                            swipeDirection = ScreenPlacement.Above;
                            _audioService.Play(_navUpAudioEvent);
                        }
                    }
                    else
                    {
                        _logger.LogError("Could not find root menu by its id:" + rootId);
                    }
                }
                else if (tt == ScreenTransitionType.Push)
                {
                    // A Push slides in from the right and a Pop from the left, each with its own
                    // sound.
                    swipeDirection = ScreenPlacement.Right;
                    _audioService.Play(_navForwardAudioEvent);
                }
                else if (tt == ScreenTransitionType.Pop)
                {
                    swipeDirection = ScreenPlacement.Left;
                    _audioService.Play(_navBackAudioEvent);
                }
                else
                {
                    swipeDirection = ScreenPlacement.InView;
                    _logger.LogError("Unsupported screen transition");
                }
            }

            // Chat is only offered on Lobby while the client service is connected.
            if (_chatButton != null)
            {
                _chatButton.gameObject.SetActive(targetScreenIdOnceTransition == ScreenId.Lobby && _armajetClientService.Connected);
            }

            // Stack size before the change, used below to detect a repeated request for a lone
            // root screen.
            int oldStackCount = _menuStack.Count;
            UpdateStack(requestedScreen, context, transition);

            MenuChangeData MenuChangeData = new MenuChangeData()
            {
                OldScreen = _currentScreen,
                NewScreen = targetScreenIdOnceTransition,
                FromPlacement = swipeDirection,
                Animate = animate,
                ///Context should be the context that matches the menu!
                Context = context,
                ShowPlayerAvatar = targetScreen.ShowPlayerAvatar,
                StackCount = _menuStack.Count
            };

            // Changed only after OldScreen was captured, so listeners get both the previous and
            // the new screen.
            _currentScreen = targetScreenIdOnceTransition;
            // Runs after UpdateStack, so the back button sees the new stack depth.
            UpdateBackButton(targetScreen.HideNavigation);

            if (_chatButton != null)
            {
                _chatButton.gameObject.SetActive(targetScreenIdOnceTransition == ScreenId.Lobby && _armajetClientService.Connected);
            }

            MenuView oldMenu = null;

            // Back is never a real view, so no old menu is looked up for it.
            if (MenuChangeData.OldScreen != ScreenId.Back)
            {
                oldMenu = GetMenuById(MenuChangeData.OldScreen);
            }

            // The transitions are skipped only when the same view is requested again, it was the
            // only stack entry, and no context is given, e.g. a Scroll from Home to Home. The
            // menu-changed signal still fires in every case that reaches this point.
            if(oldMenu != targetScreen || oldStackCount != 1 || context != null)
            {
                if(oldMenu != null)
                {
                    oldMenu.TransitionOut(MenuChangeData);
                }
    
                if(targetScreen != null)
                {
                    targetScreen.TransitionIn(MenuChangeData);
                }
            }

            _menuChangedSignal.Fire(MenuChangeData);
        }

        /// <summary>
        /// Applies a transition to the stack. Push appends. Pop removes the top and, unless the
        /// request was Back, puts the new screen in its place; on an empty stack it removes
        /// nothing. Scroll drops the history and makes the new screen the only entry. Example:
        /// [Home, Armory] with Pop to Store becomes [Home, Store], and with Scroll to Store it
        /// becomes [Store]. The stored id is the requested one, so a Home request shown as Lobby is
        /// recorded as Home.
        /// </summary>
        private void UpdateStack(ScreenId newScreen, object menuContext, ScreenTransitionType transition)
        {
            switch (transition)
            {
                case ScreenTransitionType.Push:
                    _menuStack.Add(new ScreenStackData() { ScreenID = newScreen, Context = menuContext });
                    break;
                case ScreenTransitionType.Pop:
                    if (_menuStack.Count > 0)
                    {
                        _menuStack.RemoveAt(_menuStack.Count - 1);
                    }
                    if (newScreen != ScreenId.Back)
                    {
                        _menuStack.Add(new ScreenStackData() { ScreenID = newScreen, Context = menuContext });
                    }
                    break;
                case ScreenTransitionType.Scroll:
                    _menuStack.Clear();
                    _menuStack.Add(new ScreenStackData() { ScreenID = newScreen, Context = menuContext });
                    break;
                default:
                    _logger.LogError("Unsupported ScreenTransitionType: " + transition);
                    break;
            }
        }

        /// <summary>
        /// The back button shows only when there is an entry to return to, the target shows
        /// navigation, and the current screen is not Lobby.
        /// </summary>
        private void UpdateBackButton(bool hideNavigation)
        {
            if (_backButton != null)
            {
                bool canPop = _menuStack.Count > 1;
                _backButton.SetActive(hideNavigation == false && canPop && _currentScreen != ScreenId.Lobby);
            }
        }

        /// <summary>
        /// Linear search that returns the first non-null view whose Id matches, or null when none
        /// matches or the list is empty.
        /// </summary>
        private MenuView GetMenuById(ScreenId id)
        {
            MenuView retMenu = null;

            if (_screens != null && _screens.Count > 0)
            {
                for (int i = 0; i < _screens.Count; i++)
                {
                    MenuView mn = _screens[i];

                    if (mn != null && mn.Id == id)
                    {
                        retMenu = mn;
                        break;
                    }
                }
            }

            return retMenu;
        }

        private void HandleQuitDialogBox()
        {
            System.Diagnostics.Process thisProc = System.Diagnostics.Process.GetCurrentProcess();
            thisProc.Kill();
            return;
        }

        /// <summary>
        /// Chat opens only from Lobby, which matches the button being hidden on other screens.
        /// </summary>
        private void OnChatButtonPressed()
        {
            if (_currentScreen != ScreenId.Lobby)
            {
                return;
            }

            _chatMenuController.Display(true);
        }

        /// <summary>
        /// The press is forwarded to the current view, which decides what going back means; this
        /// method does not change the stack itself.
        /// </summary>
        private void OnBackButtonPressed()
        {
            if (_currentScreen != ScreenId.Back)
            {
                MenuView menu = GetMenuById(_currentScreen);
                if (menu != null)
                {
                    menu.OnBackButtonPressed();
                }
                else
                {
                    _logger.LogError("Screen could not be found: " + _currentScreen);
                }
            }
        }

        /// <summary>
        /// Returns the position of a screen in the fixed root order, or -1 when it is not a root
        /// screen. Lobby counts as Home, so it gets index 0.
        /// </summary>
        private int GetIndexOfScreenInOrderedList(ScreenId targetScreenId)
        {
            int targetScreenIndex = -1;
            for (int screenIndex = 0; screenIndex < _orderedScreenCollection.Length; screenIndex++)
            {
                ScreenId screenInOrderedScreenCollection = _orderedScreenCollection[screenIndex];
                // Handles the case where screen will actually be Lobby but the target screen is Home
                // This can happen when leaving the armory menu while in lobby
                if (screenInOrderedScreenCollection == ScreenId.Home && targetScreenId == ScreenId.Lobby)
                {
                    targetScreenIndex = screenIndex;
                    break;
                }

                if (targetScreenId == screenInOrderedScreenCollection)
                {
                    targetScreenIndex = screenIndex;
                    break;
                }
            }

            return targetScreenIndex;
        }

        /// <summary>
        /// Keyboard tab cycling works only on a root screen, that is, when the stack holds exactly
        /// one entry.
        /// </summary>
        private bool IsRootMenuKeyboardNavigationAllowed()
        {
            return _menuStack.Count == 1;
        }

        /// <summary>
        /// Moves to the next root screen with a Scroll and wraps from the last back to the first.
        /// Example: on Armory (1) the next is Store (2), but if the client is connected or
        /// matchmaking was joined, Store is passed over for Profile (3). A screen outside the order
        /// gives -1, so tab lands on Home.
        /// </summary>
        private void OnKeyboardTabButtonPressed()
        {
            if (IsRootMenuKeyboardNavigationAllowed())
            {
                _currentScreenIndex = GetIndexOfScreenInOrderedList(_currentScreen);
                _currentScreenIndex += 1;
                if (_currentScreenIndex >= _orderedScreenCollection.Length)
                {
                    _currentScreenIndex = 0;
                }

                // Skip the Store screen if the player is in lobby or matchmking was joined
                // The store should not be accessible in these cases
                var screenToTransitionTo = _orderedScreenCollection[_currentScreenIndex];
                if ((_armajetClientService.Connected || _matchMakingJoined) && screenToTransitionTo == ScreenId.Store)
                {
                    _currentScreenIndex++;
                    screenToTransitionTo = _orderedScreenCollection[_currentScreenIndex];
                }

                DisplayScreen(ScreenTransitionType.Scroll, screenToTransitionTo, true, null);
            }
        }

        /// <summary>
        /// Moves one root screen back with a Scroll and stops at Home instead of wrapping. Unlike
        /// tab, it does not check the stack depth or skip the Store. Example: on Store (2) it goes
        /// to Armory (1); on Home, or on a screen outside the order (-1 becomes -2), it goes to
        /// Home.
        /// </summary>
        private void OnKeyboardEscButtonPressed()
        {
            _currentScreenIndex = GetIndexOfScreenInOrderedList(_currentScreen);
            _currentScreenIndex -= 1;
            if (_currentScreenIndex <= 0)
            {
                _currentScreenIndex = 0;
            }

            DisplayScreen(ScreenTransitionType.Scroll, _orderedScreenCollection[_currentScreenIndex], true, null);
        }

        
        public void Tick()
        {
            if (_currentScreen == ScreenId.EndRoundRewards || _isKeybindInProgress)
            {
                return;
            }
        }


        /// <summary>
        /// The omni menu counts as open as soon as opening is requested, not only once it has
        /// opened.
        /// </summary>
        private void OnOmniMenuStateChanged(OmniMenuState state)
        {
            _omniMenuOpen = state == Source.Game.UI.OmniMenu.OmniMenuState.Opened || state == Source.Game.UI.OmniMenu.OmniMenuState.OpenRequested;
        }

        private void OnGameplayStartRequested()
        {
            _gameplayStartRequested = true;
        }

        /// <summary>
        /// Cleared again only by OnRequestingGameFailed; while it is set, keyboard tab skips the
        /// Store.
        /// </summary>
        private void OnMatchmakingJoined()
        {
            _matchMakingJoined = true;
        }
        
        private IEnumerator DelayKeybindInactiveState()
        {
            yield return new WaitForEndOfFrame();
            _isKeybindInProgress = false;
        }

        /// <summary>
        /// Value-type history entry. The id is the requested screen, and the context is handed back
        /// when Back returns to this entry.
        /// </summary>
        private struct ScreenStackData
        {
            public ScreenId ScreenID;
            public object Context;
        }
    }
}
