/*
 * Drives a debug text label and a full-screen fade image. Scene loader events start the fades: a
 * load start fades the image from clear to black, and a completed scene change fades it from black
 * to clear, then disables it when the tween completes. Tick advances the injected colour tween
 * while it is delayed or playing and copies its value to the image. The label shows either the
 * player's alias and user ID, built when user data arrives, or the latest gameplay UI state from a
 * delay-injected signal. Initialize and DelayedInitialize subscribe, and OnDestroy unsubscribes
 * and stops the tween.
 */
using System;
using Source.Core.WebServices;
using Source.Game.UI.Gameplay;
using Source.Game.UI.Menus.Settings;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Tickers;
using Source.Core.FTUE;
using Source.Core.Scenes;
using Source.Core.Tweens;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Core.Debugging
{
    public sealed class Overlay : SYBEVANBehaviour, IInitialize, IDelayedInitialize, ITickable, IBaseTicker
    {
        [SerializeField] private TextMeshProUGUI _text;
        [SerializeField] private TextMeshProUGUI _versionNumber;
        [SerializeField] private Image _menuFade;
        [SerializeField] private float _homeFadeDelay = 0.5f;
        [SerializeField] private float _fadeToTime = 0.75f;
        [SerializeField] private EasingTypes _fadeToEase = EasingTypes.CubicOut;
        [SerializeField] private float _fadeFromTime = 0.75f;
        [SerializeField] private EasingTypes _fadeFromEase = EasingTypes.CubicOut;
        [SerializeField] private float _ftueGameplayIntroFadeDelay = 1.0f;
        [SerializeField] private float _ftueGameplayIntroFadeTime = 1.5f;

        /// <summary>
        /// Null until user data is received, so ShowAlias before then shows no alias.
        /// </summary>
        private string _aliasInfo;
        private GameplayUIState _currentUIState;
        /// <summary>
        /// Set by ShowGameplayUIState and cleared only by Hide. ShowAlias and ShowText leave it
        /// set, so a later state change replaces their text.
        /// </summary>
        private bool _showUIState = false;
        /// <summary>
        /// Cached delegate, so the same instance is added to and removed from Tween.Complete.
        /// </summary>
        private Action _fadeFromComplete;
        /// <summary>
        /// Guards only the scene-loader subscriptions; the UserDataReceived subscription above runs
        /// on every Initialize call.
        /// </summary>
        private bool _initialized;

        [Inject] private FTUEService FTUEService { get; set; }
        [Inject] public IClientAPIService ClientAPIService { get; set; }
        [Inject] public Caches.IPlayerCache PlayerCache { get; set; }
        [Inject] public ISceneLoader SceneLoader { get; set; }
        [Inject] public ITween<Color> Tween { get; set; }
        [Inject] private UserSettingsData UserSettingsData { get; set; }
        [DelayInject] public GameplayUIStateChangeSignal GameplayUIStateChangeSignal { get; set; }
        public float FadeToTime { get { return _fadeToTime; } }

        public void Initialize()
        {
            // Assigned before any fade can subscribe it.
            _fadeFromComplete = OnColorTweened;

            ClientAPIService.UserDataReceived += OnUserDataReceived;

            if (_text != null)
            {
                _text.enabled = false;
            }

            if (_versionNumber != null)
            {
                _versionNumber.gameObject.SetActive(true);
                _versionNumber.text = Application.version;
            }
            
            if (!_initialized)
            {
                _initialized = true;

                if (SceneLoader != null)
                {
                    SceneLoader.SceneLoaded += OnSceneLoadStarted;
                    SceneLoader.SceneChanged += OnSceneChanged;
                }
            }
        }

        public void DelayedInitialize()
        {
            if (GameplayUIStateChangeSignal != null)
            {
                GameplayUIStateChangeSignal.Event += OnGamePlayUIStateChanged;
            }
        }

        public void Tick()
        {
            // The tween advances only while delayed or playing; in any other state the image keeps
            // its current colour.
            if (Tween.State == TweenState.Delay || Tween.State == TweenState.Playing)
            {
                Tween.Update(true);
                _menuFade.color = Tween.Value;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            ClientAPIService.UserDataReceived -= OnUserDataReceived;
            if (GameplayUIStateChangeSignal != null)
            {
                GameplayUIStateChangeSignal.Event -= OnGamePlayUIStateChanged;
            }

            if (SceneLoader != null)
            {
                SceneLoader.SceneLoaded -= OnSceneLoadStarted;
                SceneLoader.SceneChanged -= OnSceneChanged;
            }

            if (Tween != null)
            {
                // Removes the cached completion handler before the tween is stopped, then releases
                // the references.
                Tween.Complete -= _fadeFromComplete;
                Tween.Stop();
            }
            
            ClientAPIService = null;
            GameplayUIStateChangeSignal = null;
            SceneLoader = null;
            Tween = null;
            UserSettingsData = null;
        }

        internal void ShowAlias()
        {
            _text.text = _aliasInfo;
            _text.enabled = true;
        }

        internal void ShowGameplayUIState()
        {
            _text.text = _currentUIState.ToString();
            _text.enabled = true;
            _showUIState = true;
        }

        internal void Hide()
        {
            _text.enabled = false;
            _showUIState = false;
        }

        public void ShowText(string text)
        {
            _text.text = text;
            _text.enabled = true;
        }

        public void FadeToBlack()
        {
            FadeTo(Color.black, _fadeToEase, _fadeToTime, 0);
        }

        /// <summary>
        /// Shows the start colour at once, then tweens to clear after the delay. The completion
        /// handler added here disables the image and unsubscribes itself.
        /// </summary>
        private void FadeFrom(Color color, EasingTypes easingType, float duration, float delay = 0)
        {
            _menuFade.enabled = true;
            _menuFade.color = color;
            Tween.Complete += _fadeFromComplete;
            Tween.Delay(delay, color, Color.clear, easingType, duration);
        }

        private void FadeTo(Color color, EasingTypes easingType, float duration, float delay = 0)
        {
            // During an FTUE step other than the first, a fade to the colour already fully shown
            // is skipped. Without this return, the image would jump to clear and darken again.
            if (FTUEService.IsActive && FTUEService.CurrentStepIndex != FTUEStepIndex.FirstStep && _menuFade.enabled && _menuFade.color == color)
            {
                return;
            }

            _menuFade.enabled = true;
            // Always starts from clear, whatever the image currently shows.
            _menuFade.color = Color.clear;
            Tween.Delay(delay, Color.clear, color, easingType, duration);
        }

        private void OnColorTweened()
        {
            Tween.Complete -= _fadeFromComplete;
            _menuFade.enabled = false;
        }

        private void OnGamePlayUIStateChanged(GameplayUIState state)
        {
            _currentUIState = state;
            if (_showUIState)
            {
                _text.text = _currentUIState.ToString();
            }
        }

        private void OnUserDataReceived()
        {
            if (PlayerCache.UserData != null)
            {
                // Produces text such as "Name UserID:123" for ShowAlias.
                _aliasInfo = $"{PlayerCache.UserData.Profile.Alias} UserID:{PlayerCache.UserData.Profile.UserID}";
            }
            else
            {
                LogError("User data is null!");
            }
        }

        private void OnSceneLoadStarted(string oldScene, string newScene)
        {
            // Going from Menus to Gameplay waits _homeFadeDelay (0.5 s by default) before
            // darkening; every other load fades immediately.
            if (oldScene == SceneNames.Menus && newScene == SceneNames.Gameplay)
            {
                FadeTo(Color.black, _fadeToEase, _fadeToTime, _homeFadeDelay);
            }
            else
            {
                FadeTo(Color.black, _fadeToEase, _fadeToTime, 0);
            }
        }

        private void OnSceneChanged(string oldScene, string newScene)
        {
            // Entering Gameplay straight from Boot with FTUE active uses the intro settings, by
            // default a 1 s delay and a 1.5 s fade, instead of an immediate 0.75 s fade.
            if (oldScene == SceneNames.Boot &&
                newScene == SceneNames.Gameplay &&
                FTUEService?.IsActive == true)
            {
                FadeFrom(Color.black, _fadeFromEase, _ftueGameplayIntroFadeTime, _ftueGameplayIntroFadeDelay);
            }
            else
            {
                FadeFrom(Color.black, _fadeFromEase, _fadeFromTime, 0);
            }
        }
    }
}
