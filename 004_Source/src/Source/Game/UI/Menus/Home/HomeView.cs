/*
 * Builds the home menu screen on top of MenuView. It shows the app version and picks a random
 * loadout index on Initialize. Each time the menu becomes active, it subscribes to scene loads and
 * asks the avatar showcase to load the player's avatar, skin, jet trail and primary weapon. The
 * landing animation and sound play only once, after the first load since the last takeoff. A scene
 * change from menus to gameplay plays the takeoff and rearms the landing. It also completes the
 * FTUE "go back to home" step, reports the news feed as its only child menu, and offers a quit
 * confirmation.
 */
using Source.Core;
using Source.Core.Audio;
using Source.Core.Caches;
using Source.Core.Overlays;
using Source.Core.Scenes;
using Source.Core.FTUE;
using Source.Core.WebServices;
using Source.Game.Data;
using Source.Game.Home;
using System;
using UnityEngine;
using UnityEngine.UI;
using SYBEVAN.DependencyInjection;
using SYBEVAN;
using TMPro;

namespace Source.Game.UI.Menus.Home
{
    public sealed class HomeView : MenuView
    {
        [SerializeField] private TextMeshProUGUI _versionText = null;
        [SerializeField] private ValorView _valorView = null;
        [SerializeField] private Button _quitGameButton = null;
        [SerializeField] private AudioEvent _quitButtonPressed = null;
        [SerializeField] private AudioEvent _characterLandingEvent = null;
        [SerializeField] private AudioEvent _characterTakeoffEvent = null;
        [SerializeField] private NewsFeedView _newsFeedView = null;

        /// <summary>
        /// When false, the next avatar-loaded callback plays the landing. It is set true after that
        /// callback and reset to false on takeoff and in OnDestroy.
        /// </summary>
        private bool _skipLandAnimation;
        private IPlayerCache _playerCache;
        private SYBEVANCoroutine _resetCoroutine;
        private AvatarVisualData _avatarVisualData;
        private WaitForSeconds _waitDuration;
        private System.Random _random;

        [Inject]
        public IPlayerCache Player { set => _playerCache = value; }
        [Inject]
        public IMessageBox MessageBox { get; set; }
        [Inject]
        private IAudioService AudioService { get; set; }
        [Inject]
        private ISceneLoader SceneLoader { get; set; }
        [Inject]
        private LastMenuLoadout LastMenuLoadout { get; set; }
        [Inject]
        private FTUEService FTUEService { get; set; } = null;

        protected override void Awake()
        {
            base.Awake();
            _random = new System.Random();
        }

        public override void Initialize()
        {
            // Application.version is shown as-is.
            _versionText.text = Application.version;
            base.Initialize();
            // Next(0, 3) yields 0, 1 or 2. SetAvatar uses this as the loadout index when FTUE is
            // not active.
            LastMenuLoadout.Index = _random.Next(0, 3);

        }

        protected sealed override void OnDestroy()
        {
            base.OnDestroy();
            if (SceneLoader != null)
            {
                // Unsubscribes the handler added in OnMenuActive; at most one subscription is
                // held at a time.
                SceneLoader.SceneLoaded -= OnSceneLoaded;
            }
            _skipLandAnimation = false;
            _playerCache = null;
        }

        private void SetAvatar()
        {
            // Stays 0 when the profile has no loadouts.
            int primaryID = 0;
            int jetTrailID = _playerCache.UserData.Profile.JetID;
            int avatarSkinID = _playerCache.UserData.Profile.AvatarSkinID;

            // During FTUE the first loadout is always shown, ignoring the random index.
            if (FTUEService?.IsActive == true)
            {
                primaryID = _playerCache.UserData.Loadouts[0].PrimaryID;
            }
            else if (_playerCache.UserData.Loadouts != null && _playerCache.UserData.Loadouts.Length > 0)
            {
                primaryID = _playerCache.UserData.Loadouts[LastMenuLoadout.Index].PrimaryID;
            }

            // OnAvatarLoaded decides whether to land once loading finishes.
            AvatarShowcase.SetAvatarAndWeapon(_playerCache.UserData.Profile.AvatarID, avatarSkinID, primaryID, jetTrailID, OnAvatarLoaded);
        }

        private void OnAvatarLoaded()
        {
            // Repeated returns to home while staying in the menus reload the avatar without
            // landing again. Only after a takeoff does the next load land.
            if (!_skipLandAnimation)
            {
                AvatarShowcase.Land();
                AudioService.Play(_characterLandingEvent);
            }
            _skipLandAnimation = true;
        }

        public override bool IsAnyChildMenuOpen()
        {
            // Only the news feed counts as a child menu, and only when it is visible.
            return _newsFeedView != null && _newsFeedView.Visible;
        }

        public override void ToggleChildMenus(bool enabled)
        {
            // Null-conditional, so an unassigned news feed is skipped.
            _newsFeedView?.Display(enabled);
        }

        private void OnSceneLoaded(string oldScene, string newScene)
        {
            // Only the menus-to-gameplay transition triggers takeoff. Other scene pairs are
            // ignored.
            if (oldScene == SceneNames.Menus && newScene == SceneNames.Gameplay)
            {
                AvatarShowcase.Takeoff();
                AudioService.Play(_characterTakeoffEvent);
                // Rearms the landing for when the player comes back to the home menu.
                _skipLandAnimation = false;
            }
        }

        protected sealed override void OnMenuTransitionIn(object menuContext)
        {
            base.OnMenuTransitionIn(menuContext);
            AvatarShowcase.AnimateHomePose();

            // The step completes only when FTUE is active and the current step is the go-back-home
            // step.
            if (FTUEService?.IsActive == true && FTUEService.CurrentStepIndex == FTUEStepIndex.GoBackToHomeScreenStep)
            {
                FTUEService.CompleteStep();
            }
        }

        protected sealed override void OnMenuActive()
        {
            base.OnMenuActive();
            // Subscribed on every activation; any earlier subscription is removed first so
            // repeated activations keep a single handler.
            SceneLoader.SceneLoaded -= OnSceneLoaded;
            SceneLoader.SceneLoaded += OnSceneLoaded;
            SetAvatar();

            if (_valorView != null)
            {
                _valorView.Refresh();
            }
        }

        protected sealed override void OnMenuDeactivated()
        {
            // Clears the 3D elements registered for this menu when it deactivates.
            UnregisterAll3dElements();
        }

        private void OnQuitGameButton()
        {
            AudioService.Play(_quitButtonPressed);
            // Confirm kills the current process outright. Cancel passes null, so it just closes
            // the box.
            MessageBox.Show
            (
                "QUIT GAME",
                "Are you sure you want to quit the game?",
                MessageBoxType.ConfirmCancelX,
                "CONFIRM",
                "CANCEL",
                () => { System.Diagnostics.Process.GetCurrentProcess().Kill(); },
                null
            );
        }
    }
}
