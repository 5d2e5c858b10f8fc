/*
 * Declares the profile screen's view model: read-only stats, identity and relationship flags for
 * one user, getters for related records, and request methods. SetBasicProfile takes a user ID. The
 * full-data requests and the friend, join and clan actions take callbacks and return nothing.
 * UserUpdated uses FullUserReceivedHandler, which passes a RemoteUserData.
 */
using Source.Core.Caches;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses;

namespace Source.Game.UI.Menus.Profile
{
    public delegate void FullUserReceivedHandler(RemoteUserData data);

    /// <summary>
    /// Internal, so only its own assembly can use or implement it.
    /// </summary>
    internal interface IProfileViewModel
    {
        event FullUserReceivedHandler UserUpdated ;

        /// <summary>
        /// A long, while the other totals are ints.
        /// </summary>
        long TotalTime { get; }

        int BestMedals { get; }
        int BestKillStreak { get; }
        int BestKills { get; }
        int BestScore { get; }
        float ArmoryCompletionRatio { get; }
        int TotalKills { get; }
        int TotalAssists { get; }
        int TotalDeaths { get; }
        float AverageAccuracy { get; }
        /// <summary>
        /// Five separate per-round values sit beside AverageKDRatio rather than in an array, so
        /// adding a round means adding a member.
        /// </summary>
        float KillDeathRound1 { get; }
        float KillDeathRound2 { get; }
        float KillDeathRound3 { get; }
        float KillDeathRound4 { get; }
        float KillDeathRound5 { get; }
        float AverageKDRatio { get; }
        /// <summary>
        /// The history comes as a string, not as structured results.
        /// </summary>
        string WinLossHistory { get; }
        int TotalTies { get; }
        int TotalGames { get; }
        int TotalLosses { get; }
        int TotalWins { get; }

        /// <summary>
        /// A string form, separate from the int Valor below.
        /// </summary>
        string ValorRanked { get; }

        int Valor { get; }

        string Alias { get; }

        int Level { get; }

        int XP { get; }

        bool IsSelf { get; }

        bool IsFriend { get; }

        bool IsRequestingToBeFriend { get; }

        bool HasSentFriendRequest { get; }

        bool HasInvitedToClan { get; }

        int UserID { get; }

        int XPRequired { get; }

        float GetChallengeCompletionRatio();

        Weapon GetTopWeapon();

        Badge GetBadge();

        Medal GetTopMedal();

        GameMode GetGameMode(int gameModeID);

        ClanData GetClan();

        ClanData GetLocalClan();

        ProfileData GetProfile();

        ProfileData GetLocalProfile();

        /// <summary>
        /// Takes only a user ID and returns nothing; full remote data arrives through the two
        /// Request methods.
        /// </summary>
        void SetBasicProfile(int userID);

        void RequestFullUser(RemoteCache.RequestFullHandler onFullUserReceived);

        void RequestFullClan(RemoteCache.RequestFullClanHandler onFullClanReceived);

        /// <summary>
        /// Each friend, join and clan action reports back through a
        /// ResponseHandler&lt;Response&gt;, not through a return value.
        /// </summary>
        void AddFriend(ResponseHandler<Response> onResponse);

        void RemoveFriend(ResponseHandler<Response> onResponse);

        void AcceptFriend(ResponseHandler<Response> onResponse);

        void RejectFriend(ResponseHandler<Response> onResponse);

        void JoinGame(ResponseHandler<Response> onResponse);

        void InviteToClan(ResponseHandler<Response> onResponse);
    }
}
