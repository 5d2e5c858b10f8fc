/*
 * Builds end-of-round reward data for the UI from inspector-set values: old and new valor, player
 * level and XP, per-loadout weapon progress, local player assets and bounty flags. Each public
 * getter recomputes its result on every access, so inspector edits show up on the next read.
 * GetRoundEndStats and GetPreviousWeapons feed the old values into RoundEndStats, while the new
 * values are returned directly or through GetCurrentWeapons. NewBounty and Loadouts look up packs
 * and base weapons in the injected data service, so that service must be set before either is
 * read.
 */
using System.Collections.Generic;
using System.Linq;
using NorviRio.Core;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.ArmajetClientService;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.UI.Menus.Lobby.EndRound;
using UnityEngine;

namespace Source.Test.UI
{
    public sealed class TestEndRoundRewardsViewModel : SYBEVANBehaviour, IEndRoundRewardsViewModel
    {
        /// <summary>
        /// One weapon's progress before and after the round; the Old fields feed the
        /// previous-weapon dictionary and the New fields feed the current weapon array.
        /// </summary>
        [System.Serializable]
        private sealed class TestWeapon
        {
            [SerializeField] public int WeaponID;
            [SerializeField] public int OldLevel;
            [SerializeField] public int NewLevel;
            [SerializeField] public int OldXP;
            [SerializeField] public int NewXP;
            [SerializeField] public int OldBlueprints;
            [SerializeField] public int NewBlueprints;
        }
        
        /// <summary>
        /// A primary and secondary weapon pair; both entries are read in every loadout loop below.
        /// </summary>
        [System.Serializable]
        private sealed class TestLoadout
        {
            [SerializeField] public TestWeapon Primary;
            [SerializeField] public TestWeapon Secondary;
        }
        
        
        [Header("Valor")]
        [SerializeField] private int _oldValor;
        [SerializeField] private int _newValor;
        
        [Header("Player Level")]
        [SerializeField] private int _oldLevel;
        [SerializeField] private int _newLevel;
        [SerializeField] private int _oldXP;
        [SerializeField] private int _newXP;
        
        [Header("Weapons")]
        [SerializeField] private TestLoadout[] _loadouts;
        
        [Header("Player Assets")]
        [SerializeField] private int _localPlayerAvatarID;
        [SerializeField] private int _localPlayerSkinID;
        [SerializeField] private int _localPlayerWeaponID;
        
        [Header("Bounty")]
        [SerializeField] private bool _hasBounty;
        [SerializeField] private bool _wonRound;
        [SerializeField] private bool _killedTarget;
        
        [SerializeField] private int _slotID;
        [SerializeField] private BountyRarity _bountyRarity;

        // DI
        private IDataService _dataService;
        
        /// <summary>
        /// Filled by injection; only NewBounty and Loadouts use it.
        /// </summary>
        [Inject]
        private IDataService DataService
        {
            set => _dataService = value;
        }
        
        public RoundEndStats RoundEndStats => GetRoundEndStats();
        public int Valor => _newValor;
        public int LevelID => _newLevel;
        public int XP => _newXP;
        public PlayerWeaponType[] WeaponTypes => GetCurrentWeapons();
        public int LocalPlayerAvatarID => _localPlayerAvatarID;
        public int LocalPlayerSkinID => _localPlayerSkinID;
        public int LocalPlayerWeaponID => _localPlayerWeaponID;
        public BountySlot NewBounty => GetNewBounty();
        public LoadoutInfo[] Loadouts => GetLoadouts();

        /// <summary>
        /// Fills a fresh RoundEndStats on each call. ValorDelta is new minus old, so _oldValor 100
        /// and _newValor 130 give 30, and a drop gives a negative delta.
        /// </summary>
        private RoundEndStats GetRoundEndStats()
        {
            var stats = new RoundEndStats();
            stats.HasBounty = _hasBounty;
            stats.RoundResult = _wonRound ? RoundResult.Won : RoundResult.Lost;
            stats.KilledBounty = _killedTarget;
            stats.PreviousXP = _oldXP;
            stats.PreviousLevelID = _oldLevel;
            stats.ValorDelta = _newValor - _oldValor;

            stats.PreviousWeaponTypes = GetPreviousWeapons();
            
            return stats;
        }

        /// <summary>
        /// Picks the first pack whose rarity matches _bountyRarity; if none matches, it logs an
        /// error and falls back to pack ID 1 instead of failing.
        /// </summary>
        private BountySlot GetNewBounty()
        {
            int packID = 1;
            var pack = _dataService.Packs.FirstOrDefault(p => p.Rarity == _bountyRarity);
            if (pack != null)
            {
                packID = pack.ID;
            }
            else
            {
                LogError($"Couldn't find a pack with a rarity of: {_bountyRarity}");
            }
            
            var bounty = new BountySlot();
            bounty.SlotID = _slotID;
            bounty.PackID = packID;
            return bounty;
        }

        private LoadoutInfo[] GetLoadouts()
        {
            var list = new List<LoadoutInfo>();
            for (int i = 0; i < _loadouts.Length; i++)
            {
                int primaryID = _loadouts[i].Primary.WeaponID;
                int secondaryID = _loadouts[i].Secondary.WeaponID;
                
                // A loadout is kept only when both weapon IDs are above zero, so an unset slot
                // left at 0 drops the whole loadout from the result.
                if (primaryID > 0 && secondaryID > 0)
                {
                    list.Add(new LoadoutInfo(_dataService.GetBaseWeapon(primaryID), _dataService.GetBaseWeapon(secondaryID)));
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Keyed by weapon ID, with the first occurrence winning: loadouts (5,7) and (5,9) give
        /// keys 5, 7 and 9, and weapon 5 carries the old values from the first loadout.
        /// </summary>
        private Dictionary<int, PlayerWeaponType> GetPreviousWeapons()
        {
            var weapons = new Dictionary<int, PlayerWeaponType>();
            for (int i = 0; i < _loadouts.Length; i++)
            {
                var l = _loadouts[i];
                
                if (!weapons.ContainsKey(l.Primary.WeaponID))
                {
                    weapons.Add(l.Primary.WeaponID, new PlayerWeaponType
                    {
                        ID = l.Primary.WeaponID,
                        BluePrintsCollected = l.Primary.OldBlueprints,
                        LevelID = l.Primary.OldLevel,
                        XP = l.Primary.OldXP
                    });
                }
                
                if (!weapons.ContainsKey(l.Secondary.WeaponID))
                {
                    weapons.Add(l.Secondary.WeaponID, new PlayerWeaponType
                    {
                        ID = l.Secondary.WeaponID,
                        BluePrintsCollected = l.Secondary.OldBlueprints,
                        LevelID = l.Secondary.OldLevel,
                        XP = l.Secondary.OldXP
                    });
                }
            }
            return weapons;
        }

        private PlayerWeaponType[] GetCurrentWeapons()
        {
            // Two slots per loadout with no de-duplication: the primary goes at index i*2 and the
            // secondary at i*2+1. Two loadouts therefore give four entries, and index 2 holds the
            // second loadout's primary.
            var weaponTypes = new PlayerWeaponType[_loadouts.Length * 2];
            for (int i = 0; i < _loadouts.Length; i++)
            {
                var l = _loadouts[i];
                
                weaponTypes[i * 2] = new PlayerWeaponType
                {
                    ID = l.Primary.WeaponID,
                    BluePrintsCollected = l.Primary.NewBlueprints,
                    LevelID = l.Primary.NewLevel,
                    XP = l.Primary.NewXP
                };
                
                weaponTypes[i * 2 + 1] = new PlayerWeaponType
                {
                    ID = l.Secondary.WeaponID,
                    BluePrintsCollected = l.Secondary.NewBlueprints,
                    LevelID = l.Secondary.NewLevel,
                    XP = l.Secondary.NewXP
                };
            }
            return weaponTypes;
        }
    }
}
