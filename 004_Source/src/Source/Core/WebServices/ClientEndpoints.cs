/*
 * Holds the relative URL paths the client sends web requests to, as string constants grouped by
 * area into nested static classes inside an abstract class that extends SharedEndpoints. The
 * constants are plain text and build no requests themselves. Paths that contain {0} are
 * String.Format templates needing one argument, for example String.Format(ClanEndpoints.JoinClan,
 * 42) gives "/api/clan/42/join"; the others are used as they stand. Most paths begin with /api,
 * but the store paths do not.
 */
using System;

namespace Source.Core.WebServices
{
    /// <summary>
    /// Defines the endpoints used by a client-side application to interact with the server.
    /// </summary>
    internal abstract class ClientEndpoints : SharedEndpoints
    {
        /// <summary>
        /// Protected, and the class is abstract, so only a derived class can be constructed; the
        /// nested constants are reachable without any instance.
        /// </summary>
        protected ClientEndpoints() : base() { }

        /// <summary>
        /// None of the account paths contains a placeholder, so each is used as written.
        /// </summary>
        public static class AccountEndpoints
        {
            public const String Access = "/api/account/access";
            public const String Login = "/api/account/login";
            public const String Logout = "/api/account/logout";
            public const String Register = "/api/account/register";
            public const String Verify = "/api/account/verify";
            public const String Switch = "/api/account/switch";
            public const String CheckPlatform = "/api/account/check-platform";
        }

        public static class ClanEndpoints
        {
            public const String SearchClan = "/api/clan/search";
            public const String CreateClan = "/api/clan/create";
            public const String EditClan = "/api/clan/edit";
            public const String EditClanName = "/api/clan/edit-name";
            public const String GetSuggestedClans = "/api/clan/get-suggested";
            /// <summary>
            /// The {0} sits between /clan/ and the action, so the argument names a clan;
            /// GetClanData, AcceptClanInvite and DenyClanInvite have the same shape.
            /// </summary>
            public const String JoinClan = "/api/clan/{0}/join";
            public const String LeaveClan = "/api/clan/leave";
            public const String GetClanData = "/api/clan/{0}/data";
            public const String AcceptClanInvite = "/api/clan/{0}/accept-invite";
            public const String DenyClanInvite = "/api/clan/{0}/deny-invite";
            /// <summary>
            /// In the members paths the argument follows /members/, so it names a member rather
            /// than a clan; String.Format(RemoveClanMember, 7) gives "/api/clan/members/7/remove".
            /// </summary>
            public const String AcceptClanMember = "/api/clan/members/{0}/accept";
            public const String DenyClanMember = "/api/clan/members/{0}/deny";
            public const String RemoveClanMember = "/api/clan/members/{0}/remove";
            public const String InviteClanMember = "/api/clan/members/{0}/invite";
        }

        public static class FriendEndpoints
        {
            /// <summary>
            /// The first four friend paths take one argument after /friend/; GameInvite and
            /// UploadFriends take none.
            /// </summary>
            public const String AddFriend = "/api/friend/{0}/add";
            public const String RemoveFriend = "/api/friend/{0}/remove";
            public const String AcceptFriend = "/api/friend/{0}/request/accept";
            public const String DenyFriend = "/api/friend/{0}/request/deny";
            public const String GameInvite = "/api/friend/game/invite";
            public const String UploadFriends = "/api/friend/upload";
        }

        /// <summary>
        /// Internal rather than public, so these constants are visible only inside this assembly.
        /// </summary>
        internal static class GameEndpoints
        {
            internal const String Join = "/api/game/join";
            internal const String Create = "/api/game/create";
            internal const String Search = "/api/game/search";
        }

        internal static class StoreEndpoints
        {
            /// <summary>
            /// Unlike the other groups, these paths carry no /api prefix.
            /// </summary>
            internal const String InitializePurchase = "/purchase/initialize";
            /// <summary>
            /// Ends with a slash, so appended text becomes a new segment: "/purchase/verify/" +
            /// "abc" gives "/purchase/verify/abc".
            /// </summary>
            internal const String VerifyPurchase = "/purchase/verify/";
        }

        public static class UserEndpoints
        {
            public const String Initialize = "/api/user/initialize";
            public const String Resume = "/api/user/resume";
            /// <summary>
            /// Takes one argument between /user/ and /data, e.g. String.Format(GetUserData, 5)
            /// gives "/api/user/5/data".
            /// </summary>
            public const String GetUserData = "/api/user/{0}/data";
            public const String EditAlias = "/api/user/edit/alias";
            public const String EditLoadout = "/api/user/edit/loadout";
            public const String EditPerk = "/api/user/edit/perk";
            public const String EditAvatar = "/api/user/edit/avatar";
            public const String EditBadge = "/api/user/edit/badge";
            public const String UnlockBounty = "/api/user/bounty/unlock";
            public const String CollectBounty = "/api/user/bounty/collect";
            public const String CollectBountyWithCurrency = "/api/user/bounty/collect-with-currency";
            public const String DirectiveSkip = "/api/user/directive/skip";
            public const String DirectiveCollect = "/api/user/directive/collect";
            public const String DirectiveRefresh = "/api/user/directive/refresh";
            /// <summary>
            /// Grouped with the user paths but points under /api/leaderboard.
            /// </summary>
            public const String CurrentSeason = "/api/leaderboard/current-season";
            public const String ChallengeCollect = "/api/user/challenge/collect";
            public const String PendingRewards = "/api/user/rewards";
            public const String SearchUser = "/api/user/search";
            public const String PurchaseWithGameCurrency = "/api/user/purchase/with-game-currency";
            public const String RedeemPurchase = "/api/user/purchase/redeem";
            public const String GetDynamicStore = "/api/user/store/get";
            public const String RegisterNotificationToken = "/api/user/register-notification-token";
            public const String CollectChromaPromotion = "/api/user/chroma";
            public const String EquipPilotItem = "/api/user/equip";
            public const String SavePreferences = "/api/user/save-preferences";
        }

        public static class WeaponEndpoints
        {
            /// <summary>
            /// Both weapon paths take one argument after /weapons/.
            /// </summary>
            public const String Crafting = "/api/user/weapons/{0}/craft";
            public const String Recycle = "/api/user/weapons/{0}/recycle";
        }
    }
}
