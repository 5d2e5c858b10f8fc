/*
 * Builds the gameplay options page from the stored user settings and writes each later change back
 * into the shared GameplaySettingsData. Initialize must run first. It rebuilds the resolution list
 * from the screen, clamps the stored indices, and wires each IteratingListView to a listener that
 * starts at the stored value. Each toggle listener stores its value and plays the select sound,
 * and all of them except vsync also fire a signal, some only outside the menus scene. Resolution
 * picks are held as a pending index that only the Apply button commits, applies to the screen and
 * saves. Dispose unhooks the resolution controls.
 */
using System;
using System.Collections.Generic;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.Audio;
using Source.Core.GenericSignals;
using Source.Core.Scenes;
using Source.Core.Util;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Game.Objects;
using Source.Game.Objects.Pawns.View;
using Source.Game.UI.Chat;
using Source.Game.UI.Gameplay.DamageNumbers;
using Source.Game.UI.Gameplay.HUD;
using Source.Game.UI.Menus.CustomGames;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Settings
{
    internal sealed class GameplaySettingsOptionsView : SYBEVANBehaviour, IInitialize, IDisposable
    {
        /// <summary>
        /// Toggle lists use ToggleValues, so index 1 ("ON") means true and index 0 ("OFF") means
        /// false; listeners compare the chosen index against OnValue.
        /// </summary>
        private const int OnValue = 1;
        private const int OffValue = 0;

        /// <summary>
        /// Setter-only injected properties copy into private fields; the DelayInject ones that are
        /// not forwarded, and the forwarded ones here, are read with ?. in the listeners so a
        /// missing signal or audio service is simply skipped.
        /// </summary>
        [Inject] private UserSettingsData UserSettingsData { set => _userSettings = value; }
        [DelayInject] private ShowAliasSignal ShowAliasSignal { set => _showAliasSignal = value; }
        [DelayInject] private ShowDamageNumberSignal ShowDamageNumberSignal { set => _showDamageNumberSignal = value; }
        [DelayInject] private ShowHUDSignal ShowHUDSignal { set => _showHUDSignal = value; }
        [DelayInject] private ShowHealthBarsSignal ShowHealthBarsSignal { get; set; }
        [DelayInject] private ShowGoreSignal ShowGoreSignal { set => _showGoreSignal = value; }
        [Inject] private ResolutionChangedSignal ResolutionChangedSignal { set => _resolutionChangedSignal = value; }
        [Inject] private FrameRateChangedSignal FrameRateChangedSignal { set => _frameRateChangedSignal = value; }
        [Inject] private ShowPlayerChatMessageSignal ShowPlayerChatMessageSignal { set => _showPlayerChatMessageSignal = value; }
        [DelayInject] private IAudioService AudioService { get; set; }
        [Inject] private SaveUserSettingsSignal SaveUserSettingsSignal { set => _saveUserSettingsSignal = value; }
        [Inject] private MouseCursor MouseCursor { get; set; }

        [SerializeField] private IteratingListView _playerNames;
        [SerializeField] private IteratingListView _damageNumbers;
        [SerializeField] private IteratingListView _showHUD;
        [SerializeField] private IteratingListView _showHealthBars;
        [SerializeField] private IteratingListView _showGore;
        [SerializeField] private IteratingListView _showChat;
        [SerializeField] private IteratingListView _fullScreen;
        [SerializeField] private IteratingListView _fps;
        [SerializeField] private IteratingListView _vsync;
        [SerializeField] private AudioEvent _selectAudioEvent;

        [SerializeField] private TMP_Dropdown _resolutionDropdown;
        [SerializeField] private PressedButton _resolutionApply;
        [SerializeField] private ScrollRect _scrollRect;

        /// <summary>
        /// Shared settings object; every listener writes into its GameplaySettingsData, and Dispose
        /// clears the reference.
        /// </summary>
        private UserSettingsData _userSettings;
        /// <summary>
        /// True when the active scene is the menus scene; it gates the alias, damage number, HUD
        /// and gore signals.
        /// </summary>
        private bool _inMenus;

        private ShowAliasSignal _showAliasSignal;
        private ShowDamageNumberSignal _showDamageNumberSignal;
        private ShowHUDSignal _showHUDSignal;
        private ShowGoreSignal _showGoreSignal;
        private ResolutionChangedSignal _resolutionChangedSignal;
        private FrameRateChangedSignal _frameRateChangedSignal;
        private ShowPlayerChatMessageSignal _showPlayerChatMessageSignal;
        /// <summary>
        /// Dropdown index chosen but not yet applied; compared with the stored ResolutionIndex to
        /// decide whether Apply is enabled.
        /// </summary>
        private int _pendingResolutionIndex;
        private SaveUserSettingsSignal _saveUserSettingsSignal;

        private static readonly List<string> ToggleValues = new List<string>
        {
            "OFF",
            "ON"
        };

        /// <summary>
        /// Order follows Unity FullScreenMode values one to three, so list index equals mode minus
        /// one.
        /// </summary>
        private static readonly List<string> FullScreen = new List<string>()
        {
            "FullScreen Window",
            "Maximized Window",
            "Windowed"
        };

        /// <summary>
        /// Order must match GetFPSValueIndex; OnFPSChanged parses the text before the first space,
        /// and entries that do not parse become 999.
        /// </summary>
        private static List<string> DefaultFPSValues = new List<string>()
        {
            "30",
            "40",
            "50",
            "60 (DEFAULT)",
            "90",
            "120",
            "UNCAPPED"
        };

        public void Initialize()
        {
            Resolution[] allResolutions = Screen.resolutions;
            int resolutionCount = allResolutions.Length;

            // With no resolution list yet, default to the last screen resolution; this count still
            // includes entries filtered out below, so the clamp after the rebuild brings it into
            // range.
            if (_userSettings.GameplaySettingsData.Resolutions == null)
            {
                _userSettings.GameplaySettingsData.ResolutionIndex = resolutionCount - 1;
            }

            // Filter out all resolutions that have a refresh rate of 0
            List<Resolution> validResolutions = new List<Resolution>();
            for (int i = 0; i < allResolutions.Length; i++)
            {
                Resolution resolution = allResolutions[i];
                if (resolution.refreshRate == 0)
                {
                    continue;
                }
                validResolutions.Add(resolution);
            }

            int validResolutionCount = validResolutions.Count;
            // The list is rebuilt on every Initialize, so ResolutionIndex refers to this filtered
            // array, not to Screen.resolutions.
            _userSettings.GameplaySettingsData.Resolutions = new ResolutionData[validResolutionCount];

            List<string> resolutionValues = new List<string>();

            for (int i = 0; i < validResolutionCount; i++)
            {
                Resolution targetResolution = validResolutions[i];
                ResolutionData resolutionData = new ResolutionData(targetResolution);
                _userSettings.GameplaySettingsData.Resolutions[i] = resolutionData;
                resolutionValues.Add(resolutionData.ToString());
            }

            // Add a dummy entry to allow any resolution to be shown
            resolutionValues.Add(string.Empty);

            // Example: 10 screen resolutions, two with refresh rate 0, first run: index 9 becomes
            // 7, the last valid entry.
            if (_userSettings.GameplaySettingsData.ResolutionIndex >= validResolutionCount)
            {
                _userSettings.GameplaySettingsData.ResolutionIndex = validResolutionCount - 1;
            }

            GameplaySettingsData data = _userSettings.GameplaySettingsData;
            // Stored mode to list index: Windowed (3) gives 2, FullScreenWindow (1) gives 0,
            // ExclusiveFullScreen (0) gives -1 and is clamped to 0.
            int fullScreenValue = (int)data.FullScreenMode - 1;
            fullScreenValue = Mathf.Clamp(fullScreenValue, 0, 2);

            _inMenus = SceneManager.GetActiveScene().name == SceneNames.Menus;

            _playerNames.Init(OnPlayerNamesChanged, data.PlayerNames ? OnValue : OffValue, ToggleValues);
            _damageNumbers.Init(OnDamageNumbersChanged, data.DamageNumbers ? OnValue : OffValue, ToggleValues);
            _showHUD.Init(OnShowHUDChanged, data.ShowHUD ? OnValue : OffValue, ToggleValues);
            _showHealthBars.Init(OnShowHealthBars, data.ShowHealthBars ? OnValue : OffValue, ToggleValues);
            _showGore.Init(OnShowGoreChanged, data.ShowGore ? OnValue : OffValue, ToggleValues);
            _vsync.Init(OnVSync, data.VSync ? OnValue : OffValue, ToggleValues);
            // Maps the stored frame rate back to its position in DefaultFPSValues.
            int fpsIndex = GetFPSValueIndex();
            _fps.Init(OnFPSChanged, fpsIndex, DefaultFPSValues);

            // Hide resolution settings when not on PC
            if (PlatformUtility.GetAuthenticationPlatform() == AuthenticationType.Valorant)
            {
                _fullScreen.Init(OnFullScreenChanged, fullScreenValue, FullScreen);
                _resolutionDropdown.AddOptions(resolutionValues);
                // Pending starts equal to the stored index, so Apply starts disabled and only
                // enables after a different pick.
                _pendingResolutionIndex = _userSettings.GameplaySettingsData.ResolutionIndex;
                _resolutionDropdown.value = _userSettings.GameplaySettingsData.ResolutionIndex;
                _resolutionDropdown.onValueChanged.AddListener(OnResolutionChanged);

                _resolutionApply.interactable = false;
                // Apply commits the pending pick; leaving the button re-enables the scroll view
                // that Apply disables.
                _resolutionApply.ButtonPressed += OnResolutionApplyPressed;
                _resolutionApply.PointerExit += OnApplyButtonDeselected;
            }

            _showChat.Init(OnChatChanged, data.Chat ? OnValue : OffValue, ToggleValues);
        }

        public void Dispose()
        {
            // Removes the handlers attached in Initialize before the settings reference is
            // dropped.
            _resolutionDropdown.onValueChanged.RemoveListener(OnResolutionChanged);
            _resolutionApply.ButtonPressed -= OnResolutionApplyPressed;
            _resolutionApply.PointerExit -= OnApplyButtonDeselected;
            _userSettings = null;

            _showAliasSignal = null;
            _showDamageNumberSignal = null;
            _showHUDSignal = null;
            _showGoreSignal = null;
            _frameRateChangedSignal = null;
            _showPlayerChatMessageSignal = null;
        }

        /// <summary>
        /// Attempts to find a default values index for the target fps value.
        /// </summary>
        private int GetFPSValueIndex()
        {
            int index = 0; // If we can't find the target value default to zero aka 30 fps
            // Cases mirror the DefaultFPSValues order, and 999 is the value OnFPSChanged stores
            // for "UNCAPPED"; any other stored value is logged.
            switch (_userSettings.GameplaySettingsData.FPS)
            {
                case 30:
                    index = 0;
                    break;
                case 40:
                    index = 1;
                    break;
                case 50:
                    index = 2;
                    break;
                case 60:
                    index = 3;
                    break;
                case 90:
                    index = 4;
                    break;
                case 120:
                    index = 5;
                    break;
                case 999:
                    index = 6;
                    break;
                default:
                    _logger.LogError("Unable to find FPS for value: {0}", _userSettings.GameplaySettingsData.FPS);
                    break;
            }

            return index;
        }

        #region Listeners

        private void OnPlayerNamesChanged(int value)
        {
            _userSettings.GameplaySettingsData.PlayerNames = value == OnValue;
            // In the menus scene the value is only stored, not broadcast.
            if (!_inMenus)
            {
                _showAliasSignal?.Fire(_userSettings.GameplaySettingsData.PlayerNames);
            }

            AudioService?.Play(_selectAudioEvent);
        }

        private void OnDamageNumbersChanged(int value)
        {
            _userSettings.GameplaySettingsData.DamageNumbers = value == OnValue;
            if (!_inMenus)
            {
                _showDamageNumberSignal?.Fire(_userSettings.GameplaySettingsData.DamageNumbers);
            }

            AudioService?.Play(_selectAudioEvent);
        }

        private void OnShowHUDChanged(int value)
        {
            _userSettings.GameplaySettingsData.ShowHUD = value == OnValue;
            if (!_inMenus)
            {
                _showHUDSignal?.Fire(_userSettings.GameplaySettingsData.ShowHUD);
            }

            AudioService?.Play(_selectAudioEvent);
        }

        private void OnShowHealthBars(int value)
        {
            _userSettings.GameplaySettingsData.ShowHealthBars = value == OnValue;

            // Unlike the toggles above, health bars are broadcast in every scene.
            ShowHealthBarsSignal?.Fire(_userSettings.GameplaySettingsData.ShowHealthBars);
            AudioService?.Play(_selectAudioEvent);
        }

        private void OnShowGoreChanged(int value)
        {
            _userSettings.GameplaySettingsData.ShowGore = value == OnValue;
            if (!_inMenus)
            {
                _showGoreSignal?.Fire(_userSettings.GameplaySettingsData.ShowGore);
            }

            AudioService?.Play(_selectAudioEvent);
        }

        private void OnFullScreenChanged(int value)
        {
            // Add 1 to the value as the first option is no longer Default on PC
            FullScreenMode fullScreenMode = (FullScreenMode)value + 1;
            // Reselecting the current mode does nothing, not even the sound.
            if (fullScreenMode != _userSettings.GameplaySettingsData.FullScreenMode)
            {
                _userSettings.GameplaySettingsData.FullScreenMode = fullScreenMode;
                ResolutionData[] resolutionDatas = _userSettings.GameplaySettingsData.Resolutions;
                // Reapplies the committed ResolutionIndex, not a pending dropdown choice, with the
                // new mode.
                ResolutionData resolutionData = _userSettings.GameplaySettingsData.Resolutions[_userSettings.GameplaySettingsData.ResolutionIndex];
                Screen.SetResolution(resolutionData.Width, resolutionData.Height, _userSettings.GameplaySettingsData.FullScreenMode, resolutionData.RefreshRate);

                AudioService?.Play(_selectAudioEvent);
                MouseCursor.ResetMouseCursor();
            }
        }

        private void OnResolutionChanged(int value)
        {
            // Choosing the trailing empty entry leaves the pending index and Apply state unchanged;
            // choosing the stored index again makes it pending and disables Apply.
            if (value < _userSettings.GameplaySettingsData.Resolutions.Length)
            {
                _pendingResolutionIndex = value;
                _resolutionApply.interactable = _pendingResolutionIndex != _userSettings.GameplaySettingsData.ResolutionIndex;

                AudioService?.Play(_selectAudioEvent);
                MouseCursor.ResetMouseCursor();
            }
        }

        private void OnResolutionApplyPressed(PressedButton button)
        {
            // Does nothing if the pending choice already equals the stored index.
            if (_userSettings.GameplaySettingsData.ResolutionIndex != _pendingResolutionIndex)
            {
                _userSettings.GameplaySettingsData.ResolutionIndex = _pendingResolutionIndex;
                ResolutionData resolutionData = _userSettings.GameplaySettingsData.Resolutions[_userSettings.GameplaySettingsData.ResolutionIndex];
                Screen.SetResolution(resolutionData.Width, resolutionData.Height, _userSettings.GameplaySettingsData.FullScreenMode, resolutionData.RefreshRate);
                
                AudioService?.Play(_selectAudioEvent);

                // The scroll view stays disabled until the pointer leaves the Apply button and
                // OnApplyButtonDeselected runs.
                _scrollRect.enabled = false;
                _resolutionApply.interactable = false;

                // Persists the new resolution index right away.
                _saveUserSettingsSignal.Fire();
                MouseCursor.ResetMouseCursor();
            }
        }

        private void OnApplyButtonDeselected()
        {
            _scrollRect.enabled = true;
        }

        private void OnVSync(int value)
        {
            _userSettings.GameplaySettingsData.VSync = value == OnValue;
            // The toggle index doubles as the vSyncCount: OFF sets 0, ON sets 1, syncing to every
            // vertical blank.
            QualitySettings.vSyncCount = value;

            AudioService?.Play(_selectAudioEvent);
        }

        private void OnFPSChanged(int value)
        {
            string fpsValue = DefaultFPSValues[value];
            // Example: "60 (DEFAULT)" splits to "60" and stores 60; "UNCAPPED" fails to parse and
            // stores 999.
            string[] splitValues = fpsValue.Split(' ');

            int fpsResult = 0;
            if (int.TryParse(splitValues[0], out fpsResult) == false)
            {
                // Assume that all other inputs are unlimited fps
                fpsResult = 999;
            }

            _userSettings.GameplaySettingsData.FPS = fpsResult;
            // The new rate takes effect at once and is broadcast to listeners.
            Application.targetFrameRate = _userSettings.GameplaySettingsData.FPS;
            _frameRateChangedSignal.Fire(_userSettings.GameplaySettingsData.FPS);

            AudioService?.Play(_selectAudioEvent);
        }

        private void OnChatChanged(int value)
        {
            _userSettings.GameplaySettingsData.Chat = value == OnValue;
            // Chat is broadcast in every scene, not only outside the menus.
            _showPlayerChatMessageSignal.Fire(_userSettings.GameplaySettingsData.Chat);
            
            AudioService?.Play(_selectAudioEvent);
        }
        #endregion
    }
}
