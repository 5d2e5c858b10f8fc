/*
 * Serves leaderboard data built from an inspector-set tree of season, user and clan entries.
 * ConvertLeaderboardData copies those serializable test classes into the LeaderboardContextData
 * types that the leaderboard UI uses. Both CachedLeaderboardData and UpdateLeaderboard call it, so
 * every read or update produces a new object from the current inspector values. A single
 * registered handler receives the data, and only when UpdateLeaderboard is called.
 */
using System.Linq;
using SYBEVAN;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses.User;
using Source.Game.UI.Menus.Leaderboard;
using UnityEngine;

namespace Source.Test.UI
{
    public sealed class TestLeaderboardContext : SYBEVANBehaviour, ILeaderboardContext
    {
        /// <summary>
        /// Root of the inspector data; its season, user and clan entries map onto SeasonData,
        /// UserProfile/ProfileData and ClanData.
        /// </summary>
        [System.Serializable]
        private sealed class TestLeaderboardData
        {
            [SerializeField] public int Valor;
            [SerializeField] public TestSeasonData SeasonData;
            [SerializeField] public TestUserProfile[] Users;
            [SerializeField] public TestClanProfile[] Clans;
        }
        
        /// <summary>
        /// Season fields are copied one to one into SeasonData. StartDate and EndDate stay raw long
        /// values, and PreviousWinners is converted the same way as the user profiles.
        /// </summary>
        [System.Serializable]
        private sealed class TestSeasonData
        {
            [SerializeField] public int ID;
            [SerializeField] public string Name;
            [SerializeField] public string Snippet;
            [SerializeField] public string Description;
            [SerializeField] public string Asset;
            [SerializeField] public long StartDate;
            [SerializeField] public long EndDate;
            [SerializeField] public int MinValor;
            [SerializeField] public string BadgeID;
            [SerializeField] public object Paragon;
            [SerializeField] public TestUserProfile[] PreviousWinners;
        }
        
        /// <summary>
        /// Mirrors UserProfile field for field, so it serves both for previous season winners and
        /// for the user and friend lists.
        /// </summary>
        [System.Serializable]
        private class TestUserProfile
        {
            [SerializeField] public int rank;
            [SerializeField] public int Valor;
            [SerializeField] public int UserID;
            [SerializeField] public int ClanID;
            [SerializeField] public string Alias;
            [SerializeField] public int LevelID;
            [SerializeField] public int BadgeID;
            [SerializeField] public int AvatarID;
            [SerializeField] public string Tag;
            [SerializeField] public int TagSymbol;
            [SerializeField] public int TagColor1;
            [SerializeField] public int TagColor2;
        }
        
        /// <summary>
        /// Copied into ClanData, where Tag is assigned to that type's lowercase tag field.
        /// </summary>
        [System.Serializable]
        private class TestClanProfile
        {
            [SerializeField] public int rank;
            [SerializeField] public int Valor;
            [SerializeField] public int ClanID;
            [SerializeField] public string Name;
            [SerializeField] public int MemberAmount;
            [SerializeField] public string Tag;
            [SerializeField] public int TagSymbol;
            [SerializeField] public int TagColor1;
            [SerializeField] public int TagColor2;
        }
        
        [SerializeField] private int _localUserID;
        [SerializeField] private TestLeaderboardData _leaderboardData;

        /// <summary>
        /// Holds at most one handler; a later registration replaces the earlier one.
        /// </summary>
        private LeaderboardReceivedHandler _seasonDataReceivedHandler;
        
        public int LocalUserID => _localUserID;
        /// <summary>
        /// Not a stored cache here: every access runs the full conversion again.
        /// </summary>
        public LeaderboardContextData CachedLeaderboardData => ConvertLeaderboardData();
        public bool IsNewSeason { get; set; }
        
        public void RegisterForLeaderboardUpdates(LeaderboardReceivedHandler OnSeasonDataReceived)
        {
            _seasonDataReceivedHandler = OnSeasonDataReceived;
        }

        /// <summary>
        /// Clears the stored handler, whatever handler is passed in.
        /// </summary>
        public void UnRegisterForLeaderboardUpdates(LeaderboardReceivedHandler OnSeasonDataReceived)
        {
            _seasonDataReceivedHandler = null;
        }

        /// <summary>
        /// Does nothing when no handler is registered; otherwise it hands the handler a freshly
        /// converted copy of the inspector data.
        /// </summary>
        public void UpdateLeaderboard()
        {
            _seasonDataReceivedHandler?.Invoke(ConvertLeaderboardData());
        }
        
        /// <summary>
        /// Projects each serialized array with LINQ Select, so PreviousWinners, Users and Clans
        /// must not be null or the call throws.
        /// </summary>
        private LeaderboardContextData ConvertLeaderboardData()
        {
            // Friends is built from the same Users array as Users, so the friend list repeats the
            // user entries.
            return new LeaderboardContextData
            {
                SeasonData = new SeasonData()
                {
                    ID = _leaderboardData.SeasonData.ID,
                    Name = _leaderboardData.SeasonData.Name,
                    Snippet = _leaderboardData.SeasonData.Snippet,
                    Description = _leaderboardData.SeasonData.Description,
                    Asset = _leaderboardData.SeasonData.Asset,
                    StartDate = _leaderboardData.SeasonData.StartDate,
                    EndDate = _leaderboardData.SeasonData.EndDate,
                    MinValor = _leaderboardData.SeasonData.MinValor,
                    BadgeID = _leaderboardData.SeasonData.BadgeID,
                    Paragon = _leaderboardData.SeasonData.Paragon,
                    PreviousWinners = _leaderboardData.SeasonData.PreviousWinners.Select(s => new UserProfile()
                    {
                        rank = s.rank,
                        Valor = s.Valor,
                        UserID = s.UserID,
                        ClanID = s.ClanID,
                        Alias = s.Alias,
                        LevelID = s.LevelID,
                        BadgeID = s.BadgeID,
                        AvatarID = s.AvatarID,
                        Tag = s.Tag,
                        TagSymbol = s.TagSymbol,
                        TagColor1 = s.TagColor1,
                        TagColor2 = s.TagColor2,
                    }).ToArray()
                },
                Users = _leaderboardData.Users.Select(s => new ProfileData
                {
                    Valor = s.Valor,
                    UserID = s.UserID,
                    Alias = s.Alias,
                    LevelID = s.LevelID,
                    BadgeID = s.BadgeID,
                    AvatarID = s.AvatarID,

                }).ToArray(),
                Clans = _leaderboardData.Clans.Select(s => new ClanData()
                {
                    Valor = s.Valor,
                    ClanID = s.ClanID,
                    Name = s.Name,
                    tag = s.Tag,
                    TagSymbol = s.TagSymbol,
                    TagColor1 = s.TagColor1,
                    TagColor2 = s.TagColor2
                }).ToArray(),
                Friends = _leaderboardData.Users.Select(s => new ProfileData
                {
                    Valor = s.Valor,
                    UserID = s.UserID,
                    ClanID = s.ClanID,
                    Alias = s.Alias,
                    LevelID = s.LevelID,
                    BadgeID = s.BadgeID,
                    AvatarID = s.AvatarID
                }).ToArray(),
            };
        }
    }
}
