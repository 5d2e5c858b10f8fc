/*
 * Each public method builds a dictionary of short keys for one event and passes it to Send. Send
 * serializes the dictionary with Json.NET and writes one log line holding the event name and the
 * JSON. Nothing is buffered, so every call logs at once. Within an event, u and l are the user's
 * ID and level and r is a response, and AnalyticsRequestType responses are stored as their integer
 * values.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SYBEVAN.Logging;

namespace Source.Core.ThirdParty.Telemetry
{
    /// <summary>
    /// Turns what the player does into telemetry events, named by CustomEvents, with their values
    /// as JSON, and sends them through the log, which forwards them to the log server.
    /// </summary>
    public sealed class TelemetryService
    {
        #region Private Fields
        /// <summary>
        /// The only dependency; if it is null, Send logs nothing.
        /// </summary>
        private readonly ISBMLog _logger;
        #endregion

        #region Constructor
        public TelemetryService(ISBMLog logger)
        {
            _logger = logger;
        }
        #endregion

        #region Scenes
        public void StartSceneLoad(string fromScene, string toScene)
        {
            // Start and complete share the SCENE event name; the state value tells them apart, and
            // only complete carries the load time in ms.
            Send(CustomEvents.SCENE, new Dictionary<string, object> { { "from", fromScene }, { "to", toScene }, { "state", "start" } });
        }

        public void CompleteSceneLoad(string fromScene, string toScene, int loadTimeMS)
        {
            Send(CustomEvents.SCENE, new Dictionary<string, object> { { "from", fromScene }, { "to", toScene }, { "state", "complete" }, { "ms", loadTimeMS } });
        }
        #endregion

        #region Social
        public void FriendRequestSent(int userID, int userLevel, int friendID, int friendLevel)
        {
            Send(CustomEvents.FRIEND_REQUEST_SENT, new Dictionary<string, object> { { "u", userID }, { "l", userLevel }, { "f", friendID }, { "fl", friendLevel } });
        }

        public void FriendRequestResponse(int userID, int userLevel, int friendID, int friendLevel, AnalyticsRequestType response)
        {
            // Logged under FRIEND_REQUEST_ACCEPTED whatever the answer; r holds the
            // AnalyticsRequestType cast to int, which tells the answers apart.
            Send(CustomEvents.FRIEND_REQUEST_ACCEPTED, new Dictionary<string, object> { { "u", userID }, { "l", userLevel }, { "f", friendID }, { "fl", friendLevel }, { "r", (int)response } });
        }

        public void ClanInvite(int clanID, int userID, int userLevel, int inviteeID, int inviteeLevel)
        {
            // i and il hold the invitee's ID and level, next to u and l for the user and c for the
            // clan.
            Send(CustomEvents.CLAN_INVITE, new Dictionary<string, object> { { "c", clanID }, { "u", userID }, { "l", userLevel }, { "i", inviteeID }, { "il", inviteeLevel } });
        }

        public void ClanInviteReponse(int clanID, int userID, int userLevel, AnalyticsRequestType response)
        {
            Send(CustomEvents.CLAN_INVITE_RESPONSE, new Dictionary<string, object> { { "c", clanID }, { "u", userID }, { "l", userLevel }, { "r", (int)response } });
        }

        public void ClanRequestJoinResponse(int clanID, int userID, int userLevel, int requesterID, int requesterLevel, AnalyticsRequestType response)
        {
            // q and ql hold the requester's ID and level, kept apart from u and l, which hold the
            // user's.
            Send(CustomEvents.CLAN_REQUEST_JOIN_RESPONSE, new Dictionary<string, object> { { "c", clanID }, { "u", userID }, { "l", userLevel }, { "q", requesterID }, { "ql", requesterLevel }, { "r", (int)response } });
        }

        public void GameInviteSent(int userID, int userLevel, int friendID, int friendLevel, string map, string gameMode)
        {
            // The map and mode go as strings, not IDs, so the JSON holds whatever names the caller
            // passes.
            Send(CustomEvents.GAME_INVITE_SENT, new Dictionary<string, object> { { "u", userID }, { "l", userLevel }, { "f", friendID }, { "fl", friendLevel }, { "m", map }, { "md", gameMode } });
        }

        public void GameInviteResponse(int userID, int userLevel, int friendID, int friendLevel, string gameMode, AnalyticsRequestType response)
        {
            // Unlike the sent invite, the response carries only the mode, with no map.
            Send(CustomEvents.GAME_INVITE_RESPONSE, new Dictionary<string, object> { { "u", userID }, { "l", userLevel }, { "f", friendID }, { "fl", friendLevel }, { "md", gameMode }, { "r", (int)response } });
        }
        #endregion

        #region Play and Armory
        public void PressPlay()
        {
            // Passes no values, so Send writes {} in place of JSON.
            Send(CustomEvents.PLAY_PRESSED, null);
        }

        public void CraftMod(CraftingAnalyticsInfo info)
        {
            // ing holds IngredientCosts as given, and Json.NET serializes whatever shape that
            // value has.
            Send(CustomEvents.MOD_CRAFT, new Dictionary<string, object> { { "id", info.WeaponID }, { "t", info.TypeID }, { "g", info.GoldCost }, { "p", info.ParagonCost }, { "ing", info.IngredientCosts } });
        }

        public void RecycleMod(RecyclingAnalyticsInfo info)
        {
            Send(CustomEvents.MOD_RECYCLE, new Dictionary<string, object> { { "id", info.WeaponID }, { "g", info.GoldCost }, { "p", info.ParagonCost }, { "xp", info.RewardXP } });
        }
        #endregion

        #region Private Methods
        private void Send(string eventName, Dictionary<string, object> values)
        {
            // Serializes only when there are values; a null dictionary logs the literal {}, so
            // null and an empty dictionary look the same in the log.
            _logger?.Log("Telemetry {0} {1}", eventName, values != null ? JsonConvert.SerializeObject(values) : "{}");
        }
        #endregion
    }
}
