/*
 * Describes a user profile as the server API returns it: identity, progression, cosmetics,
 * loadout, bounty state, directive ids and a clan. ServerUserData nests a UserClanData under the
 * clan key. ServerAuthenticateUserResponse carries a list of ServerUserData, which its IndexOf
 * searches by UserID.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Server
{
    public sealed class UserClanData
    {
        [JsonProperty("clan_id")]
        public int ClanID { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("motto")]
        public string Motto { get; set; }

        /// <summary>
        /// The property keeps the lowercase name tag; binding goes through the attribute key, so
        /// the C# name does not affect the JSON.
        /// </summary>
        [JsonProperty("tag")]
        public string tag { get; set; }

        [JsonProperty("tag_symbol")]
        public int TagSymbol { get; set; }

        [JsonProperty("tag_color1")]
        public int TagColor1 { get; set; }

        [JsonProperty("tag_color2")]
        public int TagColor2 { get; set; }

        [JsonProperty("member_amount")]
        public int MemberAmount { get; set; }

        [JsonProperty("owner_id")]
        public int OwnerID { get; set; }

        [JsonProperty("min_valor")]
        public int MinValor { get; set; }

        /// <summary>
        /// date_created is a long, so values above int.MaxValue (2147483647) still bind.
        /// </summary>
        [JsonProperty("date_created")]
        public long DateCreated { get; set; }

        [JsonProperty("location_id")]
        public int LocationID { get; set; }

        [JsonProperty("can_invite")]
        public bool CanInvite { get; set; }

        [JsonProperty("is_private")]
        public bool IsPrivate { get; set; }
    }

    public sealed class ServerUserData : Payload
    {
        /// <summary>
        /// is_admin is an int flag rather than a bool, unlike HasBounty below.
        /// </summary>
        [JsonProperty("is_admin")]
        public int IsAdmin { get; set; }

        [JsonProperty("user_id")]
        public int UserID { get; set; }

        [JsonProperty("alias")]
        public string Alias { get; set; }

        [JsonProperty("level_id")]
        public int LevelID { get; set; }

        [JsonProperty("xp")]
        public int XP { get; set; }

        [JsonProperty("league_id")]
        public int LeagueID { get; set; }

        [JsonProperty("valor")]
        public int Valor { get; set; }

        [JsonProperty("badge_id")]
        public int BadgeID { get; set; }

        [JsonProperty("avatar_id")]
        public int AvatarID { get; set; }

        [JsonProperty("avatar_skin_id")]
        public int AvatarSkinID { get; set; }

        [JsonProperty("jet_id")]
        public int JetID { get; set; }

        [JsonProperty("perk_id")]
        public int PerkID { get; set; }
        
        /// <summary>
        /// From here on the members are public fields rather than properties; Newtonsoft binds
        /// both, but reflection over properties alone would miss them.
        /// </summary>
        [JsonProperty("loadout")]
        public List<UserLoadoutData> Loadout;

        [JsonProperty("has_bounty")]
        public bool HasBounty;

        /// <summary>
        /// BountyRarity is a plain int here, while Pack binds rarity_id to the BountyRarity type.
        /// </summary>
        [JsonProperty("bounty_rarity")]
        public int BountyRarity;


        [JsonProperty("bounty_time")]
        public int BountyTime;

        [JsonProperty("directives")]
        public int[] DirectiveIDs;

        /// <summary>
        /// Clan stays null when the JSON has no clan key or that key is null.
        /// </summary>
        [JsonProperty("clan")]
        public UserClanData Clan { get; set; }
    }
}
