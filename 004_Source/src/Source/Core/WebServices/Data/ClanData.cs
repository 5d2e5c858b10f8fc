/*
 * Carries clan data from JSON and answers two permission questions from it. ClanWithMembersData
 * pairs one ClanData with the member profiles; ClanData holds the clan's own fields, can copy
 * itself, and decides from ClanType and OwnerID whether a user may invite others or ask to join.
 * ClanTypeExtensions turns a ClanType into display text taken from Loc.Translation.
 */
using System;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public sealed class ClanWithMembersData
    {
        [Newtonsoft.Json.JsonProperty("clan")]
        public ClanData Clan { get; set; }

        [Newtonsoft.Json.JsonProperty("members")]
        public ProfileData[] Members { get; set; }
    }

    [Serializable]
    public sealed class ClanData
    {
        [Newtonsoft.Json.JsonProperty("clan_id")]
        public int ClanID { get; set; }

        [Newtonsoft.Json.JsonProperty("code")]
        public String Code { get; set; }

        [Newtonsoft.Json.JsonProperty("name")]
        public String Name { get; set; }

        [Newtonsoft.Json.JsonProperty("motto")]
        public String Motto { get; set; }

        [Newtonsoft.Json.JsonProperty("tag")]
        public String tag { get; set; }

        [Newtonsoft.Json.JsonProperty("tag_symbol")]
        public int TagSymbol { get; set; }

        [Newtonsoft.Json.JsonProperty("tag_color1")]
        public int TagColor1 { get; set; }

        [Newtonsoft.Json.JsonProperty("tag_color2")]
        public int TagColor2 { get; set; }

        [Newtonsoft.Json.JsonProperty("member_amount")]
        public int MemberAmount { get; set; }

        [Newtonsoft.Json.JsonProperty("owner_id")]
        public int OwnerID { get; set; }

        [Newtonsoft.Json.JsonProperty("min_valor")]
        public int MinValor { get; set; }

        [Newtonsoft.Json.JsonProperty("date_created")]
        public long DateCreated { get; set; }

        [Newtonsoft.Json.JsonProperty("location_id")]
        public int LocationID { get; set; }

        [Newtonsoft.Json.JsonProperty("type")]
        public ClanType ClanType { get; set; }

        [Newtonsoft.Json.JsonProperty("clan_valor")]
        public int Valor { get; set; }

        [Newtonsoft.Json.JsonProperty("valor_ranked")]
        public String ValorRanking { get; set; }

        /// <summary>
        /// Copies all sixteen properties into a new instance; each is a value type, an enum or an
        /// immutable string, so the copy shares nothing mutable with the source. A property added
        /// to the class must also be added here, or the copy leaves it at its default.
        /// </summary>
        public ClanData Clone()
        {
            return new ClanData()
            {
                ClanID = ClanID,
                Code = Code,
                Name = Name,
                Motto = Motto,
                tag = tag,
                TagSymbol = TagSymbol,
                TagColor1 = TagColor1,
                TagColor2 = TagColor2,
                MemberAmount = MemberAmount,
                OwnerID = OwnerID,
                MinValor = MinValor,
                DateCreated = DateCreated,
                LocationID = LocationID,
                ClanType = ClanType,
                Valor = Valor,
                ValorRanking = ValorRanking
            };
        }

        /// <summary>
        /// True for an Open clan, or for the owner of a clan of any type; e.g. an InviteOnly clan
        /// with OwnerID 7 gives true for userID 7 and false for userID 8.
        /// </summary>
        public bool CanInviteUsers(int userID)
        {
            return this.ClanType == ClanType.Open || this.OwnerID == userID;
        }

        /// <summary>
        /// userID is not consulted: every type except Closed gives true.
        /// </summary>
        public bool CanRequestJoin(int userID)
        {
            return this.ClanType != ClanType.Closed;
        }
    }

    public static class ClanTypeExtensions
    {
        public static String GetName(this ClanType type)
        {
            switch (type)
            {
                case ClanType.Open: return Loc.Translation.clan_type_open;
                case ClanType.InviteOnly: return Loc.Translation.clan_type_inviteonly;
                case ClanType.Closed: return Loc.Translation.clan_type_closed;
                // Any value other than the three above yields this fixed text, which is not
                // translated.
                default: return "Unknown";
            }
        }
    }
}
