/*
 * Turns kill and pickup events into rows of the scrolling kill log. Initialize registers the three
 * handlers and sets the flag that asynchronous sprite callbacks check; Dispose clears that flag
 * and unregisters. A kill between two different players first loads a weapon outline sprite
 * through LoadAsset and adds the row from its callback. Other kills are added at once with the
 * death icon. Pickup despawns for double damage and invisibility become one line of rich text with
 * coloured player and pickup names, and name colours depend on the local player captured from its
 * creation signal.
 */
using System;
using NorviRio.Core;
using Neon.Core.GameEngine;
using Source.Core.ArmajetClientService;
using Source.Core.ResourceServices;
using Source.Core.Util;
using Source.Game.Data;
using Source.Game.Objects.Pawns.Client;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;
using UnityEngine;

namespace Source.Game.UI.KillLog
{
    public sealed class KillLogController : IInitialize, IDisposable
    {
        [Inject] private PawnKilledSignal PawnKilledSignal { get; set; }
        [Inject] private CustomColors CustomColors { get; set; }
        [Inject] private LocalPawnCreatedSignal LocalPlayerCreatedSignal { get; set; }
        [Inject] private ScrollingKillLog ScrollingKillLog { get; set; }
        [Inject] private IVisualDataService VisualDataService { get; set; }
        [Inject] private ISBMLog Logger { get; set; }
        [Inject] private PickupDespawnedSignal PickupDespawnedSignal { get; set; }

        /// <summary>
        /// Placeholders: {0} player colour hex, {1} player name, {2} pickup colour hex, {3} pickup
        /// display name, giving a two-colour rich-text line.
        /// </summary>
        private const string PickupActivatedFormat = "<color=#{0}>{1}</color> picked up <color=#{2}>{3}</color>";
        private PawnFacade _localPlayer;
        private Sprite _deathIcon;
        private Sprite _killStreakIcon;
        private Sprite _invisibilityIcon;
        private Sprite _doubleDamageIcon;
        /// <summary>
        /// The asynchronous sprite callback checks this, so a load that finishes after Dispose adds
        /// no row.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// The installer passes the icons in this exact order; all four are Sprite, so swapped
        /// arguments still compile but show the wrong icons.
        /// </summary>
        public KillLogController(Sprite deathIcon, Sprite killStreakIcon, Sprite invisibilityIcon, Sprite doubleDamageIcon)
        {
            _deathIcon = deathIcon;
            _killStreakIcon = killStreakIcon;
            _invisibilityIcon = invisibilityIcon;
            _doubleDamageIcon = doubleDamageIcon;
        }

        public void Initialize()
        {
            PawnKilledSignal.Register(OnPawnKilledSignal);
            LocalPlayerCreatedSignal.Register(OnLocalPlayerCreated);
            PickupDespawnedSignal.Register(OnPickupDespawned);
            _initialized = true;
        }

        public void Dispose()
        {
            _initialized = false;
            PawnKilledSignal?.UnRegister(OnPawnKilledSignal);
            LocalPlayerCreatedSignal?.UnRegister(OnLocalPlayerCreated);
            PickupDespawnedSignal?.UnRegister(OnPickupDespawned);
        }

        /// <summary>
        /// Chooses the outline source by the first matching case. A weapon with a WeaponType uses
        /// its type's outline; otherwise ID 1001 uses the special-weapon outline; otherwise
        /// WeaponTypeID 0 uses the perk outline. When no load is started (null weapon, missing type
        /// visuals or no matching case), the callback runs at once with the death icon and
        /// fullyLoaded true, so the caller still gets a row.
        /// </summary>
        private void LoadAsset(Source.Core.WebServices.Data.Weapon weaponInfo, AssetLoadedHandler<Sprite> onAssetLoaded)
        {
            var startedLoading = false;
            if (weaponInfo != null)
            {
                if (weaponInfo.WeaponType != null)
                {
                    var weaponTypeVisuals = VisualDataService.GetWeaponType(weaponInfo.WeaponTypeID);
                    if (weaponTypeVisuals != null)
                    {
                        startedLoading = true;
                        VisualDataService.LoadWeaponOutline(weaponTypeVisuals, onAssetLoaded);
                    }
                    else
                    {
                        Logger.LogError("Missing visuals for WeaponID: {0}", weaponInfo.ID);
                    }
                }
                else if (weaponInfo.ID == 1001)
                {
                    var weaponVisuals = VisualDataService.GetWeapon(weaponInfo.ID);
                    startedLoading = true;
                    VisualDataService.LoadOutlineSpecialWeapons(weaponVisuals, onAssetLoaded);
                }
                else if (weaponInfo.WeaponTypeID == 0)
                {
                    startedLoading = true;
                    var weaponVisualData = VisualDataService.GetWeapon(weaponInfo.ID);
                    if (weaponVisualData.PerkVisualData != null)
                    {
                        VisualDataService.LoadPerkOutline(weaponVisualData.PerkVisualData, onAssetLoaded);
                    }
                    else
                    {
                        Logger.LogError("Missing perk visual ID for WeaponID: {0}", weaponInfo.ID);
                    }
                }
                else
                {
                    Logger.LogError("Missing visuals for WeaponID: {0} Weapon Type ID {1}", weaponInfo.ID, weaponInfo.WeaponTypeID);
                }
            }

            if (!startedLoading)
            {
                onAssetLoaded.Invoke(_deathIcon, true);
            }
        }

        /// <summary>
        /// Only double damage and invisibility have their own colours; any other type falls back to
        /// white with a warning.
        /// </summary>
        private Color GetPickupColor(SpawnItemType pickupType)
        {
            Color color;
            switch (pickupType)
            {
                case SpawnItemType.DoubleDamage:
                    color = CustomColors.DoubleDamageText;
                    break;
                case SpawnItemType.Invisibility:
                    color = CustomColors.InvisibilityText;
                    break;
                default:
                    color = Color.white;
                    Logger.LogWarning("Invalid pickupType to convert to hex: {0}", pickupType);
                    break;
            }
            return color;
        }
        
        /// <summary>
        /// Kept for name colouring; until this fires, UIUtilities is given a null local player.
        /// </summary>
        private void OnLocalPlayerCreated(PawnFacade localPlayer)
        {
            _localPlayer = localPlayer;
        }

        private void OnPawnKilledSignal(BasePlayerController victim, BasePlayerController instigator, KillInfo info)
        {
            // Names and colours are taken now, so the later callback uses the values from the
            // moment of the kill. A missing side gives an empty name and default(Color), which is
            // fully transparent black.
            var shooterColor = instigator != null ? UIUtilities.GetPlayerTextColor(_localPlayer, CustomColors, instigator) : default;
            var victimColor = victim != null ? UIUtilities.GetPlayerTextColor(_localPlayer, CustomColors, victim) : default;
            var victimName = victim != null ? victim.Name : string.Empty;
            var shooterName = instigator != null ? instigator.Name : string.Empty;
            // A streak of 3 or more adds the kill-streak prefix: 3 shows it, 2 does not.
            var isKillStreak = info.InstigatorsKillStreak >= 3;
            var prefixSprite = isKillStreak ? _killStreakIcon : null;

            // Only a kill between two different players waits for the weapon outline; a self-kill,
            // or one with a missing side, is added at once with the death icon.
            if (instigator != null && victim != null && instigator.PlayerID != victim.PlayerID)
            {
                LoadAsset(info.Weapon, (s, fullyLoaded) =>
                {
                    // A load that reports fullyLoaded false adds no row.
                    if (_initialized && fullyLoaded)
                    {
                        ScrollingKillLog.AddEntry(info.Weapon, shooterName, shooterColor, victimName, victimColor, s, prefixSprite);
                    }
                });
            }
            else
            {
                ScrollingKillLog.AddEntry(info.Weapon, shooterName, shooterColor, victimName, victimColor, _deathIcon, prefixSprite);
            }
        }

        private void OnPickupDespawned(PickupDespawnInfo info)
        {
            // Only pickups of type double damage or invisibility that have a collecting player are
            // logged.
            if (info._basePlayerController == null || (info._spawnItemType != SpawnItemType.DoubleDamage && info._spawnItemType != SpawnItemType.Invisibility))
            {
                return;
            }
            
            var visualData = VisualDataService.GetPickup(info._spawnItemType);
            var pickupColor = GetPickupColor(info._spawnItemType);
            // The player's name is coloured relative to the local player, the same way as in kill
            // rows.
            var playerColor = UIUtilities.GetPlayerTextColor(_localPlayer, CustomColors, info._basePlayerController).ToHex(false);
            var text = string.Format(PickupActivatedFormat, playerColor, info._basePlayerController.Name, pickupColor.ToHex(false), visualData.Name);
            Sprite prefixSprite;
            if (info._spawnItemType == SpawnItemType.DoubleDamage)
            {
                prefixSprite = _doubleDamageIcon;
            }
            else if (info._spawnItemType == SpawnItemType.Invisibility)
            {
                prefixSprite = _invisibilityIcon;
            }
            else
            {
                prefixSprite = null;
                Logger.LogError("Pickup has no supporting icon: " + info._spawnItemType);
            }
            
            // The pickup colour tints the prefix icon as well as the pickup name in the text.
            ScrollingKillLog.AddEntry(text, prefixSprite, pickupColor);
        }
    }
}
