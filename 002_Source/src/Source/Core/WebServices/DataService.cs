/*
 * Caches the game's static data tables for lookups from many threads. Configure takes one
 * StaticData object and keeps it for the list properties. Under a write lock it builds a fresh
 * ID-keyed dictionary per table. In the same pass it links weapons to their weapon types, attaches
 * weapon goals to those types, parses game mode map lists, caches directive enums and sums
 * challenge levels. The Get methods then take the read lock and either look an entry up by ID or
 * scan a list for the rarity-0 base entry of a type. Dispose drops the listed dictionaries and the
 * StaticData reference.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Threading;
using SYBEVAN.Utility;
using SYBEVAN.WebServices.Data;
using SYBEVAN.Logging;

namespace Source.Core.WebServices
{
    /// <summary>
    /// Read-mostly cache behind IDataService. Configure writes it, and every property and Get
    /// method reads it under the shared lock.
    /// </summary>
    public sealed class DataService : IDataService, IDisposable
    {
        /// <summary>
        /// Guards _staticData, the dictionaries and _totalChallengeLevelCount. Configure swaps them
        /// under the write lock and each getter reads under the read lock, so no reader sees a
        /// half-built set of tables. It is created with the default no-recursion policy, so a
        /// member holding the lock must not call another locked member of this class.
        /// </summary>
        private ReaderWriterLockSlim _lock;

        /// <summary>
        /// The object last passed to Configure. The list properties and the GetBase scans read its
        /// lists directly, while the dictionaries below index those same list entries by ID.
        /// </summary>
        private Data.StaticData _staticData;
        private ISBMLog _logger;
        /// <summary>
        /// One dictionary per table, keyed by each entry's ID. Configure replaces every one of them
        /// with a new instance on each call, so entries from an earlier call do not carry over.
        /// </summary>
        private Dictionary<int, Data.Avatar> _avatars;
        private Dictionary<int, Data.Badge> _badges;
        private Dictionary<int, Data.BadgeCategory> _badgeCategories;
        private Dictionary<int, Data.Challenge> _challenges;
        private Dictionary<int, Data.ChallengeCategory> _challengeCategories;
        /// <summary>
        /// Sum of the challenges' Levels, computed in Configure and served by
        /// TotalChallengeLevelCount.
        /// </summary>
        private int _totalChallengeLevelCount;
        private Dictionary<int, DirectiveData> _directives;
        private Dictionary<int, Data.RoomConfig> _roomConfigs;
        private Dictionary<int, Data.GameMode> _gameModes;
        private Dictionary<int, Data.Level> _levels;
        private Dictionary<int, Data.Map> _maps;
        private Dictionary<int, Data.Medal> _medals;
        private Dictionary<int, Data.MedalCategory> _medalCategories;
        private Dictionary<int, Data.Perk> _perks;
        private Dictionary<int, Data.PerkCategory> _perkCategories;
        private Dictionary<int, Data.Playlist> _playlists;
        private Dictionary<int, Data.Rarity> _rarities;
        private Dictionary<int, StoreBundleData> _storeBundles;
        private Dictionary<int, StoreBundleCategoryData> _storeBundleCategories;
        private Dictionary<int, Data.Weapon> _weapons;
        private Dictionary<int, Data.WeaponCategory> _weaponCategories;
        private Dictionary<int, Data.WeaponType> _weaponTypes;
        private Dictionary<int, Data.WeaponRecipe> _weaponRecipes;
        private Dictionary<int, Data.Pack> _packs;
        private Dictionary<int, Data.AvatarSkinData> _avatarSkins;
        private Dictionary<int, Data.AvatarTypeData> _avatarTypes;
        private Dictionary<int, Data.JetTrailData> _jetTrails;

        #region Properties

        /// <summary>
        /// Each list property returns the matching list from _staticData, or null before Configure
        /// and after Dispose. The read lock covers only fetching the list reference, so callers
        /// walk the list after the lock is released.
        /// </summary>
        public List<Data.Avatar> Avatars { get { _lock.EnterReadLock(); try { return _staticData != null ? _staticData.Avatars : default; } finally { _lock.ExitReadLock(); } } }
        public List<Data.AvatarTypeData> AvatarTypes { get { _lock.EnterReadLock(); try { return _staticData != null ? _staticData.AvatarTypes : default; } finally { _lock.ExitReadLock(); } } }
        public List<Data.AvatarSkinData> AvatarSkins { get { _lock.EnterReadLock(); try { return _staticData != null ? _staticData.AvatarSkins : default; } finally { _lock.ExitReadLock(); } } }
        public List<Data.JetTrailData> JetpackTrails { get { _lock.EnterReadLock(); try { return _staticData != null ? _staticData.JetTrails : default; } finally { _lock.ExitReadLock(); } } }
        public List<Data.BotData> Bots { get { _lock.EnterReadLock(); try { return _staticData != null ? _staticData.Bots : default; } finally { _lock.ExitReadLock(); } } }
        public List<Data.Badge> Badges { get { _lock.EnterReadLock(); try { return _staticData != null ? _staticData.Badges : default; } finally { _lock.ExitReadLock(); } } }
        public List<Data.BadgeCategory> BadgeCategtories { get { _lock.EnterReadLock(); try { return _staticData != null ? _staticData.BadgeCategories : default; } finally { _lock.ExitReadLock(); } } }
        public List<Data.Challenge> Challenges { get { _lock.EnterReadLock(); try { return _staticData != null ? _staticData.Challenges : default; } finally { _lock.ExitReadLock(); } } }
        /// <summary>
        /// Stays 0 until Configure runs, since an int field starts at zero.
        /// </summary>
        public int TotalChallengeLevelCount { get { _lock.EnterReadLock(); try { return _totalChallengeLevelCount; } finally { _lock.ExitReadLock(); } } }
        public List<Data.ChallengeCategory> ChallengeCategories { get { _lock.EnterReadLock(); try { return _staticData != null ? _staticData.ChallengeCategories : default; } finally { _lock.ExitReadLock(); } } }
        /// <summary>
        /// The ?. form here gives the same null result as the != null ? : default form in the
        /// neighbouring properties.
        /// </summary>
        public List<DirectiveData> Directives { get { _lock.EnterReadLock(); try { return _staticData?.Directives; } finally { _lock.ExitReadLock(); } } }
        public List<Data.RoomConfig> RoomConfigs { get { _lock.EnterReadLock(); try { return _staticData != null ? _staticData.Configs : default; } finally { _lock.ExitReadLock(); } } }
        public List<Data.GameMode> GameModes { get { _lock.EnterReadLock(); try { return _staticData != null ? _staticData.GameModes : default; } finally { _lock.ExitReadLock(); } } }
        public List<Data.Level> Levels { get { _lock.EnterReadLock(); try { return _staticData != null ? _staticData.Levels : default; } finally { _lock.ExitReadLock(); } } }
        public List<Data.Map> Maps { get { _lock.EnterReadLock(); try { return _staticData != null ? _staticData.Maps : default; } finally { _lock.ExitReadLock(); } } }
        public List<Data.Medal> Medals { get { _lock.EnterReadLock(); try { return _staticData != null ? _staticData.Medals : default; } finally { _lock.ExitReadLock(); } } }
        public List<Data.MedalCategory> MedalCategories { get { _lock.EnterReadLock(); try { return _staticData != null ? _staticData.MedalCategories : default; } finally { _lock.ExitReadLock(); } } }
        public List<Data.Perk> Perks { get { _lock.EnterReadLock(); try { return _staticData != null ? _staticData.Perks : default; } finally { _lock.ExitReadLock(); } } }
        public List<Data.PerkCategory> PerkCategories { get { _lock.EnterReadLock(); try { return _staticData != null ? _staticData.PerkCategories : default; } finally { _lock.ExitReadLock(); } } }
        public List<Data.Playlist> Playlists { get { _lock.EnterReadLock(); try { return _staticData != null ? _staticData.Playlists : default; } finally { _lock.ExitReadLock(); } } }
        public List<Data.Rarity> Rarities { get { _lock.EnterReadLock(); try { return _staticData != null ? _staticData.Rarities : default; } finally { _lock.ExitReadLock(); } } }
        public List<StoreBundleData> StoreBundles { get { _lock.EnterReadLock(); try { return _staticData?.StoreBundles; } finally { _lock.ExitReadLock(); } } }
        public List<StoreBundleCategoryData> StoreBundleCategories { get { _lock.EnterReadLock(); try { return _staticData?.StoreBundleCategories; } finally { _lock.ExitReadLock(); } } }
        public int TotalArmoryCount { get { _lock.EnterReadLock(); try { return _staticData.Stats.TotalArmoryItems; } finally { _lock.ExitReadLock(); } } }
        public List<Data.Weapon> Weapons { get { _lock.EnterReadLock(); try { return _staticData != null ? _staticData.Weapons : default; } finally { _lock.ExitReadLock(); } } }
        public List<Data.WeaponCategory> WeaponCategories { get { _lock.EnterReadLock(); try { return _staticData != null ? _staticData.WeaponCategories : default; } finally { _lock.ExitReadLock(); } } }
        public string CDNURL { get { _lock.EnterReadLock(); try { return _staticData?.CDNURL; } finally { _lock.ExitReadLock(); } } set { _lock.EnterReadLock(); try { _staticData.CDNURL = value; } finally { _lock.ExitReadLock(); } } }
        public string StoreURL { get { _lock.EnterReadLock(); try { return _staticData?.StoreURL; } finally { _lock.ExitReadLock(); } } }
        public List<Data.WeaponType> WeaponTypes { get { _lock.EnterReadLock(); try { return _staticData?.WeaponTypes; } finally { _lock.ExitReadLock(); } } }
        public List<Data.Pack> Packs { get { _lock.EnterReadLock(); try { return _staticData?.Packs; } finally { _lock.ExitReadLock(); } } }
        public string ClientIP { get { _lock.EnterReadLock(); try { return _staticData?.ClientIP; } finally { _lock.ExitReadLock(); } } }

        #endregion

        #region Lifecycle

        /// <summary>
        /// Only stores the logger and creates the lock. Every table stays null until Configure is
        /// called.
        /// </summary>
        public DataService(ISBMLog logger)
        {
            _logger = logger;
            _lock = new ReaderWriterLockSlim();
        }

        /// <summary>
        /// Empties and drops the dictionaries named below, then drops the StaticData reference so
        /// the list properties return null again.
        /// </summary>
        public void Dispose()
        {
            // Dispose all of our collections.
            ClearCollection(ref _avatars);
            ClearCollection(ref _badges);
            ClearCollection(ref _badgeCategories);
            ClearCollection(ref _challenges);
            ClearCollection(ref _challengeCategories);
            ClearCollection(ref _directives);
            ClearCollection(ref _roomConfigs);
            ClearCollection(ref _gameModes);
            ClearCollection(ref _levels);
            ClearCollection(ref _maps);
            ClearCollection(ref _medals);
            ClearCollection(ref _medalCategories);
            ClearCollection(ref _perks);
            ClearCollection(ref _perkCategories);
            ClearCollection(ref _playlists);
            ClearCollection(ref _rarities);
            ClearCollection(ref _storeBundles);
            ClearCollection(ref _weapons);
            ClearCollection(ref _weaponCategories);
            ClearCollection(ref _weaponRecipes);
            ClearCollection(ref _packs);

            _staticData = null;
        }

        /// <summary>
        /// Rebuilds every lookup table from staticData in one write-locked pass. The order matters:
        /// weapon types are indexed before weapons are linked to them and before weapon goals are
        /// attached.
        /// </summary>
        public void Configure(Data.StaticData staticData)
        {
            // The lock is taken before any field changes and released in finally, so readers wait
            // for the whole rebuild, and an exception anywhere below still frees the lock.
            _lock.EnterWriteLock();

            try
            {
                _staticData = staticData;
                // Each dictionary is presized to its list's count, and a null list gives capacity
                // 0 through ?.Count ?? 0. For example, 40 badges give capacity 40, so the adds
                // below need no resize.
                _avatars = new Dictionary<int, Data.Avatar>(_staticData.Avatars?.Count ?? 0);
                _badges = new Dictionary<int, Data.Badge>(_staticData.Badges?.Count ?? 0);
                _badgeCategories = new Dictionary<int, Data.BadgeCategory>(_staticData.BadgeCategories?.Count ?? 0);
                _challenges = new Dictionary<int, Data.Challenge>(_staticData.Challenges?.Count ?? 0);
                _challengeCategories = new Dictionary<int, Data.ChallengeCategory>(_staticData.ChallengeCategories?.Count ?? 0);
                _directives = new Dictionary<int, DirectiveData>(_staticData.Directives?.Count ?? 0);
                _roomConfigs = new Dictionary<int, Data.RoomConfig>(_staticData.Configs?.Count ?? 0);
                _gameModes = new Dictionary<int, Data.GameMode>(_staticData.GameModes?.Count ?? 0);
                _levels = new Dictionary<int, Data.Level>(_staticData.Levels?.Count ?? 0);
                _maps = new Dictionary<int, Data.Map>(_staticData.Maps?.Count ?? 0);
                _medals = new Dictionary<int, Data.Medal>(_staticData.Medals?.Count ?? 0);
                _medalCategories = new Dictionary<int, Data.MedalCategory>(_staticData.MedalCategories?.Count ?? 0);
                _perks = new Dictionary<int, Data.Perk>(_staticData.Perks?.Count ?? 0);
                _perkCategories = new Dictionary<int, Data.PerkCategory>(_staticData.PerkCategories?.Count ?? 0);
                _playlists = new Dictionary<int, Data.Playlist>(_staticData.Playlists?.Count ?? 0);
                _rarities = new Dictionary<int, Data.Rarity>(_staticData.Rarities?.Count ?? 0);
                _weapons = new Dictionary<int, Data.Weapon>(_staticData.Weapons?.Count ?? 0);
                _storeBundles = new Dictionary<int, StoreBundleData>(_staticData.StoreBundles?.Count ?? 0);
                _storeBundleCategories = new Dictionary<int, StoreBundleCategoryData>(_staticData.StoreBundleCategories?.Count ?? 0);
                _weaponCategories = new Dictionary<int, Data.WeaponCategory>(_staticData.WeaponCategories?.Count ?? 0);
                _weaponTypes = new Dictionary<int, Data.WeaponType>(_staticData.WeaponTypes?.Count ?? 0);
                _weaponRecipes = new Dictionary<int, Data.WeaponRecipe>(_staticData.WeaponRecipes?.Count ?? 0);
                _packs = new Dictionary<int, Data.Pack>(_staticData.Packs?.Count ?? 0);
                _avatarSkins = new Dictionary<int, Data.AvatarSkinData>(_staticData.AvatarSkins?.Count ?? 0);
                _avatarTypes = new Dictionary<int, Data.AvatarTypeData>(_staticData.AvatarTypes?.Count ?? 0);
                _jetTrails = new Dictionary<int, Data.JetTrailData>(_staticData.JetTrails?.Count ?? 0);

                if (_staticData != null)
                {
                    // Populate our collections to greatly improve server performance.
                    PopulateCollection(_staticData.Avatars, _avatars);

                    // Reused as the loop bound by each hand-written pass below.
                    int count;

                    if (_avatars != null && _staticData.Avatars != null)
                    {
                        count = _staticData.Avatars.Count;
                        for (int a = 0; a < count; a++)
                        {
                            Data.Avatar avatar = _staticData.Avatars[a];
                            if (avatar != null)
                            {
                                if (!_avatars.ContainsKey(avatar.ID))
                                {
                                    _avatars.Add(avatar.ID, avatar);
                                }
                            }
                        }
                    }

                    // PopulateCollection logs and skips null entries and repeated IDs, so each
                    // table keeps the first entry for an ID.
                    PopulateCollection(_staticData.Badges, _badges);
                    PopulateCollection(_staticData.BadgeCategories, _badgeCategories);
                    PopulateCollection(_staticData.Challenges, _challenges);
                    PopulateCollection(_staticData.ChallengeCategories, _challengeCategories);

                    // Reset so a second Configure starts the sum from zero instead of adding onto
                    // the previous total.
                    _totalChallengeLevelCount = 0;

                    if (_challenges != null && _staticData.Challenges != null)
                    {
                        count = _challenges.Count;
                        for (var i = 0; i < count; i++)
                        {
                            _totalChallengeLevelCount += _staticData.Challenges[i].Levels;
                        }
                    }

                    PopulateCollection(_staticData.Configs, _roomConfigs);
                    // Directives are indexed first, then each list entry gets its enum cache built
                    // below.
                    PopulateCollection(_staticData.Directives, _directives);

                    if (_directives != null && _staticData.Directives != null)
                    {
                        count = _staticData.Directives.Count;
                        for (int i = 0; i < count; i++)
                        {
                            // Runs for every entry in the directive list, including any that
                            // PopulateCollection rejected as duplicates, and passes the logger
                            // along.
                            _staticData.Directives[i].CacheStringsToEnums(_logger);
                        }
                    }

                    PopulateCollection(_staticData.GameModes, _gameModes);

                    if (_gameModes != null && _staticData.GameModes != null)
                    {
                        count = _staticData.GameModes.Count;
                        for (int i = 0; i < count; i++)
                        {
                            Data.GameMode gameMode = _staticData.GameModes[i];
                            // MapList goes to the parse utility, which writes its result by ref
                            // into this game mode's ParsedMapIDs field. That is the same object
                            // the game mode dictionary holds, so GetGameMode returns it already
                            // parsed.
                            ParseUtility.ParseCommaDelimitedIntString(_logger, gameMode.MapList, ref gameMode.ParsedMapIDs);
                        }
                    }

                    PopulateCollection(_staticData.Levels, _levels);
                    PopulateCollection(_staticData.Maps, _maps);
                    PopulateCollection(_staticData.Medals, _medals);
                    PopulateCollection(_staticData.MedalCategories, _medalCategories);
                    PopulateCollection(_staticData.PerkCategories, _perkCategories);
                    PopulateCollection(_staticData.Playlists, _playlists);
                    PopulateCollection(_staticData.Rarities, _rarities);
                    PopulateCollection(_staticData.StoreBundles, _storeBundles);
                    PopulateCollection(_staticData.StoreBundleCategories, _storeBundleCategories);
                    PopulateCollection(_staticData.WeaponCategories, _weaponCategories);
                    // Weapon types must be indexed before the weapon loop below looks them up.
                    // Moving this line after that loop would leave every weapon with a
                    // WeaponTypeID above 0 with a null WeaponType and an error log.
                    PopulateCollection(_staticData.WeaponTypes, _weaponTypes);
                    PopulateCollection(_staticData.WeaponRecipes, _weaponRecipes);
                    PopulateCollection(_staticData.Packs, _packs);
                    PopulateCollection(_staticData.Perks, _perks);

                    // These back GetAvatarType, GetAvatarSkin and GetJetTrail, which read their
                    // dictionaries without a null check.
                    PopulateCollection(_staticData.AvatarTypes, _avatarTypes);
                    PopulateCollection(_staticData.AvatarSkins, _avatarSkins);
                    PopulateCollection(_staticData.JetTrails, _jetTrails);


                    // Weapons are added by hand instead of through PopulateCollection, so each one
                    // can be linked to its WeaponType as it goes in.
                    count = _staticData.Weapons.Count;
                    for (int w = 0; w < count; w++)
                    {
                        Data.Weapon weapon = _staticData.Weapons[w];
                        if (weapon != null)
                        {
                            // A WeaponTypeID of 0 or below skips the lookup and leaves the
                            // weapon's WeaponType as it already was.
                            if (weapon.WeaponTypeID > 0)
                            {
                                // On a miss, TryGetValue yields null, so WeaponType is set to null
                                // and the error below is logged with both IDs.
                                _weaponTypes.TryGetValue(weapon.WeaponTypeID, out Data.WeaponType weaponType);
                                weapon.WeaponType = weaponType;
                                if (weapon.WeaponType == null)
                                {
                                    _logger.LogError("Unable to find weapon type! Weapon: {0} WeaponTypeID: {1}", weapon.ID, weapon.WeaponTypeID);
                                }
                            }

                            // Dictionary.Add throws ArgumentException on a repeated weapon ID.
                            // That exception leaves Configure through the finally, so the write
                            // lock is still released.
                            _weapons.Add(weapon.ID, weapon);
                        }
                        else
                        {
                            // A null entry is logged with its list index and is not indexed.
                            _logger.LogError("Invalid weapon found! Iter: {0}", w);
                        }
                    }

                    // Runs after the weapon types are in _weaponTypes and attaches each goal to
                    // the type whose ID it names.
                    count = _staticData.WeaponGoals.Count;
                    for (var i = 0; i < count; ++i)
                    {
                        var weaponGoal = _staticData.WeaponGoals[i];
                        // A goal whose WeaponTypeID matches no weapon type is skipped without a
                        // log.
                        if (_weaponTypes.TryGetValue(weaponGoal.WeaponTypeID, out Data.WeaponType weaponType))
                        {
                            // Stored under WeaponLevelID, so a later goal for the same type and
                            // level replaces an earlier one.
                            weaponType.WeaponGoals[weaponGoal.WeaponLevelID] = weaponGoal;
                        }
                    }
                }
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Empties the dictionary and, through ref, sets the caller's field to null. A dictionary
        /// that is null or already empty is left unchanged, field included.
        /// </summary>
        private static void ClearCollection<T>(ref Dictionary<int, T> collection) where T : Data.BaseData
        {
            if (collection != null && collection.Count > 0)
            {
                collection.Clear();
                collection = null;
            }
        }

        /// <summary>
        /// Indexes a list by ID into the given dictionary. Null entries are logged by index and
        /// skipped. For a repeated ID the first entry stays and later ones are logged. For example,
        /// IDs 5, 9, 5 at indexes 0 to 2 give keys 5 and 9, with entry 0 under key 5 and a
        /// duplicate log for index 2.
        /// </summary>
        private void PopulateCollection<T>(List<T> assets, Dictionary<int, T> collection) where T : Data.BaseData
        {
            if (collection != null)
            {
                if (assets != null && assets.Count > 0)
                {
                    int count = assets.Count;
                    for (int i = 0; i < count; i++)
                    {
                        T asset = assets[i];
                        if (asset != null)
                        {
                            // Check to see if this asset already exists.
                            if (!collection.TryGetValue(asset.ID, out T result))
                            {
                                // No data exists for this already, so add it.
                                collection.Add(asset.ID, asset);
                            }
                            else
                            {
                                _logger.LogError("Duplicate data found: Index: {0} ID: {1} Type: {2}", i, asset.ID, typeof(T));
                            }
                        }
                        else
                        {
                            _logger.LogError("Invalid object at index: {0} Type: {1}", i, typeof(T));
                        }
                    }
                }
                else
                {
                    // assets?.Count ?? -1 logs -1 for a null list and 0 for an empty one, so the
                    // log tells the two apart. In both cases nothing is added.
                    _logger.LogError("No assets of type! Type: {0} Asset Count: {1}", typeof(T), assets?.Count ?? -1);
                }
            }
            else
            {
                // Configure creates each dictionary before populating it, so it never reaches this
                // branch.
                _logger.LogError("Invalid collections found! Type: {0}", typeof(T));
            }
        }

        #endregion

        #region Getters

        private int GenerateHash(int id, int variantID)
        {
            return (short)(id | (variantID << 12));
        }

        /// <summary>
        /// Looks the ID up under the read lock. It returns null, the default for a reference type,
        /// when Configure has not run or the ID is absent. The single-ID getters that check their
        /// dictionary for null follow this same pattern.
        /// </summary>
        public Data.Avatar GetAvatar(int id)
        {
            _lock.EnterReadLock();

            try
            {
                Data.Avatar avatar = default;
                if (_avatars != null)
                {
                    _avatars.TryGetValue(id, out avatar);
                }
                return avatar;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        public Data.Badge GetBadge(int id)
        {
            _lock.EnterReadLock();

            try
            {
                Data.Badge badge = default;
                if (_badges != null)
                {
                    _badges.TryGetValue(id, out badge);
                }
                return badge;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        public Data.BadgeCategory GetBadgeCategory(int id)
        {
            _lock.EnterReadLock();

            try
            {
                Data.BadgeCategory category = default;
                if (_badgeCategories != null)
                {
                    _badgeCategories.TryGetValue(id, out category);
                }
                return category;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        public Data.Challenge GetChallenge(int id)
        {
            _lock.EnterReadLock();

            try
            {
                Data.Challenge category = default;
                if (_challenges != null)
                {
                    _challenges.TryGetValue(id, out category);
                }
                return category;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        public Data.ChallengeCategory GetChallengeCategory(int id)
        {
            _lock.EnterReadLock();

            try
            {
                Data.ChallengeCategory category = default;
                if (_challengeCategories != null)
                {
                    _challengeCategories.TryGetValue(id, out category);
                }
                return category;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }
        /// <summary>
        /// The ?. skips the lookup entirely before Configure, leaving directive null. A directive
        /// returned here has already had CacheStringsToEnums run on it in Configure.
        /// </summary>
        public DirectiveData GetDirectiveData(int directiveID)
        {
            _lock.EnterReadLock();
            try
            {
                DirectiveData directive = default;
                _directives?.TryGetValue(directiveID, out directive);
                return directive;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }
        /// <summary>
        /// The returned game mode already carries the ParsedMapIDs filled in by Configure.
        /// </summary>
        public Data.GameMode GetGameMode(int id)
        {
            _lock.EnterReadLock();

            try
            {
                Data.GameMode gameMode = default;
                if (_gameModes != null)
                {
                    _gameModes.TryGetValue(id, out gameMode);
                }
                return gameMode;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Lookup by level ID. It returns null before Configure or for an unknown ID.
        /// </summary>
        public Data.Level GetLevel(int id)
        {
            _lock.EnterReadLock();

            try
            {
                Data.Level level = default;
                if (_levels != null)
                {
                    _levels.TryGetValue(id, out level);
                }
                return level;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        public Data.Map GetMap(int id)
        {
            _lock.EnterReadLock();

            try
            {
                Data.Map map = default;
                if (_maps != null)
                {
                    _maps.TryGetValue(id, out map);
                }
                return map;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        public Data.Medal GetMedal(int id)
        {
            _lock.EnterReadLock();

            try
            {
                Data.Medal medal = default;
                if (_medals != null)
                {
                    _medals.TryGetValue(id, out medal);
                }
                return medal;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        public Data.MedalCategory GetMedalCategory(int id)
        {
            _lock.EnterReadLock();

            try
            {
                Data.MedalCategory category = default;
                if (_medalCategories != null)
                {
                    _medalCategories.TryGetValue(id, out category);
                }
                return category;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        public Data.Perk GetPerk(int id)
        {
            _lock.EnterReadLock();

            try
            {
                Data.Perk item = default;
                if (_perks != null)
                {
                    _perks.TryGetValue(id, out item);
                }
                return item;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        public Data.PerkCategory GetPerkCategory(int id)
        {
            _lock.EnterReadLock();

            try
            {
                Data.PerkCategory category = default;
                if (_perkCategories != null)
                {
                    _perkCategories.TryGetValue(id, out category);
                }
                return category;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        public Data.Playlist GetPlaylist(int id)
        {
            _lock.EnterReadLock();

            try
            {
                Data.Playlist playlist = default;
                if (_playlists != null)
                {
                    _playlists.TryGetValue(id, out playlist);
                }
                return playlist;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        public Data.Rarity GetRarity(int id)
        {
            _lock.EnterReadLock();

            try
            {
                Data.Rarity rarity = default;
                if (_rarities != null)
                {
                    _rarities.TryGetValue(id, out rarity);
                }
                return rarity;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Room configs come from StaticData.Configs, so they are keyed by the IDs in that list.
        /// </summary>
        public Data.RoomConfig GetRoomConfig(int id)
        {
            _lock.EnterReadLock();

            try
            {
                Data.RoomConfig config = default;
                if (_roomConfigs != null)
                {
                    _roomConfigs.TryGetValue(id, out config);
                }
                return config;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Uses ?. on the dictionary, so before Configure the lookup is skipped and null is
        /// returned.
        /// </summary>
        public StoreBundleData GetStoreBundleData(int id)
        {
            _lock.EnterReadLock();

            try
            {
                StoreBundleData bundle = default;
                _storeBundles?.TryGetValue(id, out bundle);
                return bundle;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        public StoreBundleCategoryData GetStoreBundleCategoryData(int id)
        {
            _lock.EnterReadLock();

            try
            {
                StoreBundleCategoryData bundleCategory = default;
                _storeBundleCategories?.TryGetValue(id, out bundleCategory);
                return bundleCategory;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// The returned weapon has its WeaponType linked in Configure when its WeaponTypeID was
        /// found among the weapon types.
        /// </summary>
        public Data.Weapon GetWeapon(int id)
        {
            _lock.EnterReadLock();

            try
            {
                Data.Weapon weapon = default;
                if (_weapons != null)
                {
                    _weapons.TryGetValue(id, out weapon);
                }
                return weapon;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        public Data.WeaponCategory GetWeaponCategory(int id)
        {
            _lock.EnterReadLock();

            try
            {
                Data.WeaponCategory category = default;
                if (_weaponCategories != null)
                {
                    _weaponCategories.TryGetValue(id, out category);
                }
                return category;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// The returned weapon type holds the WeaponGoals that Configure attached by level.
        /// </summary>
        public Data.WeaponType GetWeaponType(int id)
        {
            _lock.EnterReadLock();

            try
            {
                Data.WeaponType type = default;
                if (_weaponTypes != null)
                {
                    _weaponTypes.TryGetValue(id, out type);
                }
                return type;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Scans the weapon list in order, not the dictionary, and returns the first non-null
        /// weapon with the given WeaponTypeID and RarityID 0, or null. For example, with entries
        /// (type 3, rarity 2), (type 3, rarity 0) and (type 3, rarity 0), a call for type 3 returns
        /// the second entry. Cost grows with the list length.
        /// </summary>
        public Data.Weapon GetBaseWeapon(int weaponTypeID)
        {
            _lock.EnterReadLock();

            try
            {
                Data.Weapon weapon = default;
                // _staticData is read without a null check, so this method needs Configure to have
                // run first.
                List<Data.Weapon> weapons = _staticData.Weapons;
                for (int i = 0; i < weapons.Count; i++)
                {
                    Data.Weapon checkWeapon = weapons[i];
                    if (checkWeapon != null && 
                        checkWeapon.WeaponTypeID == weaponTypeID && 
                        checkWeapon.RarityID == 0)
                    {
                        weapon = checkWeapon;
                        break;
                    }
                }

                return weapon;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Unlike the getters above, the dictionary is not null-checked, so this must run after
        /// Configure. An unknown recipe ID still gives null through TryGetValue.
        /// </summary>
        public Data.WeaponRecipe GetWeaponRecipe(int weaponRecipeID)
        {
            _lock.EnterReadLock();

            try
            {
                _weaponRecipes.TryGetValue(weaponRecipeID, out Data.WeaponRecipe weaponRecipe);
                return weaponRecipe;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Same precondition as GetWeaponRecipe: _packs is read directly, so Configure must have
        /// run. A missing ID leaves pack null.
        /// </summary>
        public Data.Pack GetPack(int packID)
        {
            _lock.EnterReadLock();

            try
            {
                Data.Pack pack = default;
                _packs.TryGetValue(packID, out pack);
                return pack;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Reads _avatarTypes directly, so this also needs Configure to have run. A missing ID
        /// returns null.
        /// </summary>
        public Data.AvatarTypeData GetAvatarType(int avatarTypeID)
        {
            _lock.EnterReadLock();

            try
            {
                _avatarTypes.TryGetValue(avatarTypeID, out Data.AvatarTypeData avatarType);
                return avatarType;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Same first-match scan as GetBaseWeapon, over the avatar list by AvatarTypeID and
        /// RarityID 0. List order decides which avatar is returned when several match.
        /// </summary>
        public Data.Avatar GetBaseAvatar(int avatarTypeID)
        {
            _lock.EnterReadLock();

            try
            {
                Data.Avatar avatar = default;
                List<Data.Avatar> avatars = _staticData.Avatars;
                for (int i = 0; i < avatars.Count; i++)
                {
                    Data.Avatar checkAvatar = avatars[i];
                    if (checkAvatar != null && 
                        checkAvatar.AvatarTypeID == avatarTypeID && 
                        checkAvatar.RarityID == 0)
                    {
                        avatar = checkAvatar;
                        break;
                    }
                }

                return avatar;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Reads _avatarSkins directly, so this needs Configure to have run. An unknown skin ID
        /// returns null.
        /// </summary>
        public Data.AvatarSkinData GetAvatarSkin(int skinID)
        {
            _lock.EnterReadLock();

            try
            {
                _avatarSkins.TryGetValue(skinID, out Data.AvatarSkinData skin);
                return skin;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Scans the skin list in order and returns the first non-null skin whose AvatarID equals
        /// the argument and whose RarityID is 0, or null. Like the other base scans, it reads
        /// _staticData without a null check.
        /// </summary>
        public Data.AvatarSkinData GetBaseSkin(int avatarID)
        {
            _lock.EnterReadLock();

            try
            {
                Data.AvatarSkinData skin = default;
                List<Data.AvatarSkinData> skins = _staticData.AvatarSkins;
                for (int i = 0; i < skins.Count; i++)
                {
                    Data.AvatarSkinData checkSkin = skins[i];
                    if (checkSkin != null && 
                        checkSkin.AvatarID == avatarID && 
                        checkSkin.RarityID == 0)
                    {
                        skin = checkSkin;
                        break;
                    }
                }

                return skin;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Reads _jetTrails directly, so this needs Configure to have run. An unknown trail ID
        /// returns null.
        /// </summary>
        public Data.JetTrailData GetJetTrail(int jetTrailID)
        {
            _lock.EnterReadLock();

            try
            {
                _jetTrails.TryGetValue(jetTrailID, out Data.JetTrailData jetTrail);
                return jetTrail;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        #endregion
    }
}
