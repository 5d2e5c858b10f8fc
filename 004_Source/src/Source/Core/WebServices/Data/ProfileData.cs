/*
 * A player's profile as read from JSON: identity, gold and paragon, selected badge, avatar, skin,
 * jet and perk ids, lifetime totals and bests, averages, per-round kill/death values, unlock
 * counts and timestamps. It is the type of UserData.Profile and of the member and friend lists in
 * ClanWithMembersData, InboxData and UserData. Nearly every property maps one JSON key through
 * Newtonsoft.Json attributes; two do more: AverageKDRatio is computed locally from TotalKills and
 * TotalDeaths and never serialized, and the write-only RegionString turns the region text into the
 * Region enum during deserialization.
 */
using System;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public sealed class ProfileData
    {
        /// <summary>
        /// Same key as UserPresenceData.UserID, so profiles and presences can be matched by this
        /// id.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("user_id")]
        public int UserID { get; set; }

        [Newtonsoft.Json.JsonProperty("clan_id")]
        public int ClanID { get; set; }

        [Newtonsoft.Json.JsonProperty("alias")]
        public String Alias { get; set; }

        [Newtonsoft.Json.JsonProperty("level_id")]
        public Int32 LevelID { get; set; }

        [Newtonsoft.Json.JsonProperty("xp")]
        public Int32 XP { get; set; }

        [Newtonsoft.Json.JsonProperty("valor")]
        public Int32 Valor { get; set; }

        [Newtonsoft.Json.JsonProperty("valor_ranked")]
        public String ValorRanked { get; set; }

        [Newtonsoft.Json.JsonProperty("gold")]
        public Int32 Gold { get; set; }

        [Newtonsoft.Json.JsonProperty("paragon")]
        public Int32 Paragon { get; set; }

        [Newtonsoft.Json.JsonProperty("badge_id")]
        public Int32 BadgeID { get; set; }

        [Newtonsoft.Json.JsonProperty("avatar_id")]
        public Int32 AvatarID { get; set; }

        [Newtonsoft.Json.JsonProperty("avatar_skin_id")]
        public Int32 AvatarSkinID { get; set; }

        [Newtonsoft.Json.JsonProperty("jet_id")]
        public Int32 JetID { get; set; }

        [Newtonsoft.Json.JsonProperty("perk_id")]
        public Int32 PerkID { get; set; }

        [Newtonsoft.Json.JsonProperty("total_games")]
        public Int32 TotalGames { get; set; }

        /// <summary>
        /// The only total held as Int64; the other totals are Int32.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("total_time")]
        public Int64 TotalTime { get; set; }

        [Newtonsoft.Json.JsonProperty("total_score")]
        public Int32 TotalScore { get; set; }

        [Newtonsoft.Json.JsonProperty("total_wins")]
        public Int32 TotalWins { get; set; }

        [Newtonsoft.Json.JsonProperty("total_losses")]
        public Int32 TotalLosses { get; set; }

        [Newtonsoft.Json.JsonProperty("total_ties")]
        public Int32 TotalTies { get; set; }

        /// <summary>
        /// Kept as the raw string from JSON; nothing in this class parses it.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("winloss_history")]
        public String WinLossHistory { get; set; }

        [Newtonsoft.Json.JsonProperty("total_kills")]
        public Int32 TotalKills { get; set; }

        [Newtonsoft.Json.JsonProperty("total_deaths")]
        public Int32 TotalDeaths { get; set; }

        [Newtonsoft.Json.JsonProperty("total_suicides")]
        public Int32 TotalSuicides { get; set; }

        [Newtonsoft.Json.JsonProperty("total_assists")]
        public Int32 TotalAssists { get; set; }

        [Newtonsoft.Json.JsonProperty("total_medals")]
        public Int32 TotalMedals { get; set; }

        [Newtonsoft.Json.JsonProperty("best_score")]
        public Int32 BestScore { get; set; }

        [Newtonsoft.Json.JsonProperty("best_kills")]
        public Int32 BestKills { get; set; }

        [Newtonsoft.Json.JsonProperty("best_deaths")]
        public Int32 BestDeaths { get; set; }

        [Newtonsoft.Json.JsonProperty("best_suicides")]
        public Int32 BestSuicides { get; set; }

        [Newtonsoft.Json.JsonProperty("best_assists")]
        public Int32 BestAssists { get; set; }

        [Newtonsoft.Json.JsonProperty("best_medals")]
        public Int32 BestMedals { get; set; }

        [Newtonsoft.Json.JsonProperty("best_killstreak")]
        public Int32 BestKillStreak { get; set; }

        /// <summary>
        /// This best ratio comes from the server, while AverageKDRatio below is computed locally.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("best_kdratio")]
        public Single BestKDRatio { get; set; }
        /// <summary>
        /// Excluded from JSON and recomputed on every read as kills divided by deaths, with zero
        /// deaths treated as one so there is no division by zero: 12 kills and 4 deaths give 3, 12
        /// kills and 0 deaths give 12, and 0 kills give 0.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Single AverageKDRatio
        {
            get
            {
                Int32 denominator = TotalDeaths;

                if (denominator == 0)
                    denominator = 1;

                // Both operands are cast to Single so the division keeps its fraction: 7 kills
                // over 2 deaths gives 3.5, not the integer 3.
                return ((Single)TotalKills / (Single)denominator);
            }
        }

        [Newtonsoft.Json.JsonProperty("avg_medals")]
        public Single AverageMedals { get; set; }

        [Newtonsoft.Json.JsonProperty("avg_kills")]
        public Single AverageKills { get; set; }

        [Newtonsoft.Json.JsonProperty("avg_killstreak")]
        public Single AverageKillStreak { get; set; }

        [Newtonsoft.Json.JsonProperty("best_accuracy")]
        public Single BestAccuracy { get; set; }

        [Newtonsoft.Json.JsonProperty("avg_accuracy")]
        public Single AverageAccuracy { get; set; }

        [Newtonsoft.Json.JsonProperty("avg_score")]
        public Single AverageScore { get; set; }

        [Newtonsoft.Json.JsonProperty("avg_deaths")]
        public Single AverageDeaths { get; set; }

        /// <summary>
        /// Five rounds are stored as five properties, one per key from kd_round1 to kd_round5.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("kd_round1")]
        public Single KillDeathRound1 { get; set; }

        [Newtonsoft.Json.JsonProperty("kd_round2")]
        public Single KillDeathRound2 { get; set; }

        [Newtonsoft.Json.JsonProperty("kd_round3")]
        public Single KillDeathRound3 { get; set; }

        [Newtonsoft.Json.JsonProperty("kd_round4")]
        public Single KillDeathRound4 { get; set; }

        [Newtonsoft.Json.JsonProperty("kd_round5")]
        public Single KillDeathRound5 { get; set; }

        [Newtonsoft.Json.JsonProperty("need_new_alias")]
        public Boolean NeedNewAlias { get; set; }

        [Newtonsoft.Json.JsonProperty("total_challenge_unlocks")]
        public int TotalChallengeUnlocks { get; set; }

        [Newtonsoft.Json.JsonProperty("total_medal_unlocks")]
        public int TotalMedalsUnlocked { get; set; }

        [Newtonsoft.Json.JsonProperty("total_armory_unlocks")]
        public int TotalArmoryUnlocks { get; set; }

        [Newtonsoft.Json.JsonProperty("top_weapon")]
        public int TopWeapon { get; set; }

        [Newtonsoft.Json.JsonProperty("top_weapon_kills")]
        public int TopWeaponKills { get; set; }

        [Newtonsoft.Json.JsonProperty("top_medal")]
        public int TopMedal { get; set; }

        [Newtonsoft.Json.JsonProperty("is_admin")]
        public Boolean IsAdmin { get; set; }
        
        /// <summary>
        /// Write-only: Newtonsoft.Json can set it while deserializing but never writes it, and
        /// since Region is ignored, serialized output has no region key. Enum.Parse here is
        /// case-sensitive, so the text must match a Region member name exactly; a numeric string is
        /// accepted even when no member has that value, a null value throws ArgumentNullException
        /// and an unknown name throws ArgumentException, failing the whole deserialization.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("region")]
        public String RegionString
        {
            set { this.Region = (Region)Enum.Parse(typeof(Region), value); }
        }

        [Newtonsoft.Json.JsonIgnore]
        public Region Region { get; set; }

        /// <summary>
        /// Bound to the date_last_login key.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("date_last_login")]
        public Int64 DataLastLogin { get; set; }

        [Newtonsoft.Json.JsonProperty("date_last_alias_edit")]
        public Int64 DateLastAliasEdit { get; set; }

        [Newtonsoft.Json.JsonProperty("date_next_directive_skip")]
        public Int64 DateNextDirectiveSkip { get; set; }

        [Newtonsoft.Json.JsonProperty("date_next_store_refresh")]
        public Int64 DateNextStoreRefresh { get; set; }
    }
}
