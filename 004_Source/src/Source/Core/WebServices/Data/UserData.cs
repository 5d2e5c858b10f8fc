/*
 * Top-level user payload from JSON that gathers the profile, clan with members, owned items,
 * progress, store slots, social lists, inbox, pending redemptions and preferences into one object.
 * Each property binds to one key through Newtonsoft.Json and the class adds no logic; a key
 * missing from the response leaves its property null, so an absent list reads as null rather than
 * as an empty array.
 */
using System;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public sealed class UserData
    {
        [Newtonsoft.Json.JsonProperty("profile")]
        public ProfileData Profile { get; set; }

        /// <summary>
        /// Named ClanData but typed ClanWithMembersData, so it carries the clan and its member
        /// profiles together.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("clan")]
        public ClanWithMembersData ClanData { get; set; }

        [Newtonsoft.Json.JsonProperty("avatars")]
        public AvatarData[] Avatars { get; set; }

        [Newtonsoft.Json.JsonProperty("badges")]
        public UserBadgeData[] Badges { get; set; }

        [Newtonsoft.Json.JsonProperty("challenges")]
        public UserChallengeData[] Challenges { get; set; }

        [Newtonsoft.Json.JsonProperty("directives")]
        public AssignedDirectiveData[] Directives { get; set; }

        [Newtonsoft.Json.JsonProperty("store_slots")]
        public DynamicStoreSlotData[] DynamicStoreSlots { get; set; }

        [Newtonsoft.Json.JsonProperty("loadouts")]
        public LoadoutData[] Loadouts { get; set; }

        [Newtonsoft.Json.JsonProperty("medals")]
        public UserMedalData[] Medals { get; set; }

        [Newtonsoft.Json.JsonProperty("perks")]
        public PlayerPerkData[] Perks { get; set; }

        [Newtonsoft.Json.JsonProperty("weapons")]
        public PlayerWeaponData[] Weapons { get; set; }

        [Newtonsoft.Json.JsonProperty("weapon_types")]
        public PlayerWeaponType[] WeaponTypes { get; set; }

        [Newtonsoft.Json.JsonProperty("bounty_slots")]
        public BountySlot[] BountySlots { get; set; }

        /// <summary>
        /// Friends, FriendPresences and FriendClans are separate arrays; presences pair with
        /// friends through UserID, and clans through ClanID.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("friends")]
        public ProfileData[] Friends { get; set; }

        [Newtonsoft.Json.JsonProperty("friend_presence")]
        public UserPresenceData[] FriendPresences { get; set; }

        [Newtonsoft.Json.JsonProperty("friends_clans")]
        public ClanData[] FriendClans { get; set; }

        [Newtonsoft.Json.JsonProperty("clan_member_presence")]
        public UserPresenceData[] ClanMemberPresences { get; set; }

        [Newtonsoft.Json.JsonProperty("inbox")]
        public InboxData[] Inbox { get; set; }

        /// <summary>
        /// Order ids arrive from pending_redemptions as unsigned 32-bit values.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("pending_redemptions")]
        public UInt32[] UnredeemedOrderIDs { get; set; }

        [Newtonsoft.Json.JsonProperty("jets")]
        public PlayerJetData[] Jets { get; set; }

        [Newtonsoft.Json.JsonProperty("avatar_skins")]
        public PlayerSkinData[] AvatarSkins { get; set; }

        /// <summary>
        /// Its type comes from Source.Core.Caches rather than from this data namespace.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("preferences")]
        public Source.Core.Caches.RemoteUserPreferences Preferences { get; set; }

    }
}
