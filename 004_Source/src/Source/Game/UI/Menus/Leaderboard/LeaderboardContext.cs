/*
 * Fetches the current leaderboard season from the client API and hands the cached result to
 * registered listeners. UpdateLeaderboard decides whether to send a request or to notify listeners
 * at once with what is already cached. OnCurrentSeasonReceived fills the single
 * LeaderboardContextData instance and then notifies. A request is sent only when the season data
 * is missing or has ended, or when LeaderboardRefreshSeconds have passed since the last successful
 * refresh. A waiting flag stops requests from overlapping, and nothing happens while FTUEService
 * reports active or while no handler is registered.
 */
using System;
using System.Collections.Generic;
using Source.Core.Caches;
using Source.Core.FTUE;
using Source.Core.WebServices;
using Source.Core.WebServices.Responses.User;
using Source.Core.WebServices.Data;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;

namespace Source.Game.UI.Menus.Leaderboard
{
    public sealed class LeaderboardContext : ILeaderboardContext
    {
        public LeaderboardContext()
        {
            // One data object is created here and reused for the lifetime of the context, so each
            // successful response overwrites its fields in place.
            _leaderboardData = new LeaderboardContextData();
        }
        
        /// <summary>
        /// These write-only injected properties only copy each service into a backing field that
        /// the rest of the class reads.
        /// </summary>
        [Inject] private IClientAPIService ApiService
        {
            set { _apiService = value; }
        }
        
        [Inject] private IPlayerCache PlayerCache
        {
            set { _playerCache = value; }
        }
        
        [Inject] private ServerTime ServerTime
        {
            set { _serverTime = value; }
        }
        
        [Inject] private RemoteCache RemoteCache { get; set; }
        
        [Inject] private ISBMLog Logger { get; set; }
        
        [Inject] private FTUEService FTUEService { get; set; }
        
        public int LocalUserID
        {
            // This is read through the player cache on every call, so it assumes user data is
            // already loaded there.
            get { return _playerCache.UserData.Profile.UserID; }
        }

        public LeaderboardContextData CachedLeaderboardData
        {
            get { return _leaderboardData; }
        }

        /// <summary>
        /// UpdateLeaderboard sets this only when it sends a request, and the value stays until the
        /// next request is sent.
        /// </summary>
        public bool IsNewSeason { get; set; }

        public void RegisterForLeaderboardUpdates(LeaderboardReceivedHandler onSeasonDataReceived)
        {
            // These are multicast delegates, so a handler that is registered twice is also invoked
            // twice.
            _eventHandler += onSeasonDataReceived;
        }

        public void UnRegisterForLeaderboardUpdates(LeaderboardReceivedHandler onSeasonDataReceived)
        {
            _eventHandler -= onSeasonDataReceived;
        }

        public void UpdateLeaderboard()
        {
            // While FTUE is active, the call returns without notifying anyone; a null FTUEService
            // counts as inactive.
            if (FTUEService?.IsActive == true)
            {
                return;
            }
            
            // With no handlers nothing is fetched, and calls made while a request is pending are
            // dropped rather than queued.
            if (_eventHandler != null && !_waitingForResponse)
            {
                long serverTime;
                bool hasServerTime = _serverTime.TryGetServerTime(out serverTime);
                // For example, with a season EndDate of 1000 and a server time of 1001, new season
                // data is requested. Without a server time, both flags are false and the cached
                // data is sent instead.
                bool shouldUpdateSeasonData = hasServerTime &&
                                              (_leaderboardData.SeasonData == null ||
                                               serverTime > _leaderboardData.SeasonData.EndDate);
                bool shouldRefresh = hasServerTime &&
                                     (shouldUpdateSeasonData ||
                                      serverTime > _lastRefreshTime + LeaderboardRefreshSeconds);
                if (shouldRefresh)
                {
                    // The flag is set before the request is sent, so the callback that clears it
                    // always runs after it was set.
                    _waitingForResponse = true;
                    IsNewSeason = shouldUpdateSeasonData;
                    _apiService.GetCurrentSeason(OnCurrentSeasonReceived);
                }
                else
                {
                    // Listeners receive the cached data, which is still empty if no response has
                    // arrived yet.
                    NotifyListeners();
                }
            }
        }

        private void NotifyListeners()
        {
            _eventHandler?.Invoke(_leaderboardData);
        }

        /// <summary>
        /// Builds the friends list together with the local player, sorted by Valor from highest to
        /// lowest.
        /// </summary>
        private ProfileData[] GetFriendsAndYourself()
        {
            List<int> friends = RemoteCache.GetFriends();
            // The array gets one extra slot for the local player, and Array.Resize later drops the
            // slots left empty by skipped friends.
            ProfileData[] output = new ProfileData[friends.Count + 1];
            int count = 0;
            
            for (int i = 0; i < friends.Count; ++i)
            {
                var data = RemoteCache.GetCachedUser(friends[i]);
               
               if (data != null)
               {
                    // A friend missing from the cache is skipped, so no slot stays null for the
                    // sort comparer, which reads Valor from both entries.
                    output[count++] = data.Profile;
               }
               else
               {
                    Logger.LogError("Friend has no profile");
               }
            }
            
            //Add self
            output[count++] = _playerCache.UserData.Profile;
            // For example, with three friends and one of them missing from the cache, the array
            // has length 4, count reaches 3 once self is added, and the array is resized to 3.
            Array.Resize(ref output, count);
            
            Array.Sort(output,
                (a, b) =>
                {
                    // Subtracting a from b gives descending order, so the highest Valor comes
                    // first.
                    return b.Valor - a.Valor;
                });
            
            return output;
        }
        
        /// <summary>
        /// Sorts the server array in place by ascending rank, then copies it into ProfileData. Clan
        /// tag fields are not copied here; ExtractClans collects them into ClanLookup.
        /// </summary>
        private ProfileData[] ToProfileDataList(UserProfile[] profiles)
        {
            Array.Sort(profiles,
                (a, b) =>
                {
                    return a.rank - b.rank;
                });
            
            ProfileData[] output = new ProfileData[profiles.Length];
            for (int i = 0; i < profiles.Length; ++i)
            {
                var profile = profiles[i];
                output[i] = new ProfileData
                {
                    UserID = profile.UserID,
                    Alias = profile.Alias,
                    Valor = profile.Valor,
                    LevelID = profile.LevelID,
                    BadgeID = profile.BadgeID,
                    AvatarID = profile.AvatarID,
                    ClanID = profile.ClanID
                };
            }
            
            return output;
        }
        
        /// <summary>
        /// Only clan IDs that are non-zero are added, and the first user seen for a clan decides
        /// its tag and colours.
        /// </summary>
        private void ExtractClans(Dictionary<int, ClanData> clans, UserProfile[] profiles)
        {
            for (int i = 0; i < profiles.Length; ++i)
            {
                var userProfile = profiles[i];
                bool hasClanID = userProfile.ClanID != 0;
                if (hasClanID ==  true && !clans.ContainsKey(profiles[i].ClanID))
                {
                    clans[profiles[i].ClanID] = new ClanData()
                    {
                        ClanID = userProfile.ClanID,
                        tag = userProfile.Tag,
                        TagSymbol = userProfile.TagSymbol,
                        TagColor1 = userProfile.TagColor1,
                        TagColor2 = userProfile.TagColor2
                    };
                }
            }
        }
        
        /// <summary>
        /// Sorts the server clans in place by ascending rank and copies them into ClanData in that
        /// order.
        /// </summary>
        private ClanData[] ToClanDataList(ClanProfile[] clans)
        {
            Array.Sort(clans,
                (a, b) =>
                {
                    return a.rank - b.rank;
                });
            
            ClanData[] output = new ClanData[clans.Length];
            for (int i = 0; i < clans.Length; ++i)
            {
                var clan = clans[i];
                output[i] = new ClanData()
                {
                    ClanID = clan.ClanID,
                    Valor = clan.Valor,
                    Name = clan.Name,
                    tag = clan.Tag,
                    TagSymbol = clan.TagSymbol,
                    TagColor1 = clan.TagColor1,
                    TagColor2 = clan.TagColor2,
                    MemberAmount = clan.MemberAmount
                };
            }
            
            return output;
        }

        private void OnCurrentSeasonReceived(CurrentSeasonResponse response)
        {
            // The flag is cleared before Success is checked, so a failed response does not block
            // later updates.
            _waitingForResponse = false;

            // On failure, the previous data and _lastRefreshTime are left as they were, so
            // listeners get the old data and the next UpdateLeaderboard can request again.
            if (response.Success)
            {
                LeaderboardData leaderboardData = response.Data;
                _leaderboardData.SeasonData = leaderboardData.SeasonData;
                
                _leaderboardData.Users = ToProfileDataList(leaderboardData.Users);
                _leaderboardData.Clans = ToClanDataList(leaderboardData.Clans);
                // Friends come from RemoteCache and the player cache, not from this response.
                _leaderboardData.Friends = GetFriendsAndYourself();
                // A new dictionary is made on each success, so clans from an earlier response do
                // not remain in it.
                _leaderboardData.ClanLookup = new Dictionary<int, ClanData>();
                ExtractClans(_leaderboardData.ClanLookup, leaderboardData.Users);
                
                _serverTime.TryGetServerTime(out _lastRefreshTime);
                _leaderboardData.ReceivedTimestamp =  _lastRefreshTime;
            }

            NotifyListeners();
        }

        /// <summary>
        /// This is added to _lastRefreshTime and compared with the server time in
        /// UpdateLeaderboard.
        /// </summary>
        private const int LeaderboardRefreshSeconds = 600; // Every 10 minutes.
        private IClientAPIService _apiService;
        private IPlayerCache _playerCache;
        private ServerTime _serverTime;
        private LeaderboardReceivedHandler _eventHandler;
        private LeaderboardContextData _leaderboardData;
        private bool _waitingForResponse;
        private long _lastRefreshTime;
    }
}
