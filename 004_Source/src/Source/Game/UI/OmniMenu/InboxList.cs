/*
 * Shows the player's inbox as a scrolling list of expandable entries built from the remote cache,
 * and routes each entry's buttons to server calls, menu navigation, game joining and telemetry.
 * OnEnable rebuilds the whole list from RemoteCache.GetInbox. After that, cache events add, remove
 * or update single entries, and LateTick refreshes each visible entry's age every frame. Button
 * presses dispatch on the entry's message type string. Accept and deny requests store the entry in
 * _processingEntry so the asynchronous response handler knows which entry to mark read and report.
 * A shared _isJoining flag, set by JoinGame and by the game-request signals, blocks a second join
 * while one is under way.
 */
using System;
using System.Collections.Generic;
using Neon.Core.Client;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Tickers;
using Source.Core.Caches;
using Source.Core.NeonService;
using Source.Core.ThirdParty.Telemetry;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Friend;
using Source.Game.Atlases;
using Source.Game.UI.Menus;
using Source.Game.UI.Signals;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.OmniMenu
{
    /// <summary>
    /// Lifecycle split: Initialize wires signals, cache events and the entry list; LateTick drives
    /// the clocks; Dispose drops the cache events; OnDestroy drops the entries and signals.
    /// </summary>
    public sealed class InboxList : SYBEVANBehaviour,
                                    IInitialize,
                                    ILateTickable,
                                    IDisposable
    {
        /// <summary>
        /// Parent transform for spawned entries, handed to the MaximizableList in Initialize.
        /// </summary>
        [SerializeField]
        private Transform _scrollContents;

        /// <summary>
        /// Shown only while the list has no entries; it may be left unassigned, as RefreshEmptyText
        /// checks.
        /// </summary>
        [SerializeField]
        private GameObject _emptyText;

        /// <summary>
        /// Visible entries, created in Initialize, so Refresh, Clear and every handler that walks
        /// the list need Initialize to have run first.
        /// </summary>
        private MaximizableList<InboxEntry> _inboxEntries;

        /// <summary>
        /// True while a game connection is being requested. JoinGame or RequestingGameSignal sets
        /// it, and either failure signal clears it, so JoinGame refuses a second join in between.
        /// </summary>
        private bool _isJoining;

        /// <summary>
        /// Entry whose accept or deny request is waiting for a server response. Each Accept or Deny
        /// method overwrites it, so only one request is tracked at a time. On success, the matching
        /// response handler marks it read, reports telemetry and sets it back to null.
        /// </summary>
        private InboxEntry _processingEntry;

        #region Injected Properties

        [Inject]
        private RemoteCache RemoteCache { get; set; }

        [Inject]
        private InboxEntryFactory InboxEntryFactory { get; set; }

        [Inject]
        private IBadgeAtlas BadgeAtlas { get; set; }

        [Inject]
        private RequestActiveMenuSignal RequestActiveMenuSignal { get; set; }

        [Inject]
        private OmniMenuStateSignal OmniMenuStateSignal { get; set; }

        [Inject]
        private IDataService DataService { get; set; }

        [Inject]
        private IClientAPIService APIService { get; set; }

        [Inject]
        private ServerTime ServerTime { get; set; }

        [Inject]
        private INeonService NeonService { get; set; }

        [Inject]
        private RequestingGameSignal RequestingGameSignal { get; set; }

        [Inject]
        private ConnectionFailedSignal ConnectionFailedSignal { get; set; }

        [Inject]
        private RequestingGameFailedSignal RequestingGameFailedSignal { get; set; }

        [Inject]
        private ClanAtlas ClanAtlas { get; set; }

        [Inject]
        private BlockingMessage BlockingMessage { get; set; }

        [Inject]
        private TelemetryService TelemetryService { get; set; }

        [Inject]
        private IPlayerCache PlayerCache { get; set; }

        #endregion

        /// <summary>
        /// Empty override: nothing runs at Awake. Wiring is done in Initialize and the list is
        /// filled in OnEnable.
        /// </summary>
        protected override void Awake()
        {
        }

        #region IUnityLifecycle

        public void Initialize()
        {
            // The null-conditional calls let Initialize continue when a signal was not injected;
            // OnDestroy unregisters the same three handlers.
            RequestingGameSignal?.Register(OnRequestingGame);
            ConnectionFailedSignal?.Register(OnConnectionFailed);
            RequestingGameFailedSignal?.Register(OnRequestingGameFailed);
            // The list spawns entries from InboxEntryFactory under _scrollContents.
            _inboxEntries = new MaximizableList<InboxEntry>(_logger, _scrollContents, InboxEntryFactory);

            if (RemoteCache != null)
            {
                // These events keep the list in step after the full rebuild done by Refresh;
                // Dispose removes the same three handlers.
                RemoteCache.UserUpdated += OnFriendUpdated;
                RemoteCache.InboxMessageAdded += OnInboxMessageAdded;
                RemoteCache.InboxMessageRemoved += OnInboxMessageRemoved;
            }
        }

        private void OnEnable()
        {
            // Rebuilds from the cache on every enable, which also brings in friend updates that
            // OnFriendUpdated skipped while the list was inactive.
            Refresh();
        }

        public void LateTick()
        {
            // Skips work while hidden or before Initialize has created the list.
            if (!isActiveAndEnabled || _inboxEntries == null)
                return;

            // One server time read is shared by every entry for this frame.
            ServerTime.TryGetServerTime(out long now);

            for (int i = 0; i < _inboxEntries.Count; ++i)
                UpdateClock(_inboxEntries[i], now);
        }

        public void Dispose()
        {
            if (RemoteCache != null)
            {
                RemoteCache.UserUpdated -= OnFriendUpdated;
                RemoteCache.InboxMessageAdded -= OnInboxMessageAdded;
                RemoteCache.InboxMessageRemoved -= OnInboxMessageRemoved;
            }
        }

        /// <summary>
        /// Despawns all entries and unhooks their events before dropping signal handlers and
        /// injected references.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            Clear();

            RequestingGameSignal?.UnRegister(OnRequestingGame);
            ConnectionFailedSignal?.UnRegister(OnConnectionFailed);
            RequestingGameFailedSignal?.UnRegister(OnRequestingGameFailed);

            RequestingGameSignal = null;
            ConnectionFailedSignal = null;
            RequestingGameFailedSignal = null;

            RemoteCache = null;
            InboxEntryFactory = null;
            BadgeAtlas = null;
            RequestActiveMenuSignal = null;
            OmniMenuStateSignal = null;
            DataService = null;
            ServerTime = null;
        }

        #endregion

        /// <summary>
        /// Full rebuild: every current entry is despawned, one entry is added per cached message,
        /// then the list is sorted newest first and the empty text updated. Messages with a null
        /// profile are logged and skipped, because AddMessage reads data.Profile.UserID.
        /// </summary>
        private void Refresh()
        {
            Clear();

            List<InboxData> inbox = RemoteCache.GetInbox();

            for (int i = 0; i < inbox.Count; ++i)
            {
                if (inbox[i].Profile != null)
                    AddMessage(inbox[i]);
                else
                    LogError("Could not refresh inbox entry, null profile");
            }

            SortInbox();
            RefreshEmptyText();
        }

        /// <summary>
        /// Unhooks the four entry events before clearing, so despawned entries keep no handlers
        /// pointing into this list; DeleteMessage does the same for a single entry.
        /// </summary>
        private void Clear()
        {
            for (int i = 0; i < _inboxEntries.Count; ++i)
            {
                _inboxEntries[i].MaximizeToggled -= OnMaximizeToggled;
                _inboxEntries[i].ProfilePressed -= OnProfilePressed;
                _inboxEntries[i].IgnorePressed -= OnIgnorePressed;
                _inboxEntries[i].JoinPressed -= OnJoinPressed;
            }

            _inboxEntries.Clear();
        }

        /// <summary>
        /// Spawns and fills one entry for a message whose sender the cache knows. A sender in the
        /// Invalid state is logged and gets no entry. Callers sort and refresh the empty text
        /// afterwards.
        /// </summary>
        private void AddMessage(InboxData data)
        {
            int userID = data.Profile.UserID;
            UserStorageState state = RemoteCache.GetUserState(userID);

            if (state == UserStorageState.Invalid)
            {
                _logger.LogError("Friend is in friend list but not in user data, this is an invalid state, id: " + userID);
                return;
            }

            // SpawnEntry hooks the entry's events before the entry is populated.
            InboxEntry entry = SpawnEntry();
            PopulateEntry(data, RemoteCache.GetCachedUser(userID), entry);
        }

        private void DeleteMessage(InboxEntry entry)
        {
            entry.MaximizeToggled -= OnMaximizeToggled;
            entry.ProfilePressed -= OnProfilePressed;
            entry.IgnorePressed -= OnIgnorePressed;
            entry.JoinPressed -= OnJoinPressed;

            _inboxEntries.Despawn(entry);
        }

        /// <summary>
        /// Each spawned entry gets these four handlers; Clear and DeleteMessage remove the same
        /// four.
        /// </summary>
        private InboxEntry SpawnEntry()
        {
            InboxEntry entry = _inboxEntries.Spawn();

            entry.MaximizeToggled += OnMaximizeToggled;
            entry.ProfilePressed += OnProfilePressed;
            entry.IgnorePressed += OnIgnorePressed;
            entry.JoinPressed += OnJoinPressed;

            return entry;
        }

        private void PopulateEntry(InboxData data, RemoteUserData userData, InboxEntry entry)
        {
            // Null input is logged and the already spawned entry is left unpopulated.
            if (data == null || entry == null || userData == null)
            {
                LogError("Could not populate inbox entry, null data");
                return;
            }

            // Clan data may be null; only clanData?.Clan is passed on, so a user with no cached
            // clan gets a null clan.
            RemoteClanData clanData = RemoteCache.GetClan(userData.Profile.ClanID);

            entry.gameObject.SetActive(true);

            GameMode gameMode = null;

            // The property pattern fails both for a null presence and for RoomID 0, so a game mode
            // is looked up only when the message's presence has a room.
            if (data.Presence is { RoomID: not 0 })
                gameMode = GetGameMode(data.Presence);

            entry.Populate(BadgeAtlas,
                           ClanAtlas,
                           data,
                           userData.Profile,
                           clanData?.Clan,
                           userData.Presence,
                           gameMode);
        }

        private void SortInbox()
        {
            _inboxEntries.Sort(InboxComparer);
        }

        /// <summary>
        /// Orders newest first. If a was created at 100 and b at 200, the comparer returns 100, a
        /// positive result, so b sorts ahead of a.
        /// </summary>
        private static int InboxComparer(InboxEntry a, InboxEntry b)
        {
            return (int)(b.CreatedTimestamp - a.CreatedTimestamp);
        }

        private static void UpdateClock(InboxEntry entry, long now)
        {
            // Hidden entries are skipped; LateTick itself runs only while the list is active.
            if (entry.isActiveAndEnabled)
            {
                // Elapsed time cut to whole minutes, in seconds: now 1000 and created 875 give
                // 125, and 125 - 125 % 60 gives 120.
                int secondsAgo = (int)(now - entry.CreatedTimestamp);
                secondsAgo -= secondsAgo % 60; // Round to nearest minute.
                entry.UpdateClock(secondsAgo);
            }
        }

        /// <summary>
        /// Returns null when presence is null or DataService does not know the game mode ID; only
        /// the second case is logged.
        /// </summary>
        private GameMode GetGameMode(UserPresenceData presence)
        {
            GameMode gameMode = null;

            if (presence != null)
            {
                gameMode = DataService.GetGameMode(presence.GameModeID);

                if (gameMode == null)
                    LogError("Could not find game mode: " + presence.GameModeID);
            }

            return gameMode;
        }

        /// <summary>
        /// Friend request methods send the sender's user ID; OnFriendAccepted and OnFriendDenied
        /// check the response's FriendID against it.
        /// </summary>
        private void AcceptFriendRequest(InboxEntry entry)
        {
            _processingEntry = entry;

            APIService.AcceptFriend(entry.UserID, OnFriendAccepted);
        }

        private void DenyFriendRequest(InboxEntry entry)
        {
            _processingEntry = entry;

            APIService.DenyFriend(entry.UserID, OnFriendDenied);
        }

        /// <summary>
        /// Clan invite methods send the clan ID from the message, not a user ID.
        /// </summary>
        private void AcceptClanInvite(InboxEntry entry)
        {
            _processingEntry = entry;

            APIService.AcceptClanInvite(entry.InboxData.Clan.ClanID, OnClanInviteAccepted);
        }

        private void DenyClanInvite(InboxEntry entry)
        {
            _processingEntry = entry;

            APIService.DenyClanInvite(entry.InboxData.Clan.ClanID, OnClanInviteDenied);
        }

        /// <summary>
        /// Clan member request methods send the requesting user's ID from the message profile.
        /// </summary>
        private void AcceptClanMember(InboxEntry entry)
        {
            _processingEntry = entry;

            APIService.AcceptClanMember(entry.InboxData.Profile.UserID, OnMemberRequestAccepted);
        }

        private void DenyClanMember(InboxEntry entry)
        {
            _processingEntry = entry;

            APIService.DenyClanMember(entry.InboxData.Profile.UserID, OnMemberRequestDenied);
        }

        /// <summary>
        /// Removes the entry through InboxEntry.Remove, then tells the cache the message is read; a
        /// null entry does nothing.
        /// </summary>
        private void MarkAsRead(InboxEntry selectedEntry)
        {
            if (selectedEntry == null)
                return;

            selectedEntry.Remove();
            RemoteCache?.MarkAsRead(selectedEntry.InboxData);
        }

        /// <summary>
        /// Only the first call starts a connection. Until a failure signal clears _isJoining,
        /// further calls show a blocking message instead.
        /// </summary>
        private void JoinGame(int roomID)
        {
            if (!_isJoining)
            {
                _isJoining = true;
                NeonService.ConnectWithRoomID(roomID, null);
            }
            else
            {
                BlockingMessage.Display("You are already joining a game.", 1.5f);
            }
        }

        /// <summary>
        /// ReferenceEquals detects only an unassigned field, not Unity's overloaded equality for
        /// destroyed objects.
        /// </summary>
        private void RefreshEmptyText()
        {
            if (ReferenceEquals(_emptyText, null))
                return;

            _emptyText.SetActive(_inboxEntries.Count == 0);
        }

        #region Handlers

        /// <summary>
        /// Ignored while inactive, because OnEnable's Refresh rebuilds from the cache anyway. Only
        /// the first entry with the friend's user ID gets its online state updated, and then the
        /// list is re-sorted.
        /// </summary>
        private void OnFriendUpdated(RemoteUserData friend)
        {
            if (isActiveAndEnabled)
            {
                if (friend == null)
                {
                    LogError("friend is null");
                    return;
                }

                for (int i = 0; i < _inboxEntries.Count; ++i)
                {
                    if (_inboxEntries[i].UserID == friend.Profile.UserID)
                    {
                        _inboxEntries[i].SetOnline(friend.Presence);
                        break;
                    }
                }

                SortInbox();
            }
        }

        /// <summary>
        /// Unlike OnFriendUpdated, this runs whether or not the list is active.
        /// </summary>
        private void OnInboxMessageAdded(InboxData data)
        {
            AddMessage(data);
            SortInbox();
            RefreshEmptyText();
        }

        private void OnInboxMessageRemoved(string inboxID)
        {
            // Removes at most one entry, the first whose message ID matches; the empty text is
            // refreshed only when an entry was removed.
            for (int i = 0; i < _inboxEntries.Count; ++i)
            {
                if (inboxID == _inboxEntries[i].InboxData.ID)
                {
                    DeleteMessage(_inboxEntries[i]);
                    RefreshEmptyText();
                    break;
                }
            }
        }

        /// <summary>
        /// Marks the message seen on a toggle where the entry reports it is not maximized and the
        /// cache has not yet recorded it as seen, so each message is marked at most once.
        /// </summary>
        private void OnMaximizeToggled(IMaximizableListElement selectedEntry)
        {
            var entry = selectedEntry as InboxEntry;

            if (entry != null && !entry.IsMaximized && RemoteCache != null && RemoteCache.HasBeenSeen(entry.InboxData.ID) == false)
                RemoteCache.MarkAsSeen(entry.InboxData.ID);
        }

        private void OnProfilePressed(InboxEntry selectedEntry)
        {
            if (selectedEntry == null)
                return;

            // Opens the sender's profile screen, collapses the entry and asks the omni menu to
            // close.
            RequestActiveMenuSignal?.Fire(ScreenTransitionType.Scroll, ScreenId.Profile, true, selectedEntry.UserID);
            selectedEntry.SetMaximized(false);
            OmniMenuStateSignal?.Fire(OmniMenuState.CloseRequested);

            // An accepted friend request notice is marked read once its profile is opened.
            if (selectedEntry.MessageType == "friend-request-accepted")
                MarkAsRead(selectedEntry);
        }

        /// <summary>
        /// Ignore means deny for the three request types; each is sent to the server and finished
        /// in its response handler. A game invite is marked read and reported as rejected, and any
        /// other type is simply marked read.
        /// </summary>
        private void OnIgnorePressed(InboxEntry selectedEntry)
        {
            switch (selectedEntry.MessageType)
            {
                case "friend-request-received":
                    DenyFriendRequest(selectedEntry);
                    break;

                case "clan-invite-received":
                    DenyClanInvite(selectedEntry);
                    break;

                case "member-request-received":
                    DenyClanMember(selectedEntry);
                    break;

                case "game-invite-received":
                    MarkAsRead(selectedEntry);
                    LogGameInviteReceived(selectedEntry, false);
                    break;


                default:
                    MarkAsRead(selectedEntry);
                    break;
            }
        }

        /// <summary>
        /// Join means accept: request types go to the server. A game invite is marked read, closes
        /// the menu, starts joining its room and is reported as accepted. Types with no accept
        /// action are logged.
        /// </summary>
        private void OnJoinPressed(InboxEntry selectedEntry)
        {
            if (selectedEntry == null)
                return;

            switch (selectedEntry.MessageType)
            {
                case "friend-request-received":
                    AcceptFriendRequest(selectedEntry);
                    break;

                case "game-invite-received":
                    MarkAsRead(selectedEntry);
                    OmniMenuStateSignal?.Fire(OmniMenuState.CloseRequested);
                    JoinGame(selectedEntry.RoomID);
                    LogGameInviteReceived(selectedEntry, true);
                    break;

                case "clan-invite-received":
                    AcceptClanInvite(selectedEntry);
                    break;

                case "member-request-received":
                    AcceptClanMember(selectedEntry);
                    break;
                default:
                    LogError("Unhandled message type: " + selectedEntry.MessageType);
                    break;
            }
        }

        private void LogGameInviteReceived(InboxEntry gameInviteEntry, bool accepted)
        {
            if (gameInviteEntry == null || gameInviteEntry.InboxData == null || gameInviteEntry.InboxData.Presence == null ||
                gameInviteEntry.InboxData.Profile == null)
            {
                // dataMissing guards the later checks so building the message never dereferences a
                // null InboxData. The logged flags read, in order: entry null, data missing,
                // presence missing, profile missing.
                bool dataMissing = gameInviteEntry == null || gameInviteEntry.InboxData == null;
                LogError("Invalid game invite: " + (gameInviteEntry == null) + dataMissing + (dataMissing || gameInviteEntry.InboxData.Presence == null) +
                         (dataMissing || gameInviteEntry.InboxData.Profile == null));
                return;
            }

            // An unknown game mode yields a null key, which is still reported.
            var gameMode = DataService.GetGameMode(gameInviteEntry.InboxData.Presence.GameModeID);
            string gameModeKey = gameMode?.Key;

            TelemetryService.GameInviteResponse(PlayerCache.UserData.Profile.UserID,
                                                PlayerCache.UserData.Profile.LevelID,
                                                gameInviteEntry.InboxData.Profile.UserID,
                                                gameInviteEntry.InboxData.Profile.LevelID,
                                                gameModeKey,
                                                accepted ? AnalyticsRequestType.Accept : AnalyticsRequestType.Reject);
        }


        /// <summary>
        /// Success with a matching FriendID marks the entry read, reports the acceptance and
        /// releases the tracked entry. A mismatch is logged, and a failure shows the server's error
        /// message; both leave the tracked entry set.
        /// </summary>
        private void OnFriendAccepted(RequestFriendResponse response)
        {
            if (response.Success)
            {
                // On success the entry is marked read and the tracked entry is released.
                if (_processingEntry != null && response.Data.FriendID == _processingEntry.UserID)
                {
                    MarkAsRead(_processingEntry);
                    TelemetryService.FriendRequestResponse(PlayerCache.UserData.Profile.UserID,
                                                           PlayerCache.UserData.Profile.LevelID,
                                                           _processingEntry.InboxData.Profile.UserID,
                                                           _processingEntry.InboxData.Profile.LevelID,
                                                           AnalyticsRequestType.Accept);

                    _processingEntry = null;
                }
                else
                    LogError("Processing entry's user ID did not match the response's user ID");
            }
            else
                BlockingMessage.Display(response.Error.Message, 1.5f);
        }

        /// <summary>
        /// Same flow as OnFriendAccepted, reported as a rejection.
        /// </summary>
        private void OnFriendDenied(RequestFriendResponse response)
        {
            if (response.Success)
            {
                if (_processingEntry != null && response.Data.FriendID == _processingEntry.UserID)
                {
                    MarkAsRead(_processingEntry);
                    TelemetryService.FriendRequestResponse(PlayerCache.UserData.Profile.UserID,
                                                           PlayerCache.UserData.Profile.LevelID,
                                                           _processingEntry.InboxData.Profile.UserID,
                                                           _processingEntry.InboxData.Profile.LevelID,
                                                           AnalyticsRequestType.Reject);

                    _processingEntry = null;
                }
                else
                    LogError("Processing entry's user ID did not match the response's user ID");
            }
            else
                BlockingMessage.Display(response.Error.Message, 1.5f);
        }

        /// <summary>
        /// Keeps _isJoining in step with game requests started elsewhere, so JoinGame also refuses
        /// while those are in progress.
        /// </summary>
        private void OnRequestingGame()
        {
            _isJoining = true;
        }

        /// <summary>
        /// Either failure signal lets JoinGame start a new connection.
        /// </summary>
        private void OnConnectionFailed(ConnectionStatus connectionStatus, string message)
        {
            _isJoining = false;
        }

        private void OnRequestingGameFailed(string message)
        {
            _isJoining = false;
        }

        /// <summary>
        /// Relies on _processingEntry having been set by AcceptClanMember; unlike the friend
        /// handlers, this one does not match the response against the entry.
        /// </summary>
        private void OnMemberRequestAccepted(Response response)
        {
            if (response.Success)
            {
                MarkAsRead(_processingEntry);
                TelemetryService.ClanRequestJoinResponse(PlayerCache.UserData.Profile.ClanID,
                                                         PlayerCache.UserData.Profile.UserID,
                                                         PlayerCache.UserData.Profile.LevelID,
                                                         _processingEntry.InboxData.Profile.UserID,
                                                         _processingEntry.InboxData.Profile.LevelID,
                                                         AnalyticsRequestType.Accept);
                _processingEntry = null;
            }
            else
                BlockingMessage.Display(response.Error.Message, 1.5f);
        }

        /// <summary>
        /// Same as OnMemberRequestAccepted, reported as a rejection.
        /// </summary>
        private void OnMemberRequestDenied(Response response)
        {
            if (response.Success)
            {
                MarkAsRead(_processingEntry);
                TelemetryService.ClanRequestJoinResponse(PlayerCache.UserData.Profile.ClanID,
                                                         PlayerCache.UserData.Profile.UserID,
                                                         PlayerCache.UserData.Profile.LevelID,
                                                         _processingEntry.InboxData.Profile.UserID,
                                                         _processingEntry.InboxData.Profile.LevelID,
                                                         AnalyticsRequestType.Reject);

                _processingEntry = null;
            }
            else
                BlockingMessage.Display(response.Error.Message, 1.5f);
        }

        /// <summary>
        /// Relies on _processingEntry having been set by AcceptClanInvite; telemetry reports the
        /// clan ID taken from the message.
        /// </summary>
        private void OnClanInviteAccepted(Response response)
        {
            if (response.Success)
            {
                MarkAsRead(_processingEntry);
                TelemetryService.ClanInviteReponse(_processingEntry.InboxData.Clan.ClanID,
                                                   PlayerCache.UserData.Profile.UserID,
                                                   PlayerCache.UserData.Profile.LevelID,
                                                   AnalyticsRequestType.Accept);
                _processingEntry = null;
            }
            else
                BlockingMessage.Display(response.Error.Message, 1.5f);
        }

        /// <summary>
        /// Mirror of OnClanInviteAccepted, reported as a rejection.
        /// </summary>
        private void OnClanInviteDenied(Response response)
        {
            if (response.Success)
            {
                MarkAsRead(_processingEntry);
                TelemetryService.ClanInviteReponse(_processingEntry.InboxData.Clan.ClanID,
                                                   PlayerCache.UserData.Profile.UserID,
                                                   PlayerCache.UserData.Profile.LevelID,
                                                   AnalyticsRequestType.Reject);
                _processingEntry = null;
            }
            else
                BlockingMessage.Display(response.Error.Message, 1.5f);
        }

        #endregion
    }
}
