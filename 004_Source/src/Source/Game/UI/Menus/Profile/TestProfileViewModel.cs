using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.Caches;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Friend;
using UnityEngine;

namespace Source.Game.UI.Menus.Profile
{
    public sealed class TestProfileViewModel : SYBEVANBehaviour, IProfileViewModel
    {
        [Inject] private IDataService DataService { get; set; }

        [SerializeField] private int _badgeID;
        [SerializeField] private int _topWeaponID;
        [SerializeField] private int _topMedalID;

        [SerializeField] private float _challengeCompletionRatio;
        [SerializeField] private float _armoryCompletionRatio;

        [SerializeField] private long _totalTime;
        [SerializeField] private int _bestMedals;
        [SerializeField] private int _bestKillStreak;
        [SerializeField] private int _bestKills;
        [SerializeField] private int _bestScore;
        [SerializeField] private int _totalKills;
        [SerializeField] private int _totalAssists;
        [SerializeField] private int _totalDeaths;
        [SerializeField] private float _averageAccuracy;
        [SerializeField] private float _killDeathRound1;
        [SerializeField] private float _killDeathRound2;
        [SerializeField] private float _killDeathRound3;
        [SerializeField] private float _killDeathRound4;
        [SerializeField] private float _killDeathRound5;
        [SerializeField] private float _averageKdRatio;
        [SerializeField] private string _winLossHistory;
        [SerializeField] private int _totalTies;
        [SerializeField] private int _totalGames;
        [SerializeField] private int _totalLosses;
        [SerializeField] private int _totalWins;
        [SerializeField] private string _valorRanked;
        [SerializeField] private int _valor;
        [SerializeField] private string _alias;
        [SerializeField] private int _level;
        [SerializeField] private int _xp;
        [SerializeField] private bool _isSelf;
        [SerializeField] private bool _isInClan;
        [SerializeField] private bool _isFriend;
        [SerializeField] private bool _isRequestingToBeFriend;
        [SerializeField] private bool _isInGame;
        [SerializeField] private bool _isOnline;
        [SerializeField] private string _gameModeName;
        [SerializeField] private bool _hasSentFriendRequest;
        [SerializeField] private bool _hasInvitedToClan;
        [SerializeField] private int _localClanID;
        /// <summary>
        /// Picks the status code that each fake response is given: 200 when set, 400 when not.
        /// </summary>
        [SerializeField] private bool _shouldApiCallsSucceed;
        [SerializeField] private bool _canClanInviteUsers;
        [SerializeField, Header("-1 to signify that the player has reached max level")]
        private int _xpRequired;

        public long TotalTime => _totalTime;
        public int BestMedals => _bestMedals;
        public int BestKillStreak => _bestKillStreak;
        public int BestKills => _bestKills;
        public int BestScore => _bestScore;
        public float ArmoryCompletionRatio => _armoryCompletionRatio;
        public int TotalKills => _totalKills;
        public int TotalAssists => _totalAssists;
        public int TotalDeaths => _totalDeaths;
        public float AverageAccuracy => _averageAccuracy;
        public float KillDeathRound1 => _killDeathRound1;
        public float KillDeathRound2 => _killDeathRound2;
        public float KillDeathRound3 => _killDeathRound3;
        public float KillDeathRound4 => _killDeathRound4;
        public float KillDeathRound5 => _killDeathRound5;
        public float AverageKDRatio => _averageKdRatio;
        public string WinLossHistory => _winLossHistory;
        public int TotalTies => _totalTies;
        public int TotalGames => _totalGames;
        public int TotalLosses => _totalLosses;
        public int TotalWins => _totalWins;
        public string ValorRanked => _valorRanked;
        public int Valor => _valor;
        public string Alias => _alias;
        public int Level => _level;
        public int XP => _xp;
        public int XPRequired => _xpRequired;
        public int UserID { get; }

        public bool IsSelf => _isSelf;
        public bool IsFriend => _isFriend;
        public bool IsRequestingToBeFriend => _isRequestingToBeFriend;
        public bool IsInAClan => _isInClan;
        public bool HasSentFriendRequest => _hasSentFriendRequest;
        public bool HasInvitedToClan => _hasInvitedToClan;
        public int LocalClanID => _localClanID;

        /// <summary>
        /// Explicit accessors that discard handlers, so subscribers to UserUpdated through the
        /// interface are never called.
        /// </summary>
        event FullUserReceivedHandler IProfileViewModel.UserUpdated
        {
            add { }
            remove { }
        }

        public float GetChallengeCompletionRatio() => _challengeCompletionRatio;

        /// <summary>
        /// Only these lookups depend on injection; the remaining members work from serialized
        /// fields alone.
        /// </summary>
        public Weapon GetTopWeapon() => DataService.GetWeapon(_topWeaponID);

        public Badge GetBadge() => DataService.GetBadge(_badgeID);

        public Medal GetTopMedal() => DataService.GetMedal(_topMedalID);

        /// <summary>
        /// No clan data is ever supplied, so clan views see the no-clan case.
        /// </summary>
        public ClanData GetClan() => null;

        /// <summary>
        /// No-op: the shown values are fixed by the inspector whatever user ID is passed.
        /// </summary>
        public void SetBasicProfile(int userID)
        {
        }

        public void AddFriend(ResponseHandler<Response> onResponse)
        {
            InvokeFakeResponse(onResponse);
        }

        public void RemoveFriend(ResponseHandler<Response> onResponse)
        {
            InvokeFakeResponse(onResponse);
        }

        public void AcceptFriend(ResponseHandler<Response> onResponse)
        {
            InvokeFakeResponse(onResponse);
        }

        public void RejectFriend(ResponseHandler<Response> onResponse)
        {
            InvokeFakeResponse(onResponse);
        }

        public void JoinGame(ResponseHandler<Response> onResponse)
        {
            InvokeFakeResponse(onResponse);
        }

        private void InvokeFakeResponse(ResponseHandler<Response> onResponse)
        {
            // APISuccess is always true; only the status code given to Initialize changes with
            // _shouldApiCallsSucceed.
            Response response = new Response
            {
                APISuccess = true
            };
            response.Initialize(true, _shouldApiCallsSucceed ? 200 : 400);
            // Called synchronously before the action returns; a null handler is skipped.
            onResponse?.Invoke(response);
        }

        /// <summary>
        /// The game mode ID is ignored; every mode gets the inspector name and nothing else.
        /// </summary>
        public GameMode GetGameMode(int gameModeID) => new GameMode
        {
            Name = _gameModeName,
        };

        public void RequestFullUser(RemoteCache.RequestFullHandler onFullUserReceived)
        {
            // Room and game mode IDs are both 1 when _isInGame is set and both 0 otherwise; the
            // returned user has no Profile assigned.
            onFullUserReceived(new RemoteUserData
            {
                Presence = new UserPresenceData
                {
                    RoomID = _isInGame ? 1 : 0,
                    GameModeID = _isInGame ? 1 : 0,
                }
            });
        }

        /// <summary>
        /// Null, as are GetLocalClan and GetLocalProfile below, so callers of these meet the null
        /// case.
        /// </summary>
        public ProfileData GetProfile() => null;

        public void InviteToClan(ResponseHandler<Response> onResponse)
        {
            InvokeFakeResponse(onResponse);
        }

        public bool CanClanInviteUsers() => _canClanInviteUsers;

        public ClanData GetLocalClan() => null;
        public ProfileData GetLocalProfile() => null;

        public void RequestFullClan(RemoteCache.RequestFullClanHandler onFullClanReceived)
        {
            // Always reports no clan, synchronously.
            onFullClanReceived(null);
        }
    }
}
