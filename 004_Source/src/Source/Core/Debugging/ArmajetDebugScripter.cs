/*
 * Provides debug-menu actions. Each action is a public, argument-free method marked [DebugButton]
 * and is exposed through the DebugScripter base class. Dependencies arrive through [Inject]
 * properties that fill backing fields or auto-properties, so they must be set before any button is
 * pressed. Most gameplay cheats build slash-prefixed command strings, often carrying the local
 * player's ID, and fire them through SendChatMessageSignal; the ones that need a local player log
 * a message and send nothing when none is spawned. The other actions work on the client: they
 * toggle debug overlays, fill a shared context and push a bounty or blueprint screen, edit
 * PlayerPrefs or cached alerts, change language, or reload the game.
 */
using System;
using NorviRio.Core;
using NorviRio.Unity.Debugging;
using I2.Loc;
using Neon.Core.Client;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;
using Source.Core.ArmajetClientService;
using Source.Core.Caches;
using Source.Core.Connectivity;
using Source.Core.NeonService;
using Source.Core.ThirdParty;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.UI.CozyBar;
using Source.Game.UI.Gameplay.HUD;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.BountyBoxOpen;
using Source.Game.UI.Signals;
using Source.Game.Signals;
using UnityEngine;
using Source.Core.FTUE;
using Source.Game.Objects;
using Source.Game.Objects.Projectiles;

namespace Source.Core.Debugging
{
    /// <summary>
    /// Every public method tagged [DebugButton] becomes one button. OpenMenu, used by ShowFPS,
    /// comes from the DebugScripter base class.
    /// </summary>
    public sealed class ArmajetDebugScripter : DebugScripter
    {
        private FPSDebugMenu  _fpsMenu;
        private ISBMLog _logger;
        private SendChatMessageSignal _sendChatMessage;
        private IArmajetClientService _clientService;
        private NetworkMonitorGraph _networkMonitorGraph;
        private ApplicationReloadSignal _reloadSignal;
        private ToggleNetworkMonitorSignal _toggleNetworkMonitorSignal;
        private Overlay _overlay;
        private ConnectionFailedSignal _connectionFailedSignal;
        private INeonService _neonService;
        private IBountyOpenContext _bountyOpenContext;
        private RequestActiveMenuSignal _requestActiveMenuSignal;
        /// <summary>
        /// Holds the cozy bar that HideGameUI deactivated. Once inactive it can no longer be found
        /// with FindObjectOfType, so ShowGameUI reactivates it from this field. It stays null if
        /// HideGameUI found no bar or has not run yet.
        /// </summary>
        private CozyBarView _hiddenCozy;
        private IClientAPIService _clientAPIService;

        /// <summary>
        /// Each injected property writes a backing field, and the methods below read those fields
        /// directly, so a dependency used before injection is null. The setter-only properties
        /// exist just so the injector can fill their fields.
        /// </summary>
        [Inject]
        FPSDebugMenu FPSMenu { get { return _fpsMenu; } set { _fpsMenu = value; } }

        [Inject]
        SendChatMessageSignal SendChatMessage { get { return _sendChatMessage; } set { _sendChatMessage = value; } }

        [Inject]
        ISBMLog Logger { get { return _logger; } set { _logger = value; } }

        [Inject]
        IArmajetClientService ArmajetClientService { get { return _clientService; } set { _clientService = value; } }

        [Inject]
        NetworkMonitorGraph NetworkMonitor { get { return _networkMonitorGraph; } set { _networkMonitorGraph = value; } }

        [Inject]
        ApplicationReloadSignal ApplicationReloadSignal { get { return _reloadSignal; } set { _reloadSignal = value; } }

        [Inject]
        ToggleNetworkMonitorSignal ToggleNetworkMonitorSignal { get { return _toggleNetworkMonitorSignal; } set { _toggleNetworkMonitorSignal = value; } }

        [Inject]
        Overlay Overlay { get { return _overlay; } set { _overlay = value; } }

        [Inject]
        ConnectionFailedSignal ConnectionFailedSignal { set { _connectionFailedSignal = value; } }

        [Inject]
        INeonService NeonService { set { _neonService = value; } }

        [Inject]
        RequestActiveMenuSignal RequestActiveMenuSignal { set { _requestActiveMenuSignal = value; } }

        [Inject]
        IBountyOpenContext BountyOpenContext { set { _bountyOpenContext = value; } }

        [Inject]
        IClientAPIService ClientAPIService { set { _clientAPIService = value; } }
        
        /// <summary>
        /// These auto-properties have no separate field, so the methods below read them through the
        /// property itself.
        /// </summary>
        [Inject]
        IDataService DataService { get; set; }

        [Inject]
        IBlueprintCompleteContext BlueprintCompleteContext { get; set; }

        [Inject]
        ProjectilePool ProjectilePool { get; set; }

        [Inject]
        AlertService AlertService { get; set; }

        [Inject]
        IPlayerCache PlayerCache { get; set; }
        
        [Inject]
        FTUEEndedSignal FTUEEndedSignal { get; set; }

        [Inject]
        ThirdPartyServices ThirdPartyServices { get; set; }
        
        /// <summary>
        /// GiveMedal reads this with a null-conditional call, so an uninjected signal is skipped
        /// there rather than throwing.
        /// </summary>
        [Inject]
        GameMedalSignal _gameMedalSignal { get; set; }

        private bool showingUI = false;

        [DebugButton]
        public void SquareHud()
        {
            // The HUD is looked up again on every press, and FindObjectOfType returns only an
            // active object, so this needs a HUDView present in the scene.
            HUDView hudView = UnityEngine.Object.FindObjectOfType<HUDView>();
            hudView.Swap();
        }

        [DebugButton]
        public void RestartWithoutFTUE()
        {
            FTUEService ftueService = FTUEService.Instance;
            // Returns without doing anything when no FTUE service instance exists at the time of
            // the press.
            if (ftueService == null) return;

            ftueService.RestartWithoutFTUE();
        }

        [DebugButton]
        public void StartFTUE()
        {
            // The static flag is set before the reload is requested, so it is already in place
            // while the game boots again from the Boot scene.
            FTUEService.ForceFTUE = true;
            RestartGame();
        }

        [DebugButton]
        public void SkipFTUEStep()
        {
            // Comparing the nullable result with true covers two cases: a missing instance gives
            // null, which is not true, and an inactive service gives false, so neither completes a
            // step.
            if (FTUEService.Instance?.IsActive == true)
            {
                FTUEService.Instance.CompleteStep();
            }
        }

        [DebugButton]
        public void FireFTUEEnded()
        {
            FTUEEndedSignal.Fire();
        }

        [DebugButton]
        public void SkipFTUEGameplay()
        {
            FTUEService ftueService = FTUEService.Instance;
            if (ftueService == null) return;

            ftueService.SkipGameplayPortion();
        }

        [DebugButton]
        public void WhatPlatformEnv()
        {
            // Shows the platform URL held by the client API service as text on the debug overlay.
            _overlay.ShowText(_clientAPIService.PlatformURL);
        }

        [DebugButton]
        public void CalculateAvgFPS()
        {
            // ShowFPS toggles menu visibility before the average-FPS flag flips. Pressing this
            // while the FPS menu is open therefore hides the menu and still flips the flag.
            ShowFPS();
            _fpsMenu.CalculateAvgFPS = !_fpsMenu.CalculateAvgFPS;
        }

        [DebugButton]
        public void RestartGame()
        {
            // Reloads from the Boot scene through the reload signal. StartFTUE relies on this
            // after setting its flag.
            _reloadSignal.Fire(SceneLocation.Boot);
        }

        [DebugButton]
        public void Disconnect()
        {
            // Asks the Neon service itself to disconnect, unlike ServerTimeOut, which only raises
            // a signal.
            _neonService.Disconnect();
        }

        [DebugButton]
        public void ServerTimeOut()
        {
            // Raises the connection-failed signal directly, with Disconnected status and a timeout
            // message. The connection itself is not closed by this call.
            _connectionFailedSignal.Fire(ConnectionStatus.Disconnected, "Connection timed out");
        }

        [DebugButton]
        public void ShowFPS()
        {
            // Acts as a toggle. A hidden menu is opened through the base class's OpenMenu, and a
            // visible one is hidden with Display(false). Nothing happens if the menu was not
            // injected.
            if (_fpsMenu != null)
            {
                if (!_fpsMenu.Visible)
                {
                    OpenMenu(_fpsMenu);
                }
                else
                {
                    _fpsMenu.Display(false);
                }
            }
        }

        [DebugButton]
        public void ShowAlias()
        {
            if (_overlay != null)
            {
                _overlay.ShowAlias();
            } 
        }

        [DebugButton]
        public void ShowGameplayUIState()
        {
            if (_overlay != null)
            {
                _overlay.ShowGameplayUIState();
            }
        }

        [DebugButton]
        public void HideOverly()
        {
            if (_overlay != null)
            {
                _overlay.Hide();
            }
        }

        [DebugButton]
        public void ShowNetworkGraph()
        {
            if (_networkMonitorGraph != null)
            {
                // Flips the graph component's enabled state, then tells listeners the new value.
                // The signal fires only when it was injected.
                _networkMonitorGraph.enabled = !_networkMonitorGraph.enabled;

                if (_toggleNetworkMonitorSignal != null)
                    _toggleNetworkMonitorSignal.Fire(_networkMonitorGraph.enabled);
            }
            else
            {
                // Without an injected graph nothing is toggled, and only a warning is logged.
                _logger.LogWarning("Network monitor graph not injected");
            }
        }

        [DebugButton]
        public void StartGame()
        {
            // Server actions are requested by sending a slash-prefixed command as a chat message.
            // The text goes out as is, and the receiving side decides what it does.
            _sendChatMessage.Fire("/sv_start_game");
        }

        [DebugButton]
        public void EndGame()
        {
            _sendChatMessage.Fire("/sv_end_game");
        }

        [DebugButton]
        public void SpectateGame()
        {
            _sendChatMessage.Fire("/cl_request_spectate");
        }

        [DebugButton]
        public void LoadTutorial()
        {
            // All the map buttons send the same /sv_change_map command and differ only in the
            // number after it.
            _sendChatMessage.Fire("/sv_change_map 7");
        }

        [DebugButton]
        public void LoadMagma()
        {
            _sendChatMessage.Fire("/sv_change_map 1");
        }

        [DebugButton]
        public void LoadTemple()
        {
            _sendChatMessage.Fire("/sv_change_map 2");
        }

        [DebugButton]
        public void LoadSnowbase()
        {
            _sendChatMessage.Fire("/sv_change_map 4");
        }

        [DebugButton]
        public void LoadMoon()
        {
            _sendChatMessage.Fire("/sv_change_map 8");
        }
        
        [DebugButton]
        public void LoadCanyon()
        {
            _sendChatMessage.Fire("/sv_change_map 3");
        }
        
        [DebugButton]
        public void LoadDistrict()
        {
            _sendChatMessage.Fire("/sv_change_map 5");
        }
        
        [DebugButton]
        public void LoadJungle()
        {
            _sendChatMessage.Fire("/sv_change_map 6");
        }

        [DebugButton]
        public void AddOneMinute()
        {
            // The argument is in seconds: 60 here and -60 in RemoveOneMinute.
            _sendChatMessage.Fire("/sv_add_time 60");
        }

        [DebugButton]
        public void RemoveOneMinute()
        {
            _sendChatMessage.Fire("/sv_add_time -60");
        }

        [DebugButton]
        public void TenSecondsLeft()
        {
            // Reads the current game timer so the added time brings it down to ten. For example, a
            // timer of 75 gives -(75 - 10) = -65, so "/sv_add_time -65" is sent. A timer of 5
            // gives +5.
            double timeLeft = _clientService.GameInstance.GameMode.GameTimer;
            _sendChatMessage.Fire("/sv_add_time " + -(timeLeft - 10));
        }

        [DebugButton]
        public void ForceJetpackDeath()
        {
            _sendChatMessage.Fire("/sv_force_jetpackdeath");
        }

        [DebugButton]
        public void FireFuelCells()
        {
            // Appends the local player's ID to the command string.
            _sendChatMessage.Fire("/sv_fire_fuel_cells "+_clientService.LocalPlayerFacade.PlayerID);
        }

        [DebugButton]
        public void RemoveAllBots()
        {
            // Passes 100 as the argument to the remove-bot command, while AddOneBot passes 1 to
            // the add-bot command.
            _sendChatMessage.Fire("/sv_remove_bot 100");
        }

        [DebugButton]
        public void AddOneBot()
        {
            _sendChatMessage.Fire("/sv_add_bot 1");
        }

        [DebugButton]
        public void GiveXP()
        {
            // Per-player cheats share this shape: when a local player is spawned, its ID goes into
            // the command; otherwise a message is logged and nothing is sent.
            if (_clientService.LocalPlayerFacade != null)
            {
                int id = _clientService.LocalPlayerFacade.PlayerID;
                // For a local player with ID 3, this sends "/sv_give_xp 3 50".
                _sendChatMessage.Fire("/sv_give_xp " + id + " 50");
            }
            else
            {
                _logger.Log("Cannot execute this cheat without a spawned local player.");
            }
        }
        
        [DebugButton]
        public void RefreshSecondaryCooldown()
        {
            if (_clientService.LocalPlayerFacade != null)
            {
                int id = _clientService.LocalPlayerFacade.PlayerID;
                _sendChatMessage.Fire("/sv_refresh_secondary " + id);

                // Besides the server command, fills the HUD's gauge locally by calling
                // UpdateHudFillGauge(false, 1) on the HUDView found in the scene.
                HUDView hudView = UnityEngine.Object.FindObjectOfType<HUDView>();
                hudView.UpdateHudFillGauge(false, 1);
            }
            else
            {
                _logger.Log("Cannot execute this cheat without a spawned local player.");
            }
        }
        
        [DebugButton]
        public void FreezeInput()
        {
            if (_clientService.LocalPlayerFacade != null)
            {
                int id = _clientService.LocalPlayerFacade.PlayerID;
                // Freeze and unfreeze send the same command, and the trailing true or false picks
                // which one.
                _sendChatMessage.Fire("/cl_freeze_input " + id + " true");
            }
            else
            {
                _logger.Log("Cannot execute this cheat without a spawned local player.");
            }
        }
        
        [DebugButton]
        public void UnfreezeInput()
        {
            if (_clientService.LocalPlayerFacade != null)
            {
                int id = _clientService.LocalPlayerFacade.PlayerID;
                _sendChatMessage.Fire("/cl_freeze_input " + id + " false");
            }
            else
            {
                _logger.Log("Cannot execute this cheat without a spawned local player.");
            }
        }

        [DebugButton]
        public void GiveEveryoneXP()
        {
            // Sends one command per player in the client's player list, giving 100 each, against
            // 50 for the local player in GiveXP. The IDs here are read as ushort.
            int count = _clientService.Players.Count;
            for (int i = 0; i < count; i++)
            {
                ushort id = _clientService.Players[i].PlayerID;
                _sendChatMessage.Fire("/sv_give_xp " + id + " 100");
            }
        }

        [DebugButton]
        public void SuperSpeedPerk()
        {
            // Each perk button forwards one PerkType to ChangePerk, which applies it to the local
            // player only.
            ChangePerk(PerkType.SuperSpeed);
        }

        [DebugButton]
        public void SuperShieldPerk()
        {
            ChangePerk(PerkType.SuperShield);
        }

        [DebugButton]
        public void SelfHealPerk()
        {
            ChangePerk(PerkType.SelfHeal);
        }

        [DebugButton]
        public void TriggerHappyPerk()
        {
            ChangePerk(PerkType.TriggerHappy);
        }

        [DebugButton]
        public void SentryMachineGunPerk()
        {
            ChangePerk(PerkType.SentryMachinegun);
        }

        [DebugButton]
        public void RailgunSentryPerk()
        {
            ChangePerk(PerkType.SentryRailgun);
        }

        [DebugButton]
        public void RocketSentryPerk()
        {
            ChangePerk(PerkType.SentryRocket);
        }

        [DebugButton]
        public void AssaultDronePerk()
        {
            ChangePerk(PerkType.DroneMachinegun);
        }

        [DebugButton]
        public void LightningDronePerk()
        {
            ChangePerk(PerkType.DroneLightning);
        }

        [DebugButton]
        public void RocketDronePerk()
        {
            ChangePerk(PerkType.DroneRocket);
        }

        [DebugButton]
        public void FlameDronePerk()
        {
            ChangePerk(PerkType.DroneFlame);
        }

        [DebugButton]
        public void AirstrikeRocketsPerk()
        {
            ChangePerk(PerkType.AirstrikeRocket);
        }

        [DebugButton]
        public void AirstrikeNapalmPerk()
        {
            ChangePerk(PerkType.AirstrikeNapalm);
        }

        [DebugButton]
        public void EnableGodAndQuad()
        {
            // Sends two separate commands. Each one checks for a local player on its own, so with
            // none spawned the message is logged twice.
            EnableGodMode();
            EnableQuadDmg();
        }

        [DebugButton]
        public void EnableGodMode()
        {
            if (_clientService.LocalPlayerFacade != null)
            {
                int id = _clientService.LocalPlayerFacade.PlayerID;
                _sendChatMessage.Fire("/sv_god " + id + " true");
            }
            else
            {
                _logger.Log("Cannot execute this cheat without a spawned local player.");
            }
        }

        [DebugButton]
        public void DisableGodMode()
        {
            if (_clientService.LocalPlayerFacade != null)
            {
                int id = _clientService.LocalPlayerFacade.PlayerID;
                _sendChatMessage.Fire("/sv_god " + id + " false");
            }
            else
            {
                _logger.Log("Cannot execute this cheat without a spawned local player.");
            }
        }

        [DebugButton]
        public void EnableQuadDmg()
        {
            if (_clientService.LocalPlayerFacade != null)
            {
                int id = _clientService.LocalPlayerFacade.PlayerID;
                _sendChatMessage.Fire("/sv_quad_dmg " + id + " true");
            }
            else
            {
                _logger.Log("Cannot execute this cheat without a spawned local player.");
            }
        }

        [DebugButton]
        public void DisableQuadDmg()
        {
            if (_clientService.LocalPlayerFacade != null)
            {
                int id = _clientService.LocalPlayerFacade.PlayerID;
                _sendChatMessage.Fire("/sv_quad_dmg " + id + " false");
            }
            else
            {
                _logger.Log("Cannot execute this cheat without a spawned local player.");
            }
        }

        [DebugButton]
        public void EveryoneGodModeEnable()
        {
            // The player list and its count are read once, before the loop starts.
            var players = _clientService.Players;
            int count = players.Count;
            for (int i = 0; i < count; i++)
            {
                ushort id = players[i].PlayerID;
                _sendChatMessage.Fire("/sv_god " + id + " true");
            }
        }

        [DebugButton]
        public void EveryoneGodModeDisable()
        {
            var players = _clientService.Players;
            int count = players.Count;
            for (int i = 0; i < count; i++)
            {
                ushort id = players[i].PlayerID;
                _sendChatMessage.Fire("/sv_god " + id + " false");
            }
        }

        [DebugButton]
        public void StillBots()
        {
            // Difficulty is chosen by the word after the command: still, quiet, jumping, medium or
            // hard, one per button.
            _sendChatMessage.Fire("/sv_bot_difficulty still");
        }

        [DebugButton]
        public void QuietBots()
        {
            _sendChatMessage.Fire("/sv_bot_difficulty quiet");
        }

        [DebugButton]
        public void JumpyBots()
        {
            _sendChatMessage.Fire("/sv_bot_difficulty jumping");
        }

        [DebugButton]
        public void MediumBots()
        {
            _sendChatMessage.Fire("/sv_bot_difficulty medium");
        }

        [DebugButton]
        public void HardBots()
        {
            _sendChatMessage.Fire("/sv_bot_difficulty hard");
        }

        [DebugButton]
        public void BotTargetMe()
        {
            if (_clientService.LocalPlayerFacade != null)
            {
                int id = _clientService.LocalPlayerFacade.PlayerID;
                _sendChatMessage.Fire("/sv_bot_target " + id);
            }
            else
            {
                _logger.Log("Cannot execute this cheat without a spawned local player.");
            }
        }

        [DebugButton]
        public void BotTargetAuto()
        {
            // Sends 0 in place of a player ID, whereas BotTargetMe sends the local player's ID.
            _sendChatMessage.Fire("/sv_bot_target 0");
        }

        [DebugButton]
        public void Die()
        {
            if (_clientService.LocalPlayerFacade != null)
            {
                int id = _clientService.LocalPlayerFacade.PlayerID;
                _sendChatMessage.Fire("/sv_kill " + id);
            }
            else
            {
                _logger.Log("Cannot execute this cheat without a spawned local player.");
            }
        }

        [DebugButton]
        public void MaxPerkCharge()
        {
            if (_clientService.LocalPlayerFacade != null)
            {
                int id = _clientService.LocalPlayerFacade.PlayerID;
                _sendChatMessage.Fire("/sv_max_perk_charge " + id);
            }
            else
            {
                _logger.Log("Cannot execute this cheat without a spawned local player.");
            }
        }

        [DebugButton]
        public void HideGameUI()
        {
            // FindObjectsOfType returns only active cameras. Every camera not tagged MainCamera is
            // deactivated, so the main camera keeps rendering.
            var cameras = UnityEngine.Object.FindObjectsOfType<Camera>();
            foreach (Camera camera in cameras)
            {
                if (!camera.CompareTag("MainCamera"))
                {
                    camera.gameObject.SetActive(false);
                }
            }

            // The found bar is kept in _hiddenCozy, because once deactivated it can only be
            // reached through that field.
            _hiddenCozy = UnityEngine.Object.FindObjectOfType<CozyBarView>();
            if (_hiddenCozy != null)
            {
                _hiddenCozy.gameObject.SetActive(false);
            }
        }

        [DebugButton]
        public void ShowGameUI()
        {
            // Resources.FindObjectsOfTypeAll also returns inactive cameras, which the cameras
            // hidden earlier now are. Every returned camera without the MainCamera tag is
            // activated, including any that HideGameUI never touched.
            var cameras = Resources.FindObjectsOfTypeAll<Camera>();
            foreach (Camera camera in cameras)
            {
                if (!camera.CompareTag("MainCamera"))
                {
                    camera.gameObject.SetActive(true);
                }
            }

            // Only reactivates a bar that HideGameUI stored. The field is not cleared, so later
            // calls activate the same object again.
            if (_hiddenCozy != null)
            {
                _hiddenCozy.gameObject.SetActive(true);
            }
        }

        [DebugButton]
        public void HidePlayerUI()
        {
            // With no local player there is no player UI to hide, so the call returns early.
            // ShowPlayerUI does the same.
            if (_clientService.LocalPlayerFacade == null)
                return;

            _clientService.LocalPlayerFacade.HidePlayerUI();
        }

        [DebugButton]
        public void ShowPlayerUI()
        {
            if (_clientService.LocalPlayerFacade == null)
                return;

            _clientService.LocalPlayerFacade.ShowPlayerUI();
        }


        [DebugButton]
        public void OpenChromaBlacktuskBounty()
        {
            // Fetches the weapon with ID 1730 from the data service and opens a mod bounty for
            // that specific weapon.
            Weapon weapon = DataService.GetWeapon(1730);
            OpenModBounty(weapon);
        }

        [DebugButton]
        public void OpenModBounty()
        {
            Weapon weapon;
            // Draws weapons at random and draws again while the ID is below 1023, so the loop ends
            // only once it lands on a weapon with an ID of 1023 or more.
            int count = DataService.Weapons.Count;
            do
            {
                // The index scales a random value over count - 1. For example, 11 weapons and a
                // value of 0.5 give (int)(10 * 0.5) = 5.
                int randomIndex = (int)((count-1) * UnityEngine.Random.value);
                weapon = DataService.Weapons[randomIndex];
            } while (weapon.ID < 1023);

            OpenModBounty(weapon);
        }

        private void OpenModBounty(Weapon weapon)
        {
            // Scales a random value into the 1 to 4 range and truncates it. For example, 0.5 gives
            // 2.5, which becomes rarity 2. The same formula is used for every bounty button.
            var randomBountyRarity = (BountyRarity)(int)(UnityEngine.Random.value * 3f + 1);
            // The weapon's RarityID is cast straight to BountyRarity, so the item's rarity
            // numbering has to match the enum's values.
            var weaponBountyRarity = (BountyRarity)weapon.RarityID;

            // The weapon type is fetched only so its name can appear in the log line.
            WeaponType weaponType = DataService.GetWeaponType(weapon.WeaponTypeID);

            Logger.Log($"Random Mod Bounty: BoxRarity: {randomBountyRarity} Weapon: {weapon.Name} {weaponType.Name} ({weaponBountyRarity})");

            // The screen push carries only a transition type and a screen ID, so all four context
            // fields must be filled before the push.
            _bountyOpenContext.BoxRarity = randomBountyRarity;
            _bountyOpenContext.RewardType = BountyRewardType.Mod;
            _bountyOpenContext.RewardID = weapon.ID;
            _bountyOpenContext.ItemRarity = weaponBountyRarity;

            _requestActiveMenuSignal.Fire(ScreenTransitionType.Push, ScreenId.BountyBoxOpen);
        }

        [DebugButton]
        public void OpenBlacktuskBlueprintBounty()
        {
            WeaponType weaponType = DataService.GetWeaponType(2);
            OpenWeaponBlueprintBounty(weaponType);
        }

        [DebugButton]
        public void OpenWeaponBlueprintBounty()
        {
            int count = DataService.WeaponTypes.Count;
            // Picks a weapon type at random with the same scaling. For example, 5 types and a
            // value of 0.5 give (int)(4 * 0.5) = 2.
            int randomIndex = (int)((count - 1) * UnityEngine.Random.value);
            WeaponType weaponType = DataService.WeaponTypes[randomIndex];

            OpenWeaponBlueprintBounty(weaponType);
        }

        private void OpenWeaponBlueprintBounty(WeaponType weaponType)
        {
            var randomBountyRarity = (BountyRarity)(int)(UnityEngine.Random.value * 3f + 1);

            Logger.Log($"Random Weapon Blueprint Bounty: BoxRarity: {randomBountyRarity} Weapon: {weaponType.Name}");

            _bountyOpenContext.BoxRarity = randomBountyRarity;
            _bountyOpenContext.RewardType = BountyRewardType.WeaponBlueprint;
            _bountyOpenContext.RewardID = weaponType.ID;
            _bountyOpenContext.ItemRarity = BountyRarity.Common; // always common

            _requestActiveMenuSignal.Fire(ScreenTransitionType.Push, ScreenId.BountyBoxOpen);
        }

        [DebugButton]
        public void OpenPerkBlueprintBounty()
        {
            int count = DataService.Perks.Count;
            // Picks a random perk by the same index scaling used for weapons and weapon types.
            int randomIndex = (int)((count - 1) * UnityEngine.Random.value);
            Perk perk = DataService.Perks[randomIndex];
            var randomBountyRarity = (BountyRarity)(int)(UnityEngine.Random.value * 3f + 1);

            Logger.Log($"Random Perk Blueprint Bounty: BoxRarity: {randomBountyRarity} Perk: {perk.Name}");

            _bountyOpenContext.BoxRarity = randomBountyRarity;
            _bountyOpenContext.RewardType = BountyRewardType.PerkBlueprint;
            _bountyOpenContext.RewardID = perk.ID;
            // For perk blueprints, the item rarity comes from the perk's own RarityID, cast to
            // BountyRarity.
            _bountyOpenContext.ItemRarity = (BountyRarity) perk.RarityID;

            _requestActiveMenuSignal.Fire(ScreenTransitionType.Push, ScreenId.BountyBoxOpen);
        }
        
        [DebugButton]
        public void OpenBadgeBounty()
        {
            int count = DataService.Badges.Count;
            // Picks a random badge by the same index scaling.
            int randomIndex = (int)((count - 1) * UnityEngine.Random.value);
            Badge badge = DataService.Badges[randomIndex];
            var randomBountyRarity = (BountyRarity)(int)(UnityEngine.Random.value * 3f + 1);

            Logger.Log($"Random Badge Blueprint Bounty: BoxRarity: {randomBountyRarity} Badge: {badge.Name}");

            _bountyOpenContext.BoxRarity = randomBountyRarity;
            _bountyOpenContext.RewardType = BountyRewardType.Badge;
            _bountyOpenContext.RewardID = badge.ID;
            // The item rarity comes from the badge's own RarityID.
            _bountyOpenContext.ItemRarity = (BountyRarity) badge.RarityID;

            _requestActiveMenuSignal.Fire(ScreenTransitionType.Push, ScreenId.BountyBoxOpen);
        }

        [DebugButton]
        public void CompleteBlacktuskBlueprint()
        {
            WeaponType weaponType = DataService.GetWeaponType(2);
            CompleteWeaponBlueprint(weaponType);
        }

        [DebugButton]
        public void CompleteWeaponBlueprint()
        {
            int count = DataService.WeaponTypes.Count;
            int randomIndex = (int)((count - 1) * UnityEngine.Random.value);
            WeaponType weaponType = DataService.WeaponTypes[randomIndex];

            CompleteWeaponBlueprint(weaponType);
        }

        private void CompleteWeaponBlueprint(WeaponType weaponType)
        {
            // Blueprint completion uses its own context and screen, and only the reward type and
            // ID are set before the push.
            BlueprintCompleteContext.RewardType = BountyRewardType.WeaponBlueprint;
            BlueprintCompleteContext.RewardID = weaponType.ID;
            _requestActiveMenuSignal.Fire(ScreenTransitionType.Push, ScreenId.BlueprintComplete);
        }

        [DebugButton]
        public void CompletePerkBlueprint()
        {
            int count = DataService.Perks.Count;
            int randomIndex = (int)((count - 1) * UnityEngine.Random.value);
            // Picks a random perk with the same index scaling as the bounty buttons.
            Perk perk = DataService.Perks[randomIndex];

            BlueprintCompleteContext.RewardType = BountyRewardType.PerkBlueprint;
            BlueprintCompleteContext.RewardID = perk.ID;
            _requestActiveMenuSignal.Fire(ScreenTransitionType.Push, ScreenId.BlueprintComplete);
        }

        [DebugButton]
        public void ForceBounty()
        {
            if (_clientService.LocalPlayerFacade != null)
            {
                int id = _clientService.LocalPlayerFacade.PlayerID;
                // Sends the force-bounty command for the local player's ID.
                _sendChatMessage.Fire("/sv_force_bounty " + id);
            }
            else
            {
                _logger.Log("Cannot execute this cheat without a spawned local player.");
            }
        }
        
        [DebugButton]
        public void GiveBadger()
        {
            // Each give button passes one fixed weapon ID to GiveWeapon.
            GiveWeapon(13);
        }

        [DebugButton]
        public void GiveBlacktusk()
        {
            GiveWeapon(2);
        }

        [DebugButton]
        public void GiveDominion()
        {
            GiveWeapon(5);
        }

        [DebugButton]
        public void GiveIronbark()
        {
            GiveWeapon(3);
        }

        [DebugButton]
        public void GiveLeviathan()
        {
            GiveWeapon(10);
        }

        [DebugButton]
        public void GiveLocust()
        {
            GiveWeapon(17);
        }

        [DebugButton]
        public void GiveLongclaw()
        {
            GiveWeapon(9);
        }

        [DebugButton]
        public void GiveLycan()
        {
            GiveWeapon(7);
        }

        [DebugButton]
        public void GiveNightfall()
        {
            GiveWeapon(12);
        }

        [DebugButton]
        public void GivePhantom()
        {
            GiveWeapon(48);
        }
        
        [DebugButton]
        public void GiveQuantum()
        {
            GiveWeapon(49);
        }

        [DebugButton]
        public void GiveRipper()
        {
            GiveWeapon(16);
        }

        [DebugButton]
        public void GiveThunderstorm()
        {
            GiveWeapon(18);
        }

        [DebugButton]
        public void GiveTremor()
        {
            GiveWeapon(6);
        }

        [DebugButton]
        public void GiveTyphoon()
        {
            GiveWeapon(1);
        }

        [DebugButton]
        public void GiveVelocitas()
        {
            GiveWeapon(11);
        }

        [DebugButton]
        public void GiveVenom()
        {
            GiveWeapon(19);
        }

        [DebugButton]
        public void GiveWildfyre()
        {
            GiveWeapon(20);
        }

        [DebugButton]
        public void GiveHavok()
        {
            GiveWeapon(14);
        }

        [DebugButton]
        public void GiveClusterGrenade()
        {
            GiveWeapon(54);
        }

        [DebugButton]
        public void GiveEMPGrenade()
        {
            GiveWeapon(22);
        }

        [DebugButton]
        public void GiveEnforcer()
        {
            GiveWeapon(39);
        }
        
        [DebugButton]
        public void GiveFragGrenade()
        {
            GiveWeapon(21);
        }
        
        [DebugButton]
        public void GiveIncendiaryGrenade()
        {
            GiveWeapon(24);
        }

        [DebugButton]
        public void GiveMarauder()
        {
            GiveWeapon(51);
        }

        [DebugButton]
        public void GiveProximityMine()
        {
            GiveWeapon(53);
        }

        [DebugButton]
        public void GiveStickyGrenade()
        {
            GiveWeapon(23);
        }

        [DebugButton]
        public void GiveWidowblade()
        {
            GiveWeapon(25);
        }
        
        /// <summary>
        /// For local player 3 and weapon 13, this sends "/sv_give_weapon 3 13" and then passes 13
        /// to the projectile pool's LoadProjectile. The pool call happens only when a local player
        /// exists.
        /// </summary>
        private void GiveWeapon(int id)
        {
            if (_clientService.LocalPlayerFacade != null)
            {
                int playerId = _clientService.LocalPlayerFacade.PlayerID;
                _sendChatMessage.Fire("/sv_give_weapon " + playerId + " " + id);
                
                ProjectilePool.LoadProjectile(id);
            }
            else
            {
                _logger.Log("Cannot execute this cheat without a spawned local player.");
            }
        }

        private void ChangePerk(PerkType perkType)
        {
            if (_clientService.LocalPlayerFacade != null)
            {
                int id = _clientService.LocalPlayerFacade.PlayerID;
                // Sends the enum's integer value, not its name. For local player 3 and a perk
                // whose value is 5, this sends "/sv_change_perk 3 5".
                _sendChatMessage.Fire(string.Format("/sv_change_perk {0} {1}", id, (int)perkType));
            }
            else
            {
                _logger.Log("Cannot execute this cheat without a spawned local player.");
            }
        }

        [DebugButton]
        public void GiveEveryoneSentryMachinegun()
        {
            GiveEveryonePerk(PerkType.SentryMachinegun);
        }

        [DebugButton]
        public void GiveEveryoneSentryRocket()
        {
            GiveEveryonePerk(PerkType.SentryRocket);
        }

        [DebugButton]
        public void GiveEveryoneSentryRailgun()
        {
            GiveEveryonePerk(PerkType.SentryRailgun);
        }

        [DebugButton]
        public void GiveEveryoneDroneFlame()
        {
            GiveEveryonePerk(PerkType.DroneFlame);
        }

        [DebugButton]
        public void GiveEveryoneDroneMachinegun()
        {
            GiveEveryonePerk(PerkType.DroneMachinegun);
        }

        [DebugButton]
        public void GiveEveryoneDroneRocket()
        {
            GiveEveryonePerk(PerkType.DroneRocket);
        }


        [DebugButton]
        public void GiveEveryoneDroneLightning()
        {
            GiveEveryonePerk(PerkType.DroneLightning);
        }

        [DebugButton]
        public void GiveEveryoneAirstrikeNapalm()
        {
            GiveEveryonePerk(PerkType.AirstrikeNapalm);
        }

        [DebugButton]
        public void GiveEveryoneAirstrikeRocket()
        {
            GiveEveryonePerk(PerkType.AirstrikeRocket);
        }

        /// <summary>
        /// Builds the same command as ChangePerk, once for every player in the client's list, with
        /// no local-player check.
        /// </summary>
        private void GiveEveryonePerk(PerkType perkType)
        {
            var players = _clientService.Players;
            int count = players.Count;
            for (int i = 0; i < count; i++)
            {
                ushort id = players[i].PlayerID;
                _sendChatMessage.Fire(string.Format("/sv_change_perk {0} {1}", id, (int)perkType));
            }
        }

        [DebugButton]
        public void PhoneUIDetails()
        {
            // Logs the screen's safe-area rectangle and its width and height in pixels, using
            // format placeholders.
            _logger.Log("Safe Area: :{0}\r\n Screen Size: {1}:{2}", Screen.safeArea, Screen.width, Screen.height);
        }

        [DebugButton]
        public void RestartArmoryTutorial()
        {
            // The keys are the enum members' names as strings. Save writes the deletions to
            // storage straight away instead of waiting for a later save.
            PlayerPrefs.DeleteKey(ArmoryTutorialType.LoadoutSelection.ToString());
            PlayerPrefs.DeleteKey(ArmoryTutorialType.ModSelection.ToString());
            PlayerPrefs.DeleteKey(ArmoryTutorialType.WeaponSelection.ToString());
            PlayerPrefs.Save();
        }
        
        [DebugButton]
        public void RestartNewsFeedVisible()
        {
            // Removes the stored "NewsFeed" preference and saves at once.
            PlayerPrefs.DeleteKey("NewsFeed");
            PlayerPrefs.Save();
        }

        [DebugButton]
        public void JetTrailHRDefault()
        {
            // Each trail button passes one fixed trail ID, from 0 to 14, to UpdateHRTrail.
            UpdateHRTrail(0);
        }
        
        [DebugButton]
        public void JetTrailHRBubble()
        {
            UpdateHRTrail(1);
        }
        
        [DebugButton]
        public void JetTrailHRCards()
        {
            UpdateHRTrail(2);
        }
        
        [DebugButton]
        public void JetTrailHRConfetti()
        {
            UpdateHRTrail(3);
        }
        
        [DebugButton]
        public void JetTrailHRElectric()
        {
            UpdateHRTrail(4);
        }
        
        [DebugButton]
        public void JetTrailHRFlowers()
        {
            UpdateHRTrail(5);
        }
        
        [DebugButton]
        public void JetTrailHRGoo()
        {
            UpdateHRTrail(6);
        }
        
        [DebugButton]
        public void JetTrailHRMoola()
        {
            UpdateHRTrail(7);
        }
        
        [DebugButton]
        public void JetTrailHRMovieFilm()
        {
            UpdateHRTrail(8);
        }
        
        [DebugButton]
        public void JetTrailHRMusic()
        {
            UpdateHRTrail(9);
        }
        
        [DebugButton]
        public void JetTrailHRPlasma()
        {
            UpdateHRTrail(10);
        }
        
        [DebugButton]
        public void JetTrailHRRainbow()
        {
            UpdateHRTrail(11);
        }
        
        [DebugButton]
        public void JetTrailHRSnowFlake()
        {
            UpdateHRTrail(12);
        }
        
        [DebugButton]
        public void JetTrailHRSparkles()
        {
            UpdateHRTrail(13);
        }
        
        [DebugButton]
        public void JetTrailHRStinkBubble()
        {
            UpdateHRTrail(14);
        }
        
        [DebugButton]
        public void GiveMedal()
        {
            // Fires a DoubleKill medal with 100 as its second argument. The null-conditional skips
            // the call if the signal was not injected.
            _gameMedalSignal?.Fire(AwardMedalType.DoubleKill, 100);
        }
        
        [DebugButton]
        public void AddAlerts()
        {
            // Adds a fixed set of alerts across several types, including two weapon IDs and four
            // badge IDs.
            AlertService.AddAlert(AlertType.Perk, 1);
            AlertService.AddAlert(AlertType.WeaponType, 2);
            AlertService.AddAlert(AlertType.Weapon, 1023);
            AlertService.AddAlert(AlertType.Weapon, 1024);
            AlertService.AddAlert(AlertType.Avatar, 1);
            AlertService.AddAlert(AlertType.JetTrail, 1);
            AlertService.AddAlert(AlertType.Skin, 1);
            AlertService.AddAlert(AlertType.Badge, 1);
            AlertService.AddAlert(AlertType.Badge, 11);
            AlertService.AddAlert(AlertType.Badge, 39);
            AlertService.AddAlert(AlertType.Badge, 110);
        }
        
        [DebugButton]
        public void ClearAlerts()
        {
            // Empties each alert collection in the cached preferences in place. The keys stay, and
            // only their contents are cleared.
            foreach (var alert in PlayerCache.UserData.Preferences.Alerts)
            {
                alert.Value.Clear();
            }

            // Saves the edited preferences through the client API. The callback ignores the
            // response, so a failed save goes unreported here.
            _clientAPIService.SaveUserPreferences(PlayerCache.UserData.Preferences, (response) =>
            {
                return;
            });
        }

        [DebugButton]
        public void ChangeLanguage()
        {
            // Steps to the next language in the list, wrapping around at the end. For example,
            // with 3 languages and the current one at index 2, (2 + 1) % 3 = 0 selects the first.
            // If the current language is not in the list, nothing changes.
            var allLanguages = LocalizationManager.GetAllLanguages(true);
            var current = LocalizationManager.CurrentLanguage;
            var currentIndex = allLanguages.IndexOf(current);
            if (currentIndex >= 0)
            {
                var next = allLanguages[(currentIndex + 1) % allLanguages.Count];
                LocalizationManager.CurrentLanguage = next;
                Logger.Log("Language set to " + next);
            }
        }

        /// <summary>
        /// Static because it uses no instance state. The Unity object check treats a missing or
        /// destroyed attacher as false, so nothing is attached when no JetTrailAttacher is found.
        /// </summary>
        private static void UpdateHRTrail(int jetTrailID)
        {
            JetTrailAttacher _jetTrailAttacher = UnityEngine.Object.FindObjectOfType<JetTrailAttacher>();
            if(_jetTrailAttacher)
            {
                _jetTrailAttacher.AttachJetTrail(jetTrailID);
            }
        }
    }
}
