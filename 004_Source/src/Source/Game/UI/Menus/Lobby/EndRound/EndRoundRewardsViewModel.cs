/*
 * Gives the end-round screen read-only data from injected services: profile level, XP, valor and
 * weapon types from the player cache, local player avatar, skin and weapon IDs from the client
 * service, the last local loadout, and the injected round stats. Each property reads its source on
 * every access instead of caching a value. NewBounty compares the current bounty slots with the
 * round stats' earlier snapshot. Initialize logs the dependencies that injection left null.
 * Dispose drops all references, so the properties must not be read after it.
 */
using System;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;
using Source.Core.ArmajetClientService;
using Source.Core.WebServices.Data;
using Source.Core.Caches;
using DependencyInjection = SYBEVAN.DependencyInjection;

namespace Source.Game.UI.Menus.Lobby.EndRound
{
    public sealed class EndRoundRewardsViewModel : IEndRoundRewardsViewModel, DependencyInjection.IInitialize, IDisposable
    {
        private IArmajetClientService _clientService;
        private ArmajetClientLoadouts _clientLoadouts;
        private IPlayerCache _playerCache;
        private RoundEndStats _roundStats;
        private ISBMLog _logger;

        [DependencyInjection.Inject]
        private IArmajetClientService ZalbenexClientService { set { _clientService = value; } }
        [DependencyInjection.Inject]
        private ArmajetClientLoadouts ZalbenexClientLoadouts { set { _clientLoadouts = value; } }
        [DependencyInjection.Inject]
        private IPlayerCache PlayerCache { set { _playerCache = value; } }
        [DependencyInjection.Inject]
        private RoundEndStats RoundStats { set { _roundStats = value; } }
        [DependencyInjection.Inject]
        private ISBMLog Logger { set { _logger = value; } }
        
        public RoundEndStats RoundEndStats { get { return _roundStats; } }
        /// <summary>
        /// Computed on each read, so two reads can differ if the cache changes in between.
        /// </summary>
        public BountySlot NewBounty { get { return GetFilledBountySlot(); } }
        /// <summary>
        /// These chain through UserData.Profile without null checks, so they require the player
        /// cache to hold user data.
        /// </summary>
        public int LevelID { get { return _playerCache.UserData.Profile.LevelID; } }
        public int XP { get { return _playerCache.UserData.Profile.XP; } }
        public int Valor { get { return _playerCache.UserData.Profile.Valor; } }
        public PlayerWeaponType[] WeaponTypes { get { return _playerCache.UserData.WeaponTypes; } }
        public int LocalPlayerAvatarID { get { return _clientService.LocalPlayer.AvatarID; } }
        public int LocalPlayerSkinID { get { return _clientService.LocalPlayer.SkinID; } }
        public int LocalPlayerWeaponID { get { return _clientService.LocalPlayer.PrimaryWeaponID; } }
        public NorviRio.Core.LoadoutInfo[] Loadouts { get { return _clientLoadouts.LastLocalLoadout; } }

        /// <summary>
        /// Only logs. It neither throws nor stops later property reads.
        /// </summary>
        public void Initialize()
        {
            if (_clientService == null)
            {
                _logger.LogError("_clientService is null!");
            }

            if (_clientLoadouts == null)
            {
                _logger.LogError("_clientLoadouts is null!");
            }

            if (_playerCache == null)
            {
                _logger.LogError("_playerCache is null!");
            }

            if (_roundStats == null)
            {
                _logger.LogError("_roundStats is null!");
            }

            if (_logger == null)
            {
                _logger.LogError("_logger is null!");
            }
        }
        
        public void Dispose()
        {
            _clientService = null;
            _clientLoadouts = null;
            _playerCache = null;
            _roundStats = null;
            _logger = null;
        }

        /// <summary>
        /// Checks slot numbers 1 through 3 in order and returns the first slot that is full now but
        /// was not full in PreviousBounties, which is indexed by the same slot numbers. Returns
        /// null when no slot changed.
        /// </summary>
        private BountySlot GetFilledBountySlot()
        {
            BountySlot updatedSlot = null;

            // We currently do not have a check to make sure the player cache within this instance is clear
            // of bounty slots beyond three, so just iterate through them
            const int maxBountySlots = 3;
            for (int i = 1; i <= maxBountySlots; ++i)
            {
                BountySlot playerBounty = _playerCache.GetBountySlot(i);
                // For example, if slots 1 and 2 were already full and slot 3 is now full too,
                // slots 1 and 2 fail the second test and slot 3 is returned.
                if (playerBounty.IsFull && !_roundStats.PreviousBounties[i].IsFull)
                {
                    updatedSlot = playerBounty;
                    break;
                }
            }

            return updatedSlot;
        }
    }
}
