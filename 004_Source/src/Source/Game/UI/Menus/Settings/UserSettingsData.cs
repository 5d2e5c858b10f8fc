/*
 * Holds the player's persisted settings and loads, migrates and saves them through the storage
 * service. The constructor gives every section a default and, in demo mode, first copies bundled
 * demo files into persistent storage. It then renames a legacy settings file to the
 * environment-specific name, reads the file and merges it through ReadFile, or writes the defaults
 * when the read fails. Finally it subscribes to the save signal, so OnSaveUserSettingsData writes
 * the whole object back; Save and Dispose call that same method. The small data classes below are
 * the sections of that file, each with its own defaults.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using SYBEVAN.Logging;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using SYBEVAN.DependencyInjection.Signals;
using Source.Core.StorageServices;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Game.InputDevices;
using Source.Game.UI.Menus.Settings;
using Source.Core.WebServices.Data;
using Source.Core.Settings;
using Source.Core.Util;

namespace Source.Game.UI.Menus.Settings
{
    [Serializable]
    public sealed class UserSettingsData : IDisposable
    {
        /// <summary>
        /// Older settings file name; the constructor renames it to SettingsFileName when the old
        /// file exists and the new one does not.
        /// </summary>
        private const string LegacyFileName = "UserSettings.dat";

        /// <summary>
        /// Zero is the FPS value that every new GameplaySettingsData starts with.
        /// </summary>
        public const int InvalidFPS = 0;

        /// <summary>
        /// Injected services are marked NonSerialized so they are kept out of the settings data
        /// written to and read from the file.
        /// </summary>
        [NonSerialized] private ISBMLog _logger;
        [NonSerialized] private IStorageService _storageService;
        [NonSerialized] private SaveUserSettingsSignal _saveUserSettingsSignal;
        [NonSerialized] private InputDeviceSettings _inputDeviceSettings;
        /// <summary>
        /// Built in the constructor from the build's environment target, so each environment reads
        /// and writes its own file, e.g. UserSettings_X.dat for a target X.
        /// </summary>
        [NonSerialized] private string SettingsFileName;
        [NonSerialized] private BuildSettings _buildSettings;

        #region "JSON Variables"

        /// <summary>
        /// The public properties below are the persisted sections; the constructor gives most of
        /// them a default, so a file missing a section still leaves a usable object.
        /// </summary>
        public AudioSettingsData AudioSettingsData { get; set; }
        public GameplaySettingsData GameplaySettingsData { get; set; }
        /// <summary>
        /// Gets no default, so it stays null until a file supplies one; ReadFile copies it even
        /// when the file holds null.
        /// </summary>
        public ProfileSettingsData LoggedInProfile { get; set; }
        public List<ProfileSettingsData> RememberedProfiles { get; set; }
        public ControlsSettingData ControllerSetttings { get; set; }
        public List<IndividualUserSettingsData> Users { get; set; }
        public GameplayData GameplayData { get; set; }
        public UserData LastLoggedUserData { get; set; }
        public bool OfflineMode { get; set; }

        #endregion //END "JSON Variables"

        /// <summary>
        /// Runs the load sequence in a fixed order: defaults, demo file copy, input-device
        /// defaults, legacy migration, read or write of the file, then the save subscription. A
        /// missing input-device, storage or save-signal service is logged and its step skipped, but
        /// logger and build settings are used unchecked and must be supplied.
        /// </summary>
        internal UserSettingsData(ISBMLog logger, IStorageService storageService, SaveUserSettingsSignal saveUserSettingsSignal, InputDeviceSettings inputDeviceSettings, BuildSettings buildSettings)
        {
            _logger = logger;
            _storageService = storageService;
            _saveUserSettingsSignal = saveUserSettingsSignal;
            _inputDeviceSettings = inputDeviceSettings;
            _buildSettings = buildSettings;

            // Reads _buildSettings before anything else, so a null build settings throws here
            // before any default is set.
            SettingsFileName = $"UserSettings_{_buildSettings.EnvironmentTarget}.dat";

            // Defaults come first so that ReadFile only has to replace the sections the file
            // actually holds.
            AudioSettingsData = new AudioSettingsData();
            GameplaySettingsData = new GameplaySettingsData();
            RememberedProfiles = new List<ProfileSettingsData>();
            ControllerSetttings = new ControlsSettingData();
            Users = new List<IndividualUserSettingsData>();
            LastLoggedUserData = new UserData();
            GameplayData = new GameplayData();

            // Demo builds seed persistent storage from the DemoMode folder in streaming assets,
            // and they do this before the storage steps below look for the settings file.
            if (_buildSettings.FeatureSettings.DemoMode)
            {
                string sourcePath = Application.streamingAssetsPath + "/DemoMode";
                string targetPath = Application.persistentDataPath;
                string[] sourceFolders = new [] {
                    "AppData",
                    "AppData/Arena",
                    "PlayerData"
                };
                string[] filesToCopy = new [] {
                    "AppData/Android",
                    "AppData/StaticData.dat",
                    "AppData/GameCache.data",
                    "AppData/Arena/Tutorial.dat",
                    "AppData/Arena/Temple.dat",
                    "AppData/Arena/Snowbase.dat",
                    "AppData/Arena/Moon.dat",
                    "AppData/Arena/Magma.dat",
                    "AppData/Arena/Jungle.dat",
                    "AppData/Arena/District.dat",
                    "AppData/Arena/Canyon.dat",
                    "PlayerData/UserSettings.dat",
                };

                _logger.Log("Copying {0} Demo files from {1} to {2}", filesToCopy.Count(), sourcePath, targetPath);

                // Target folders are created first so File.WriteAllBytes has a directory to write
                // into; CreateDirectory does nothing for a folder that already exists.
                foreach (string folder in sourceFolders)
                {
                    Directory.CreateDirectory(Path.Combine(targetPath, folder));
                }

                foreach (string file in filesToCopy)
                {
                    string from = Path.Combine(sourcePath, file);
                    string to = Path.Combine(targetPath, file);

                    // Files already in persistent storage are left alone, so copies from an
                    // earlier launch are kept.
                    if (!File.Exists(to))
                    {
                        // Each source is read through UnityWebRequest rather than File, because
                        // streaming-assets paths are not plain files on every platform.
                        var uwr = UnityWebRequest.Get(from);
                        UnityWebRequestAsyncOperation uwrOperation = uwr.SendWebRequest();

                        // Spins until the request completes, so the constructor blocks and each
                        // file is written before the next request starts.
                        while (!uwrOperation.isDone) { }

                        File.WriteAllBytes(to, uwr.downloadHandler.data);
                        uwr.Dispose();
                    }
                }

            }

            // Starts the desktop bindings from the injected defaults; ReadFile later replaces them
            // with the saved ones when the file has controller settings.
            if(_inputDeviceSettings != null) {
                ControllerSetttings.DesktopButtons = _inputDeviceSettings.DesktopButtons;
            } else {
                _logger.LogError("{0} was not injected!", nameof(_inputDeviceSettings));
            }

            if (_storageService != null)
            {
                // Migration runs only when the legacy file exists and the environment file does
                // not, so an existing environment file is never overwritten.
                if (_storageService.FileExist(LocationDirectory.PlayerDataDirectory, LegacyFileName) && !_storageService.FileExist(LocationDirectory.PlayerDataDirectory, SettingsFileName))
                {
                    // Migrate old legacy location files to the new locations
                    string oldFilePath = _storageService.GenerateFilePath(LocationDirectory.PlayerDataDirectory, LegacyFileName);
                    // The new path is the old path with the file name swapped, so the file stays
                    // in the same directory.
                    string newFilePath = oldFilePath.Replace(LegacyFileName, SettingsFileName);
                    File.Move(oldFilePath, newFilePath);
                }

                UserSettingsData fileSettings = null;
                // Deserializes into a separate instance; ReadFile merges its values into this
                // object instead of replacing it.
                StorageResponse response = _storageService.Read<UserSettingsData>(out fileSettings, LocationDirectory.PlayerDataDirectory, SettingsFileName);

                if (response.Code == StatusCode.Success)
                {
                    ReadFile(fileSettings);
                }
                else
                {
                    // When the read does not succeed, the defaults just built are written so that
                    // a file exists for later reads.
                    response = _storageService.Write(this, LocationDirectory.PlayerDataDirectory, SettingsFileName);

                    if (response.Code != StatusCode.Success)
                    {
                        _logger.LogError("Failed to write default settings to file! Response: {0}", response);
                    }
                }
            }
            else
            {
                _logger.LogError("{0} not found!", nameof(_storageService));
            }

            // Save new values on quit or app backgrounding
            if (_saveUserSettingsSignal != null)
            {
                // From here on, every raised save signal writes the current values; Dispose
                // removes this handler.
                _saveUserSettingsSignal.Event += OnSaveUserSettingsData;
            }
            else
            {
                _logger.LogError("{0} not found!", nameof(_saveUserSettingsSignal));
            }
        }

        /// <summary>
        /// Merges a loaded file into this instance section by section. Null sections keep the
        /// constructor defaults, older versions get the settings they lacked switched on, and demo
        /// mode overrides offline mode and gore.
        /// </summary>
        private void ReadFile(UserSettingsData fileSettings)
        {
            if (fileSettings.AudioSettingsData != null)
            {
                AudioSettingsData = fileSettings.AudioSettingsData;
            }

            if (fileSettings.GameplaySettingsData != null)
            {
                GameplaySettingsData = fileSettings.GameplaySettingsData;

                //Version 1 did not have these two settings. Make sure they're enabled
                if (GameplaySettingsData.GamePlaySettingsVersion < 2)
                {
                    // Every save sets GamePlaySettingsVersion to 2, so these two settings are
                    // forced on only for files saved before that.
                    GameplaySettingsData.Chat = true;
                    GameplaySettingsData.ShowHealthBars = true;
                }
            }

            if (fileSettings.RememberedProfiles != null)
            {
                RememberedProfiles = fileSettings.RememberedProfiles;
            }

            // Copied without a null check, so a file with no logged-in profile clears it.
            LoggedInProfile = fileSettings.LoggedInProfile;

            if (fileSettings.ControllerSetttings != null)
            {
                ControllerSetttings = fileSettings.ControllerSetttings;

                // fileSettings.ControllerSetttings is the object just assigned, so this change
                // sticks; Haptics is forced on for files below version 2.
                if(fileSettings.ControllerSetttings.Version < 2) {
                    fileSettings.ControllerSetttings.Haptics = true;
                }

                //handle any new values that have been added since cache date
                if (fileSettings.ControllerSetttings.DesktopButtons.FireSecondary == null)
				{
                    // A FireSecondary binding missing from the file is filled from the injected
                    // desktop defaults.
                    ControllerSetttings.DesktopButtons.FireSecondary = _inputDeviceSettings.DesktopButtons.FireSecondary;
				}

                // MoveDown is reset to the default both when it is absent and when it was saved
                // with NoKeyBound set.
                if (fileSettings.ControllerSetttings.DesktopButtons.MoveDown == null || fileSettings.ControllerSetttings.DesktopButtons.MoveDown.NoKeyBound)
                {
                    ControllerSetttings.DesktopButtons.MoveDown = _inputDeviceSettings.DesktopButtons.MoveDown;
                }
            }

            if (fileSettings.Users != null)
            {
                Users = fileSettings.Users;
            }

            if (fileSettings.LastLoggedUserData != null)
            {
                LastLoggedUserData = fileSettings.LastLoggedUserData;
            }

            if (fileSettings.GameplayData != null)
			{
                GameplayData = fileSettings.GameplayData;
			}

            // Demo mode forces offline mode on even when the file says otherwise; this line never
            // forces it off.
            OfflineMode = fileSettings.OfflineMode || _buildSettings.FeatureSettings.DemoMode;

            if (_buildSettings.FeatureSettings.DemoMode)
            {
				// Gore must be disabled in demo mode
				GameplaySettingsData.ShowGore = false;
			}
        }

        /// <summary>
        /// Unsubscribes first so the signal cannot trigger a save during or after disposal. It then
        /// saves once more, logging any failure rather than throwing, and finally drops the service
        /// references.
        /// </summary>
        public void Dispose()
        {
            _saveUserSettingsSignal.Event -= OnSaveUserSettingsData;

            try
            {
                // Wrapped in try so that a failing write still lets the references below be
                // cleared.
                OnSaveUserSettingsData();
            }
            catch (Exception e)
            {
                _logger.LogException(e);
            }

            _storageService = null;
            _logger = null;
            _saveUserSettingsSignal = null;
            _inputDeviceSettings = null;
        }

        /// <summary>
        /// Writes the settings immediately, outside the save signal.
        /// </summary>
        public void Save()
        {
            OnSaveUserSettingsData();
        }

        /// <summary>
        /// Stamps both section versions to 2, matching CurrentVersion, before writing, so the next
        /// ReadFile skips the version upgrades.
        /// </summary>
        private void OnSaveUserSettingsData()
        {
            GameplaySettingsData.GamePlaySettingsVersion = 2;
            ControllerSetttings.Version = 2;
            StorageResponse response = _storageService.Write(this, LocationDirectory.PlayerDataDirectory, SettingsFileName);

            if (response.Code != StatusCode.Success)
            {
                _logger.LogError("Failed to write default settings to file! Response: {0}", response);
            }
        }
    }

    /// <summary>
    /// Holds a game counter that is saved along with the settings.
    /// </summary>
    [Serializable]
    public sealed class GameplayData
    {
        public GameplayData() { }
        public int GamesPlayedThisSession { get; set; }

    }

    /// <summary>
    /// Profile ID and token pair, used both for LoggedInProfile and for the entries of
    /// RememberedProfiles.
    /// </summary>
    [Serializable]
    public sealed class ProfileSettingsData
    {
        public ProfileSettingsData() { }
        public string ID { get; set; }
        public string Token { get; set; }
    }

    [Serializable]
    public sealed class IndividualUserSettingsData
    {
        /// <summary>
        /// The lists start empty, so new instances never need a null check before strings are
        /// added.
        /// </summary>
        public IndividualUserSettingsData() {
            ReadMessages = new List<string>();
            NotifiedMessages = new List<string>();
            SeenMessages = new List<string>();
        }
        public int ID { get; set; }
        public List<string> ReadMessages { get; set; }
        public List<string> NotifiedMessages { get; set; }
        public List<string> SeenMessages { get; set; }
    }

    [Serializable]
    public sealed class AudioSettingsData
    {
        /// <summary>
        /// New audio settings start every volume at 100.
        /// </summary>
        internal AudioSettingsData()
        {
            MusicVolume = 100.0f;
            SFXVolume = 100.0f;
            VOVolume = 100.0f;
        }
        internal AudioSettingsData(float music, float sfx, float vo)
        {
            MusicVolume = music;
            SFXVolume = sfx;
            VOVolume = vo;
        }

        public float MusicVolume { get; set; }
        public float SFXVolume { get; set; }
        public float VOVolume { get; set; }
    }

    [Serializable]
    public sealed class GameplaySettingsData
    {
        public const int CurrentVersion = 2;

        /// <summary>
        /// Defaults used for a fresh install or for a file without this section.
        /// </summary>
        public GameplaySettingsData()
        {
            PlayerNames = true;
            DamageNumbers = true;
            ShowHUD = true;
            ShowGore = true;
            ShowHealthBars = true;
            FullScreenMode = FullScreenMode.FullScreenWindow;
            Resolutions = null;
            // With Resolutions null and index -1, no stored resolution is selected.
            ResolutionIndex = -1;
            // VSync starts on only when the authentication platform reports Steam.
            VSync = PlatformUtility.GetAuthenticationPlatform() == AuthenticationType.Steam;
            FPS = UserSettingsData.InvalidFPS;
            Chat = true;
        }

        /// <summary>
        /// Left at 0 by the constructor; saving sets it to 2, and ReadFile upgrades files whose
        /// value is below 2.
        /// </summary>
        public int GamePlaySettingsVersion { get; set; }
        public bool PlayerNames { get; set; }
        public bool DamageNumbers { get; set; }
        public bool ShowHUD { get; set; }
        public bool ShowHealthBars { get; set; }
        public bool ShowGore { get; set; }

        public FullScreenMode FullScreenMode { get; set; }
        public ResolutionData[] Resolutions { get; set; }
        public int ResolutionIndex { get; set; }
        public bool VSync { get; set; }
        public int FPS { get; set; }
        public bool Chat { get; set; }
    }

    [Serializable]
    public sealed class ResolutionData
    {
        public int Width;
        public int Height;
        public int RefreshRate;

        /// <summary>
        /// Copies a Unity Resolution into plain fields so that it can be serialized.
        /// </summary>
        public ResolutionData(Resolution resolution)
        {
            Width = resolution.width;
            Height = resolution.height;
            RefreshRate = resolution.refreshRate;
        }

        public override string ToString()
        {
            // e.g. 1920, 1080 and 60 give "1920 x 1080 @60 Hz".
            return $"{Width} x {Height} @{RefreshRate} Hz";
        }
    }

    [Serializable]
    public sealed class ControlsSettingData
    {
        public const int CurrentVersion = 2;
        public const float DefaultMouseSenitivityOSX = 50.0f;
        public const float DefaultMouseSensitivityWin = 10.0f;

        /// <summary>
        /// Version, DesktopButtons and MouseSensitivity keep their type defaults (0, null, 0);
        /// UserSettingsData fills DesktopButtons and stamps Version on save.
        /// </summary>
        public ControlsSettingData()
        {
            AdaptiveJoystick = true;
            RightHandedJoystick = true;
            Haptics = true;
        }

        public int Version { get; set; }

        public DesktopButtons DesktopButtons { get; set; }

        public bool AdaptiveJoystick { get; set; }
        
        public bool RightHandedJoystick { get; set; }

        public float MouseSensitivity { get; set; }

        public bool Haptics { get; set; }
    }
}
