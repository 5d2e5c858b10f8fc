/*
 * Holds one player's profile for the profile screen, exposes its stats, and runs the friend, clan
 * and join-game actions for that player. SetBasicProfile must run first: it chooses the local or
 * cached remote profile and looks up any pending friend request. RequestFullUser then fetches the
 * full user, stores it in _user and replaces _profile; JoinGame and InviteToClan read that stored
 * user. Initialize subscribes to the remote cache's user and friend-list events and Dispose
 * removes them. Both handlers re-raise UserUpdated for the view.
 */
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;
using Source.Core.ArmajetClientService;
using Source.Core.Caches;
using Source.Core.Connectivity;
using Source.Core.NeonService;
using Source.Core.Overlays;
using Source.Core.ThirdParty.Telemetry;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Friend;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.Profile;
using System;

namespace Source.Game.UI.Menus.Profile
{
    internal class ProfileViewModel : IProfileViewModel, IInitialize, IDisposable
    {
        [Inject] private IDataService DataService { get; set; }
        [Inject] private IPlayerCache PlayerCache { get; set; }
        [Inject] private RemoteCache RemoteCache { get; set; }
        [Inject] private ISBMLog Logger { get; set; }
        [Inject] private IClientAPIService APIService { get; set; }
        [Inject] private INeonService NeonService { get; set; }
        [Inject] private TelemetryService TelemetryService { get; set; }
        [Inject] private IMessageBox MessageBox { get; set; }
        [Inject] private ApplicationReloadSignal ApplicationReloadSignal { get; set; }
        [Inject] private DeepLinkContext DeepLinkContext { get; set; }
        [Inject] private IArmajetClientService ClientService { get; set; }

        /// <summary>
        /// Raised with each user the remote cache reports as updated, and with the stored full user
        /// when the friend list changes.
        /// </summary>
        public event FullUserReceivedHandler UserUpdated;
        private const string QuitTitle = "Quit Game";
        private const string QuitDescription = "Do you want to leave the current game and join your friend's game?";

        /// <summary>
        /// Set by SetBasicProfile and replaced by RequestFullUser; every stat property reads it, so
        /// it must be set before any of them is read.
        /// </summary>
        private ProfileData _profile;
        /// <summary>
        /// Assigned only in the RequestFullUser callback, including a null result, and refreshed by
        /// OnUserUpdated for the same user ID.
        /// </summary>
        private RemoteUserData _user;

        /// <summary>
        /// Lets RequestFullUser refuse to run before a profile, and so a user ID, has been chosen.
        /// </summary>
        private bool _hasSetBasicProfile;

        /// <summary>
        /// Pending friend-request inbox message from the shown player; kept only for players who
        /// are neither the local player nor a friend.
        /// </summary>
        private InboxData _friendRequestMessage;

        public long TotalTime => _profile.TotalTime;
        public int BestMedals => _profile.BestMedals;
        public int BestKillStreak => _profile.BestKillStreak;
        public int BestKills => _profile.BestKills;
        public int BestScore => _profile.BestScore;
        /// <summary>
        /// The float cast makes this real division, e.g. 30 unlocks of 120 gives 0.25 rather than
        /// the integer result 0.
        /// </summary>
        public float ArmoryCompletionRatio => (float)_profile.TotalArmoryUnlocks / DataService.TotalArmoryCount;
        public int TotalKills => _profile.TotalKills;
        public int TotalAssists => _profile.TotalAssists;
        public int TotalDeaths => _profile.TotalDeaths;
        public float AverageAccuracy => _profile.AverageAccuracy;
        public float KillDeathRound1 => _profile.KillDeathRound1;
        public float KillDeathRound2 => _profile.KillDeathRound2;
        public float KillDeathRound3 => _profile.KillDeathRound3;
        public float KillDeathRound4 => _profile.KillDeathRound4;
        public float KillDeathRound5 => _profile.KillDeathRound5;
        public float AverageKDRatio => _profile.AverageKDRatio;
        public string WinLossHistory => _profile.WinLossHistory;
        public int TotalTies => _profile.TotalTies;
        public int TotalGames => _profile.TotalGames;
        public int TotalLosses => _profile.TotalLosses;
        public int TotalWins => _profile.TotalWins;
        public string ValorRanked => _profile.ValorRanked;
        public int Valor => _profile.Valor;
        public string Alias => _profile.Alias;
        public int Level => _profile.LevelID;
        public int UserID => _profile.UserID;
        public int XP
        {
            get
            {
                // Gives progress inside the current level: with 1500 total XP and a current-level
                // threshold of 1200, XP reads 300.
                Level currentLevelXp = DataService.GetLevel(Level);
                return _profile.XP - currentLevelXp.XPRequireed;
            }
        }
        public int XPRequired
        {
            get
            {
                // A missing next level marks the top level, reported as -1; otherwise the span
                // between thresholds, e.g. next 2000 minus current 1200 gives 800.
                Level nextLevelXp = DataService.GetLevel(Level + 1);
                if (nextLevelXp == null)
                {
                    //Reached max level
                    return -1;
                }
                Level currentLevelXp = DataService.GetLevel(Level);
                return nextLevelXp.XPRequireed - currentLevelXp.XPRequireed;
            }
        }

        /// <summary>
        /// Compared against the local player's cached profile, so a placeholder profile with the
        /// local ID also counts as self.
        /// </summary>
        public bool IsSelf => _profile.UserID == GetLocalProfile().UserID;
        public bool IsFriend => RemoteCache.IsFriend(_profile.UserID);
        public bool IsRequestingToBeFriend => _friendRequestMessage != null;
        /// <summary>
        /// These query the cache on every read, so they follow inbox changes without a new
        /// SetBasicProfile.
        /// </summary>
        public bool HasSentFriendRequest => RemoteCache.GetMessageFromUserOfType(_profile.UserID, "friend-request-sent") != null;
        public bool HasInvitedToClan => RemoteCache.GetMessageFromUserOfType(_profile.UserID, "clan-invite-sent") != null;

        public void Initialize()
        {
            // Subscribes only when the cache was injected; Dispose mirrors the same check so the
            // handlers are removed in pairs.
            if (RemoteCache != null)
            {
                RemoteCache.UserUpdated += OnUserUpdated;
                RemoteCache.FriendListChanged += OnFriendListChanged;
            }
        }

        public void Dispose()
        {
            if (RemoteCache != null)
            {
                RemoteCache.UserUpdated -= OnUserUpdated;
                RemoteCache.FriendListChanged -= OnFriendListChanged;
            }
        }

        /// <summary>
        /// Same float division as ArmoryCompletionRatio, over the challenge level count.
        /// </summary>
        public float GetChallengeCompletionRatio() => (float)_profile.TotalChallengeUnlocks / DataService.TotalChallengeLevelCount;

        public Weapon GetTopWeapon()
        {
            int topWeaponID = _profile.TopWeapon;
            // A top weapon ID of 0 is replaced by the fixed ID 2 before the lookup.
            if (topWeaponID == 0)
            {
                //Handle users who haven't fired a weapon yet
                topWeaponID = 2;
            }

            return DataService.GetWeapon(topWeaponID);
        }

        public Badge GetBadge() => DataService.GetBadge(_profile.BadgeID);

        public Medal GetTopMedal() => DataService.GetMedal(_profile.TopMedal);

        public GameMode GetGameMode(int gameModeID) => DataService.GetGameMode(gameModeID);

        public ClanData GetClan()
        {
            ClanData clanData = null;
            // Yields null when the clan isn't in the remote cache.
            RemoteClanData remoteClan = RemoteCache.GetClan(_profile.ClanID);
            if (remoteClan != null)
            {
                clanData = remoteClan.Clan;
            }

            return clanData;
        }

        public ClanData GetLocalClan()
        {
            ClanData clanData = null;
            // Reads the local player's clan from the player cache, not the shown profile's; null
            // when that player has no clan data.
            ClanWithMembersData localCLan = PlayerCache.UserData.ClanData;
            if (localCLan != null)
            {
                clanData = localCLan.Clan;
            }
            return clanData;
        }

        public ProfileData GetProfile() => _profile;
        public ProfileData GetLocalProfile() => PlayerCache.UserData.Profile;

        /// <summary>
        /// A userID of 0 selects the local player. If the remote user is not cached, _profile is an
        /// empty profile with that ID until the full user is received.
        /// </summary>
        public void SetBasicProfile(int userID)
        {
            // Set before anything else so RequestFullUser can go ahead once a profile has been
            // chosen.
            _hasSetBasicProfile = true;

            if (userID == 0)
            {
                //Local user
                _profile = GetLocalProfile();
            }
            else
            {
                RemoteUserData cachedUser = RemoteCache.GetCachedUser(userID);
                // An uncached player gets a placeholder holding only the user ID, so its other
                // stats read as defaults until the full user arrives.
                _profile = cachedUser != null ? cachedUser.Profile : new ProfileData { UserID = userID };
            }

            // Cleared in the other branch so that a request found for an earlier profile doesn't
            // carry over to this one.
            if (!IsSelf && !IsFriend)
            {
                _friendRequestMessage = RemoteCache.GetMessageFromUserOfType(_profile.UserID, "friend-request-received");
            }
            else
            {
                _friendRequestMessage = null;
            }
        }

        public void RequestFullUser(RemoteCache.RequestFullHandler onFullUserReceived)
        {
            if (!_hasSetBasicProfile)
            {
                Logger.LogError("You must call SetBasicProfile to be able to request the full user");
                return;
            }

            // Stores the result even when null, which drops an earlier full user, but keeps the
            // current _profile in that case; the caller is told either way.
            RemoteCache.RequestFullUser(_profile.UserID, (RemoteUserData r) =>
            {
                _user = r;
                if (r != null)
                {
                    _profile = r.Profile;
                }

                onFullUserReceived(r);
            });
        }

        public void RequestFullClan(RemoteCache.RequestFullClanHandler onFullClanReceived)
        {
            // Uses the shown profile's clan ID, so SetBasicProfile must have run.
            RemoteCache.RequestFullClanWithMembers(_profile.ClanID, onFullClanReceived);
        }

        public void AddFriend(ResponseHandler<Response> onResponse)
        {
            // Telemetry records the sent request after the caller's handler, whatever the
            // response.
            APIService.AddFriend(_profile.UserID, (RequestFriendResponse r) => {
                onResponse(r);
                TelemetryService.FriendRequestSent(PlayerCache.UserData.Profile.UserID, PlayerCache.UserData.Profile.LevelID, _profile.UserID, _profile.LevelID);
            });
        }

        public void RemoveFriend(ResponseHandler<Response> onResponse)
        {
            RemoteCache.RemoveFriend(_profile.UserID, (RequestFriendResponse r) =>
            {
                onResponse(r);
            });
        }

        public void AcceptFriend(ResponseHandler<Response> onResponse)
        {
            // Without a pending request, the caller still gets a response, built by
            // PrepareResponse with a null payload and code -1.
            if (_friendRequestMessage == null)
            {
                Logger.LogError("Trying to accept a friend without a friend request");
                onResponse(APIService.PrepareResponse<Response>(null, -1));
                return;
            }

            APIService.AcceptFriend(_profile.UserID, (RequestFriendResponse r) =>
            {
                // Only on success is the message marked read and cleared, which makes
                // IsRequestingToBeFriend false before the caller's handler runs.
                if (r.Success)
                {
                    RemoteCache?.MarkAsRead(_friendRequestMessage);
                    TelemetryService.FriendRequestResponse(PlayerCache.UserData.Profile.UserID, PlayerCache.UserData.Profile.LevelID, _profile.UserID, _profile.LevelID, AnalyticsRequestType.Accept);
                    _friendRequestMessage = null;
                }
                onResponse(r);
            });
        }

        public void RejectFriend(ResponseHandler<Response> onResponse)
        {
            if (_friendRequestMessage == null)
            {
                Logger.LogError("Trying to accept a friend without a friend request");
                onResponse(APIService.PrepareResponse<Response>(null, -1));
                return;
            }

            // Unlike AcceptFriend, which does so on success, the message is marked read and cleared
            // whatever the outcome.
            APIService.DenyFriend(_profile.UserID, (RequestFriendResponse r) =>
            {
                RemoteCache?.MarkAsRead(_friendRequestMessage);
                TelemetryService.FriendRequestResponse(PlayerCache.UserData.Profile.UserID, PlayerCache.UserData.Profile.LevelID, _profile.UserID, _profile.LevelID, AnalyticsRequestType.Reject);
                _friendRequestMessage = null;
                onResponse(r);
            });
        }

        public void JoinGame(ResponseHandler<Response> onResponse)
        {
            // roomID stays 0 unless the full user, its presence and a nonzero room ID are all
            // present; each failed check only logs, and the code below runs either way.
            int roomID = 0;

            if (_user == null)
            {
                Logger.LogError("Null user, join game should only be possible if the full user was retrieved");
            }
            else if (_user.Presence == null)
            {
                Logger.LogError("Null presence, join game should only be possible if presence was retrieved");
            }
            else if (_user.Presence.RoomID == 0)
            {
                Logger.LogError("No, join game should only be possible if user is in a match");
            }
            else
            {
                roomID = _user.Presence.RoomID;
            }

            // While a game instance exists, the player is asked first. Confirming reloads to Home,
            // disconnects, and records the room as a pending game deep link; onResponse isn't
            // called on this path.
            if (ClientService.GameInstance != null)
            {
                MessageBox.Show(QuitTitle, QuitDescription, MessageBoxType.ConfirmCancelX, "CONFIRM", "CANCEL", () =>
                {
                    ApplicationReloadSignal.Fire(SceneLocation.Home);
                    NeonService.Disconnect();
                    DeepLinkContext.HasPendingDeeplink = true;
                    DeepLinkContext.GameDeepLink = new GameDeepLink { RoomID = roomID };
                }, null);
            }
            else
            {
                // With no game running, connects straight to the room and hands onResponse to the
                // service.
                NeonService.ConnectWithRoomID(roomID, onResponse);
            }
        }

        public void InviteToClan(ResponseHandler<Response> onResponse)
        {
            // Reads the stored full user, so RequestFullUser must have completed with a result.
            APIService.InviteClanMember(_user.Profile.UserID, r => {
                TelemetryService.ClanInvite(PlayerCache.UserData.Profile.ClanID, PlayerCache.UserData.Profile.UserID, PlayerCache.UserData.Profile.LevelID, _user.Profile.UserID, _user.Profile.LevelID);
                // Unlike AddFriend, telemetry is sent before the caller's handler, and a null
                // handler is allowed.
                onResponse?.Invoke(r);
                });
        }

        private void OnUserUpdated(RemoteUserData user)
        {
            // The stored full user is replaced only for a matching user ID, but the event is
            // raised for every update, so listeners must filter.
            if (_user != null && _user.Profile.UserID == user.Profile.UserID)
            {
                _user = user;
            }

            UserUpdated?.Invoke(user);
        }

        private void OnFriendListChanged()
        {
            // Re-raises with the stored user so views can refresh friend-dependent state; nothing
            // is raised before a full user exists.
            if (_user != null)
            {
                UserUpdated?.Invoke(_user);
            }
        }
    }
}
