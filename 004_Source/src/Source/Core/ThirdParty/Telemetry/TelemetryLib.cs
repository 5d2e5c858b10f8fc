/*
 * Holds the telemetry vocabulary: two small enums with explicit values, and string constants
 * naming custom events, currencies and a level prefix. Many constant values are shorter than their
 * names (MATCH_END is "MATCH_E"), so search the code by constant name, not by the text. Several
 * events have a second constant ending in _GAME_ANALYTICS with a different string:
 * FRIEND_REQUEST_ACCEPTED is "FRIEND_RES", while its partner is "FRIEND_REQ_ACCEPT".
 */
using UnityEngine;
using GameAnalyticsSDK;

namespace Source.Core.ThirdParty.Telemetry
{
    /// <summary>
    /// Explicit values keep Accept, Reject and Ignore at 0, 1 and 2 even if the members are
    /// reordered.
    /// </summary>
    public enum AnalyticsRequestType : int
    {
        Accept = 0, //Request is Accepted
        Reject = 1, //Request is outright Rejected
        Ignore = 2, //Request is ignored.
    }
    /// <summary>
    /// Names are lowercase, so AnalyticsRewardType.gold.ToString() gives "gold", which does not
    /// equal CustomEvents.CURRENCY_GOLD ("GOLD").
    /// </summary>
    public enum AnalyticsRewardType : int
    {
        gold = 0,
        paragon = 1,
        bounty = 2,
    }
    /// <summary>
    /// Every member is const, so each value is copied into calling code at compile time; another
    /// assembly built against an old value keeps it until it is rebuilt.
    /// </summary>
    public static class CustomEvents
    {
        public const string BOOT = "BOOT";
        public const string SCENE = "SCENE";
        public const string SPAWN = "SPAWN";
        public const string KILL = "KILL";
        public const string DEATH = "DEATH";
        public const string MATCH_END = "MATCH_E";
        public const string MATCH_RESULT = "MATCH_R";
        public const string BOUNTY = "BOUNTY";
        public const string BOUNTY_HAD = "B_HAD";
        public const string BOUNTY_KILLED = "B_KILL";
        public const string PLAYER = "PLAYER";
        public const string PLAYER_LVL_UP = "P_LVL_UP";
        public const string WEAPON_TYPE_LVL_UP = "W_T_LVL_UP";
        public const string PurchaseInit = "Purch_Init";
        public const string PurchaseFailed = "Purch_Failed";
        public const string GAME_CURRENCY_PURCHASE = "GAME_CUR_PURCHASE";
        public const string PLAY_PRESSED = "PLAY_PRESSED";
        public const string UNLOCK_WEAPON_TYPE = "W_T_UNLOCK";
        public const string UNLOCK_PERK = "P_UNLOCK";
        public const string COLLECT_DIRECTIVE = "DIR_COLLECT";
        public const string COLLECT_CHALLENGE = "CHA_COLLECT";
        public const string MOD_CRAFT = "MOD_CRAFT";
        public const string MOD_RECYCLE = "MOD_RECYCLE";
        public const string LEVEL_UP = "LVL_UP";
        /// <summary>
        /// Ends in an underscore, so appending a number gives a name such as "PLAYER_LVL_7".
        /// </summary>
        public const string PLAYER_LEVEL_PREFIX = "PLAYER_LVL_";
        public const string CURRENCY_GOLD = "GOLD";
        public const string CURRENCY_PARAGON = "PARAGON";
        public const string BUNDLE = "BUNDLE";
        public const string FRIEND_REQUEST_SENT = "FRIEND_REQ";
        public const string FRIEND_REQUEST_ACCEPTED = "FRIEND_RES";
        public const string FRIEND_REQUEST_ACCEPTED_GAME_ANALYTICS = "FRIEND_REQ_ACCEPT";
        public const string CLAN_INVITE = "CLAN_INVITE";
        public const string CLAN_REQUEST_JOIN = "CLAN_REQ_JOIN";
        public const string CLAN_REQUEST_JOIN_GAME_ANALYTICS = "CLAN_REQUEST_JOIN";
        public const string CLAN_INVITE_RESPONSE = "CLAN_INVITE_RES";
        public const string CLAN_INVITE_RESPONSE_GAME_ANALYTICS = "CLAN_INVITE_ACCEPT";
        public const string CLAN_REQUEST_JOIN_RESPONSE = "CLAN_REQ_JOIN_RES";
        public const string CLAN_REQUEST_JOIN_RESPONSE_GAME_ANALYTICS = "CLAN_REQUEST_JOIN_ACCEPT";
        public const string FTUE_STEP = "FTUE_STEP";
        public const string FTUE_FINISH = "FTUE_FINISH";
        public const string MATCH_VOTE = "MATCH_VOTE";
        public const string GAME_INVITE_SENT = "MATCH_INVITE_REQ";
        public const string GAME_INVITE_SENT_GAME_ANALYTICS = "MATCH_INVITE";
        public const string GAME_INVITE_RESPONSE = "MATCH_INVITE_RES";
        public const string GAME_INVITE_RESPONSE_GAME_ANALYTICS = "MATCH_INVITE_ACCEPT";
        public const string STORE_OPEN = "STORE_OPEN";
    }
}
