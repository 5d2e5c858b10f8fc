/*
 * Keeps an in-memory picture of the users, clans, friend IDs and inbox messages that the local
 * player can see, and keeps it current from server responses and real-time events. Initialize
 * subscribes to the real-time event signal, the app pause signal and the API service's
 * UserDataReceived event. Each time local user data arrives, InitializeCache clears every
 * collection and rebuilds it from PlayerCache.UserData. Named real-time events are routed to
 * handlers that change friends, clan membership, presences and the inbox, and then raise this
 * class's events. Read, notified and seen message IDs are kept per user in UserSettings and saved
 * there.
 */
using System;
using System.Collections.Generic;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;
using Source.Core.Connectivity;
using Source.Core.Settings;
using Source.Core.ThirdParty;
using Source.Core.ThirdParty.Telemetry;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Data;
using Source.Core.WebServices.Responses.Clan;
using Source.Core.WebServices.Responses.Friend;
using Source.Core.WebServices.Responses.User;
using Source.Game.UI.Menus.Settings;

namespace Source.Core.Caches {
  public sealed class RemoteCache : IInitialize, IDisposable {
    /// <summary>
    /// Age after which IsClanStale treats a clan as out of date, in the same units as
    /// LastUpdatedTime and the server time. For example, a clan updated at 1000 becomes stale once
    /// the server time passes 1300.
    /// </summary>
    private const int ClanRefreshSeconds = 300;
    /// <summary>
    /// Keyed by user ID; holds the local user, friends, clan members and inbox senders. Entries are
    /// created lazily through GetOrCreateUser and are removed only by the Clear in InitializeCache,
    /// so a removed friend or a departed member keeps an entry.
    /// </summary>
    private Dictionary<int, RemoteUserData> _users;
    /// <summary>
    /// Every processed message is kept here, including read and internal ones; visibility is
    /// decided when the inbox is read, by checking the per-user settings.
    /// </summary>
    private List<InboxData> _inbox;
    /// <summary>
    /// Friend user IDs only; their profiles and presences live in _users.
    /// </summary>
    private HashSet<int> _friends;

    /// <summary>
    /// Holds only the most recent callback given to RequestFullUser or RequestFullClanWithMembers.
    /// The response handlers invoke whatever is stored when the reply arrives.
    /// </summary>
    private RequestFullHandler _requestUserCallback;
    private RequestFullClanHandler _requestClanCallback;

    /// <summary>
    /// One pending-callback slot per clan action; each public action overwrites its slot before it
    /// calls the API.
    /// </summary>
    private ResponseHandler<SearchClanResponse> _searchClanCallback;
    private ResponseHandler<CreateClanResponse> _createClanCallback;
    private ResponseHandler<EditClanResponse> _editClanCallback;
    private ResponseHandler<SearchClanResponse> _getSuggestedClansCallback;
    private ResponseHandler<Response> _leaveClanCallback;

    /// <summary>
    /// Keyed by clan ID; the local clan and friends' clans are filled by InitializeCache, and
    /// search results, suggestions and events add more.
    /// </summary>
    private Dictionary<int, RemoteClanData> _clans;

    [Inject] private ISBMLog Logger { get; set; }
    [Inject] private IPlayerCache PlayerCache { get; set; }
    [Inject] private IClientAPIService APIService { get; set; }
    [Inject] private RTNEventReceivedSignal RTNEventReceivedSignal { get; set; }
    [Inject] private UserSettingsData UserSettings { get; set; }
    [Inject] private BuildSettings BuildSettings { get; set; }
    [Inject] private ServerTime ServerTime { get; set; }
    [Inject] private ApplicationReloadSignal ApplicationReloadSignal { get; set; }
    [Inject] private TelemetryService TelemetryService { get; set; }
    [Inject] private ApplicationPausedSignal ApplicationPausedSignal { get; set; }

    /// <summary>
    /// Creating the collections up front means lookups made before the first InitializeCache report
    /// "not found" instead of throwing.
    /// </summary>
    public RemoteCache() {
      _users = new Dictionary<int, RemoteUserData>();
      _inbox = new List<InboxData>();
      _friends = new HashSet<int>();
      _clans = new Dictionary<int, RemoteClanData>();
    }

    /// <summary>
    /// Until APIService raises UserDataReceived the cache stays empty, because only that handler,
    /// and the resume path, call InitializeCache.
    /// </summary>
    public void Initialize() {
      RTNEventReceivedSignal?.Register(OnRTNEventReceived);
      ApplicationPausedSignal.Register(OnAppPaused);

      if (APIService != null) {
        APIService.UserDataReceived += OnLocalUserDataReceived;
      }
    }

    /// <summary>
    /// The handlers are removed before the references are cleared, because unregistering reads
    /// those same properties.
    /// </summary>
    public void Dispose() {
      RTNEventReceivedSignal?.UnRegister(OnRTNEventReceived);
      ApplicationPausedSignal.UnRegister(OnAppPaused);

      if (APIService != null) {
        APIService.UserDataReceived -= OnLocalUserDataReceived;
      }

      Logger = null;
      PlayerCache = null;
      APIService = null;
      RTNEventReceivedSignal = null;
      ServerTime = null;
      ApplicationReloadSignal = null;
    }

    /// <summary>
    /// Returns FullFresh for a full profile, Shallow when only a partial profile is cached, and
    /// Invalid when the user is unknown or has no profile; both Invalid cases are logged.
    /// </summary>
    public UserStorageState GetUserState(int userID) {
      if (_users.ContainsKey(userID)) {
        RemoteUserData user = _users[userID];

        // Full user profile
        if (user.IsFullProfile) {
          return UserStorageState.FullFresh;
        }

        // This might have just a name or all data
        if (user.Profile != null) {
          return UserStorageState.Shallow;
        }

        Logger.Log($"Could not find shallow user data {userID}");
        return UserStorageState.Invalid;
      }

      Logger.Log($"Could not find user {userID}");
      return UserStorageState.Invalid;
    }

    /// <summary>
    /// Looks the user up in the cache only and never fetches; a miss is logged and returns null.
    /// RequestFullUser is the fetching path.
    /// </summary>
    public RemoteUserData GetCachedUser(int userID) {
      if (!_users.ContainsKey(userID)) {
        Logger.Log($"Could not find user {userID}");
        return null;
      }

      return _users[userID];
    }

    /// <summary>
    /// With the clan feature off this returns null even for cached clans, so every caller that goes
    /// through GetClan treats the clan as absent.
    /// </summary>
    public RemoteClanData GetClan(int clanID) {
      if (!BuildSettings.FeatureSettings.Clan) {
        return null;
      }

      if (!_clans.ContainsKey(clanID)) {
        return null;
      }

      return _clans[clanID];
    }

    /// <summary>
    /// A clan that was never updated (time 0) is always stale. If the server time is unavailable, a
    /// clan with a nonzero time is never stale. Example: updated at 1000, server time 1300 gives
    /// 1300 &lt; 1300, which is false, so the clan is fresh; at 1301 it is stale.
    /// </summary>
    public bool IsClanStale(RemoteClanData remoteClan) {
      long serverTime;
      bool hasServerTime = ServerTime.TryGetServerTime(out serverTime);
      return remoteClan.LastUpdatedTime == 0 || (hasServerTime && (remoteClan.LastUpdatedTime + ClanRefreshSeconds) < serverTime);
    }

    /// <summary>
    /// Builds a new list on each call, in arrival order, leaving out read messages and internal
    /// types.
    /// </summary>
    public List<InboxData> GetInbox() {
      List<InboxData> inbox = new List<InboxData>();

      for (int i = 0; i < _inbox.Count; i++) {
        InboxData data = _inbox[i];
        if (ShouldShowToUser(data)) {
          inbox.Add(data);
        }
      }

      return inbox;
    }

    /// <summary>
    /// Returns the first unread match or null. Unlike GetInbox, it does not exclude internal types,
    /// so sent-type messages can be returned.
    /// </summary>
    public InboxData GetMessageFromUserOfType(int userID, string inviteType) {
      InboxData result = null;

      IndividualUserSettingsData user = GetOrCreateSettings();

      for (int i = 0; i < _inbox.Count; i++) {
        if (_inbox[i].Profile != null && _inbox[i].Profile.UserID == userID && _inbox[i].Type == inviteType && !user.ReadMessages.Contains(_inbox[i].ID)) {
          result = _inbox[i];
          break;
        }
      }

      return result;
    }

    /// <summary>
    /// Same search as GetMessageFromUserOfType, but it matches on the message's clan instead of its
    /// sender.
    /// </summary>
    public InboxData GetMessageFromClanOfType(int clanID, string inviteType) {
      InboxData result = null;

      IndividualUserSettingsData user = GetOrCreateSettings();

      for (int i = 0; i < _inbox.Count; i++) {
        if (_inbox[i].Clan != null && _inbox[i].Clan.ClanID == clanID && _inbox[i].Type == inviteType && !user.ReadMessages.Contains(_inbox[i].ID)) {
          result = _inbox[i];
          break;
        }
      }

      return result;
    }

    /// <summary>
    /// A message is shown only if its ID is not in ReadMessages and its type is not internal.
    /// </summary>
    private bool ShouldShowToUser(InboxData data) {
      IndividualUserSettingsData user = GetOrCreateSettings();
      return !user.ReadMessages.Contains(data.ID) && !IsInternalMessage(data.Type);
    }

    /// <summary>
    /// The unread check avoids the error that MarkAsReadInternal logs for repeats. Settings are
    /// saved only when something changed.
    /// </summary>
    public void MarkAsRead(InboxData data) {
      IndividualUserSettingsData user = GetOrCreateSettings();

      if (!user.ReadMessages.Contains(data.ID)) {
        MarkAsReadInternal(data);
        UserSettings.Save();
      }
    }

    public bool IsFriend(int userID) {
      return _friends.Contains(userID);
    }

    /// <summary>
    /// Returns a copy, so callers can modify it without touching the cache; HashSet order is
    /// unspecified.
    /// </summary>
    public List<int> GetFriends() {
      return new List<int>(_friends);
    }

    /// <summary>
    /// A null profile is logged and ignored. Otherwise the cached entry is created if needed and
    /// its profile is replaced with the given fullness.
    /// </summary>
    public void SetUser(ProfileData statData, bool isFull) {
      if (statData == null) {
        Logger.LogError("Null user profile");
        return;
      }

      int userID = statData.UserID;

      RemoteUserData user = GetOrCreateUser(userID);
      user.SetProfile(statData, isFull);

      // Only notify the world about this friend if he is actually one, changing that could cause weird side effects if it's mid-way changing
      if (_friends.Contains(userID)) {
        UserUpdated?.Invoke(user);
      }
    }

    /// <summary>
    /// Stamps the clan with the current server time and caches each given member as a shallow
    /// profile. The local user is skipped so that the full profile cached for them in
    /// InitializeCache is not downgraded.
    /// </summary>
    public void SetClan(ClanData clanData, bool isFullClan, ProfileData[] members = null) {
      if (clanData == null) {
        Logger.LogError("Null clan");
        return;
      }

      var clanID = clanData.ClanID;
      var clan = GetOrCreateClan(clanID);
      long serverTime;
      ServerTime.TryGetServerTime(out serverTime);
      clan.SetClan(clanData, isFullClan, serverTime, members);

      if (members != null && members.Length > 0) {
        for (int i = 0; i < members.Length; i++) {
          if (members[i].UserID != PlayerCache.UserData.Profile.UserID) {
            var user = GetOrCreateUser(members[i].UserID);
            user.SetProfile(members[i], false);
          }
        }
      }
    }

    /// <summary>
    /// A null clan is ignored. Otherwise the clan and its members are written into PlayerCache and
    /// cached as a full clan.
    /// </summary>
    private void SetLocalClan(ClanData clan, ProfileData[] members) {
      if (clan != null) {
        PlayerCache.UserData.Profile.ClanID = clan.ClanID;
        PlayerCache.UserData.ClanData = new ClanWithMembersData {
          Clan = clan,
          Members = members
        };
        SetClan(clan, true, members);
      }
    }

    /// <summary>
    /// Must run before the local ClanID is reset, because the cached clan is found through that ID.
    /// If the local user owned the clan, the cached OwnerID is set to 0, and the clan is stored
    /// again as not full.
    /// </summary>
    private void ClearLocalClan() {
      if (_clans.ContainsKey(PlayerCache.UserData.Profile.ClanID)) {
        var localClanCache = _clans[PlayerCache.UserData.Profile.ClanID];
        if (localClanCache.Clan.OwnerID == PlayerCache.UserData.Profile.UserID) {
          localClanCache.Clan.OwnerID = 0;
        }

        long serverTime;
        ServerTime.TryGetServerTime(out serverTime);
        localClanCache.SetClan(localClanCache.Clan, false, serverTime);
      }

      PlayerCache.UserData.Profile.ClanID = 0;
      PlayerCache.UserData.ClanData = null;

      ClanLeft?.Invoke();
    }

    /// <summary>
    /// The callback is stored even when it is answered at once from the cache. Otherwise the user
    /// is fetched and OnRemoteUserDataReceived answers it.
    /// </summary>
    public void RequestFullUser(int userID, RequestFullHandler callback) {
      _requestUserCallback = callback;

      if (_users.ContainsKey(userID) && _users[userID].IsFullProfile) {
        callback?.Invoke(_users[userID]);
      } else {
        APIService.GetUserData(userID, OnRemoteUserDataReceived);
      }
    }

    /// <summary>
    /// The cached clan is used only if it is full, has a member list and is not stale; in every
    /// other case it is fetched again.
    /// </summary>
    public void RequestFullClanWithMembers(int clanID, RequestFullClanHandler callback) {
      _requestClanCallback = callback;
      _clans.TryGetValue(clanID, out RemoteClanData remoteClanData);
      if (remoteClanData != null && remoteClanData.IsFullClan && remoteClanData.HasMemberList && !IsClanStale(remoteClanData)) {
        callback?.Invoke(remoteClanData);
      } else {
        APIService.GetClanData(clanID, OnRemoteClanDataReceived);
      }
    }

    public void RemoveFriend(int userID, ResponseHandler<RequestFriendResponse> onResponse) {
      // Only forwards the request. _friends changes only in ProcessFriendRemoved, when a
      // "friend-removed" event is handled.
      APIService.RemoveFriend(userID, onResponse);
    }

    public bool HasBeenNotified(string inboxID) {
      var user = GetOrCreateSettings();
      return user.NotifiedMessages.Contains(inboxID);
    }

    /// <summary>
    /// Adds the ID and saves only the first time; repeated calls do nothing.
    /// </summary>
    public void MarkAsNotified(string inboxID) {
      var user = GetOrCreateSettings();
      if (!user.NotifiedMessages.Contains(inboxID)) {
        user.NotifiedMessages.Add(inboxID);
        UserSettings.Save();
      }
    }

    public bool HasBeenSeen(string inboxID) {
      var user = GetOrCreateSettings();
      return user.SeenMessages.Contains(inboxID);
    }

    /// <summary>
    /// The ID is stored and saved only once, but InboxMessageSeen fires on every call.
    /// </summary>
    public void MarkAsSeen(string inboxID) {
      var user = GetOrCreateSettings();
      if (!user.SeenMessages.Contains(inboxID)) {
        user.SeenMessages.Add(inboxID);
        UserSettings.Save();
      }

      InboxMessageSeen?.Invoke(inboxID);
    }

    public void SearchClan(string searchQuery, ResponseHandler<SearchClanResponse> onSearched) {
      _searchClanCallback = onSearched;
      // If APIService is null, no request is sent and the stored callback is never invoked. The
      // same holds for the other clan actions below.
      APIService?.SearchClan(searchQuery, OnSearchClan);
    }

    public void CreateClan(ClanData clan, ResponseHandler<CreateClanResponse> onResponse) {
      _createClanCallback = onResponse;
      APIService?.CreateClan(clan, OnCreateClan);
    }

    public void EditClan(ClanData clan, ResponseHandler<EditClanResponse> onResponse) {
      _editClanCallback = onResponse;
      APIService?.EditClan(clan, OnEditClan);
    }

    public void GetSuggestedClans(ResponseHandler<SearchClanResponse> onResponse) {
      _getSuggestedClansCallback = onResponse;
      APIService?.GetSuggestedClans(OnGetSuggestedClans);
    }

    public void LeaveClan(ResponseHandler<Response> onResponse) {
      _leaveClanCallback = onResponse;
      APIService?.LeaveClan(OnLeaveClan);
    }

    public event FriendListChangedHandler FriendListChanged;
    public event UserUpdatedHandler UserUpdated;

    public event InboxMessageAddedHandler InboxMessageAdded;
    public event InboxMessageRemovedHandler InboxMessageRemoved;
    /// <summary>
    /// Reuses the removed-message signature, so subscribers receive only the inbox ID.
    /// </summary>
    public event InboxMessageRemovedHandler InboxMessageSeen;
    public event InboxMessageFriendRequestRemovedHandler FriendRequestInboxMessageRemoved;

    public event ClanJoinedHandler ClanJoined;
    public event ClanJoinedHandler ClanLeft;
    public event MemberAddedHandler ClanMemberAdded;
    public event MemberRemovedHandler ClanMemberRemoved;

    public delegate void FriendListChangedHandler();
    public delegate void UserUpdatedHandler(RemoteUserData user);

    public delegate void InboxMessageAddedHandler(InboxData data);
    public delegate void InboxMessageRemovedHandler(string inboxID);
    public delegate void InboxMessageFriendRequestRemovedHandler(int userID);

    public delegate void RequestFullHandler(RemoteUserData data);
    public delegate void RequestFullClanHandler(RemoteClanData data);
    /// <summary>
    /// Predicate passed to MarkAllAsRead to choose which inbox entries to mark.
    /// </summary>
    public delegate bool MessageCheckHandler(InboxData data);

    public delegate void ClanJoinedHandler();
    public delegate void MemberAddedHandler(RemoteUserData user);
    public delegate void MemberRemovedHandler(int userID);

    /// <summary>
    /// Returns without clearing anything when there is no local user data. The rebuild order is:
    /// local user as full, local clan with members and presences, friends with presences, friends'
    /// clans, inbox replay, and finally pruning of the stored message records.
    /// </summary>
    private void InitializeCache() {
      if (PlayerCache == null || PlayerCache.UserData == null) {
        return;
      }

      _users.Clear();
      _inbox.Clear();
      _friends.Clear();
      _clans.Clear();

      var user = GetOrCreateUser(PlayerCache.UserData.Profile.UserID);
      user.SetProfile(PlayerCache.UserData.Profile, true);

      var clan = PlayerCache.UserData.ClanData;
      if (clan != null && clan.Clan != null) {
        long serverTime;
        ServerTime.TryGetServerTime(out serverTime);
        SetClan(clan.Clan, true, clan.Members);

        for (int i = 0; i < clan.Members.Length; i++) {
          var member = clan.Members[i];
          if (member.UserID != PlayerCache.UserData.Profile.UserID) {
            var user2 = GetOrCreateUser(member.UserID);
            user2.SetProfile(member, false);
          }
        }

        // Apply presences after all profiles are generated
        foreach (var presence in PlayerCache.UserData.ClanMemberPresences) {
          if (presence.UserID != PlayerCache.UserData.Profile.UserID) {
            var user2 = GetOrCreateUser(presence.UserID);
            user2.Presence = presence;
          }
        }
      }

      ProfileData[] friends = PlayerCache.UserData.Friends;
      // FriendListChanged fires only when at least one friend exists. A presence for someone who
      // is not cached is logged and dropped.
      if (friends.Length > 0) {
        for (int i = 0; i < friends.Length; i++) {
          AddFriend(friends[i]);
        }

        foreach (var presence in PlayerCache.UserData.FriendPresences) {
          if (_users.ContainsKey(presence.UserID)) {
            _users[presence.UserID].Presence = presence;
          } else {
            Logger.LogError($"Friend presence had no associated friend, id: {presence.UserID}");
          }
        }

        FriendListChanged?.Invoke();
      }

      var clans = PlayerCache.UserData.FriendClans;
      if (clans != null && clans.Length > 0) {
        for (int i = 0; i < clans.Length; i++) {
          var clanData = clans[i];
          // Skipping the local clan keeps its full data from being replaced by a partial entry.
          if (clanData.ClanID != PlayerCache.UserData.Profile.ClanID) {
            SetClan(clanData, false);
          }
        }
      }

      InboxData[] messages = PlayerCache.UserData.Inbox;
      // Replaying with initialUpdate set stops the accept and join handlers from running again for
      // old messages. Presences are already applied at this point, so the game-invite check can
      // see whether the sender is online.
      for (int i = 0; i < messages.Length; i++) {
        ProcessInboxMessage(messages[i], true);
      }

      var settings = GetOrCreateSettings();
      // Pruning must come after the replay, because it keeps only the IDs that are still present
      // in _inbox.
      CleanInboxMessageRecord(settings.ReadMessages);
      CleanInboxMessageRecord(settings.NotifiedMessages);
      CleanInboxMessageRecord(settings.SeenMessages);
      UserSettings.Save();
    }

    /// <summary>
    /// Walks backwards so that RemoveAt does not shift an entry that has not been checked yet past
    /// the index.
    /// </summary>
    private void CleanInboxMessageRecord(List<string> list) {
      for (int i = list.Count - 1; i >= 0; i--) {
        bool exists = false;
        for (int j = 0; j < _inbox.Count; j++) {
          if (_inbox[j].ID == list[i]) {
            exists = true;
            break;
          }
        }
        // If the message the user has marked as read is not in the list anymore we can clean it up
        if (!exists) {
          list.RemoveAt(i);
        }
      }
    }

    /// <summary>
    /// The scan does not stop at the first match, so if IDs repeat, the last matching entry wins. A
    /// new entry and any missing lists are created here but not saved; callers must save.
    /// </summary>
    private IndividualUserSettingsData GetOrCreateSettings() {
      IndividualUserSettingsData settingsFound = null;

      var userID = PlayerCache.UserData.Profile.UserID;
      for (int i = 0; i < UserSettings.Users.Count; i++) {
        var setting = UserSettings.Users[i];
        if (setting.ID == userID) {
          settingsFound = setting;
        }
      }

      if (settingsFound == null) {
        settingsFound = new IndividualUserSettingsData { ID = userID };
        UserSettings.Users.Add(settingsFound);
      }

      if (settingsFound.ReadMessages == null) {
        settingsFound.ReadMessages = new List<string>();
      }

      if (settingsFound.NotifiedMessages == null) {
        settingsFound.NotifiedMessages = new List<string>();
      }

      if (settingsFound.SeenMessages == null) {
        settingsFound.SeenMessages = new List<string>();
      }

      return settingsFound;
    }

    private RemoteUserData GetOrCreateUser(int userID) {
      if (!_users.ContainsKey(userID)) {
        _users[userID] = new RemoteUserData();
      }

      return _users[userID];
    }

    private RemoteClanData GetOrCreateClan(int clanID) {
      if (!_clans.ContainsKey(clanID)) {
        _clans[clanID] = new RemoteClanData();
      }

      return _clans[clanID];
    }

    /// <summary>
    /// Records the ID without saving. Internal types raise no events. A visible
    /// "friend-request-received" message also raises FriendRequestInboxMessageRemoved with the
    /// sender's ID, which requires a profile.
    /// </summary>
    private void MarkAsReadInternal(InboxData data) {
      IndividualUserSettingsData user = GetOrCreateSettings();
      if (!user.ReadMessages.Contains(data.ID)) {
        user.ReadMessages.Add(data.ID);
      } else {
        Logger.LogError("Trying to read a message that was already read: " + data.ID);
      }

      if (!IsInternalMessage(data.Type)) {
        if (data.Type == "friend-request-received") {
          FriendRequestInboxMessageRemoved?.Invoke(data.Profile.UserID);
        }

        InboxMessageRemoved?.Invoke(data.ID);
      }
    }

    /// <summary>
    /// Only unread entries that match are marked. Settings are saved once at the end, even if
    /// nothing matched.
    /// </summary>
    private void MarkAllAsRead(MessageCheckHandler handler) {
      IndividualUserSettingsData user = GetOrCreateSettings();
      for (int i = 0; i < _inbox.Count; i++) {
        var entry = _inbox[i];
        var entryType = entry.Type;
        if (handler(entry) && !user.ReadMessages.Contains(entry.ID)) {
          MarkAsReadInternal(entry);
        }
      }

      UserSettings.Save();
    }

    /// <summary>
    /// Raises no event; callers raise FriendListChanged after adding friends.
    /// </summary>
    private void AddFriend(ProfileData friend) {
      int userID = friend.UserID;
      var user = GetOrCreateUser(userID);
      user.SetProfile(friend, false);

      // Friend list
      _friends.Add(userID);
    }

    /// <summary>
    /// Appends without checking for duplicate IDs. The sender's profile is cached only if the user
    /// is unknown, so a richer existing profile is not overwritten.
    /// </summary>
    private void ProcessInboxMessage(InboxData data, bool initialUpdate = false) {
      if (data == null) return;

      _inbox.Add(data);

      ProfileData profile = data.Profile;

      // Cache the profile of the user sending stuff to us
      if (profile != null && !_users.ContainsKey(profile.UserID)) {
        RemoteUserData user = GetOrCreateUser(profile.UserID);
        user.SetProfile(profile, false);
      }

      // NOTE: profile might be null now
      if (profile == null) {
        Logger.LogWarning("Hey, this InboxData doesn't have a profile: " + data.Type);
      }

      // Accept and join handling runs only for live messages, while clan acceptances run on the
      // initial replay too.
      switch (data.Type) {
        case "friend-request-accepted":
          if (!initialUpdate) {
            ProcessFriendAccepted(data);
          }
          break;
        case "member-joined":
          if (!initialUpdate) {
            ProcessMemberJoined(data);
          }
          break;
        case "game-invite-received": {
          // This dereferences the sender's profile, so this message type is expected to carry one.
          if (initialUpdate) {
            var user = GetOrCreateUser(profile.UserID);
            var settings = GetOrCreateSettings();
            bool readBefore = settings.ReadMessages.Contains(data.ID);

            // A lack of presence (because we haven't receive it yet) makes it appear offline even if we might see it online later
            if (data.Type == "game-invite-received" && user.Presence == null) {
              // The issue is that, if the invite is from an offline friend, we can't distinguish between it being new or an old one, since a game
              // invite doesn't include a roomID/matchID.
              // Showing a confusing/unclickable invite is worse than missing to show an active invite because the friend went offline,
              // but the player can always ask the friend to send a new invite.
              if (!readBefore) {
                MarkAsReadInternal(data);
              }
            }
          } else {
            // The new message is already in _inbox, so it is excluded by ID and only the sender's
            // older invites are marked read.
            MarkAllAsRead(entry => entry.Type == "game-invite-received" &&
                                   entry.Profile != null &&
                                   entry.Profile.UserID == data.Profile.UserID &&
                                   data.ID != entry.ID);
          }
          break;
        }
        // Force-join
        case "member-request-accepted":
        case "clan-invite-accepted": {
          ProcessMemberOrClanRequestAccepted(data);
          break;
        }
        default:
          break;
      }

      // Presence for messages
      if (!initialUpdate && data.Presence != null && profile != null) {
        bool isCorrectFriend = _friends.Contains(profile.UserID);
        bool isCorrectClan = false;
        if (!isCorrectFriend)
        {
          isCorrectClan = profile.ClanID != 0 && PlayerCache.UserData.Profile.ClanID != 0 && GetClan(PlayerCache.UserData.Profile.ClanID)?.Members.Contains(profile.UserID) == true;
        }
        if (isCorrectFriend || isCorrectClan)
        {
          RemoteUserData user = GetOrCreateUser(profile.UserID);
          user.Presence = data.Presence;
          UserUpdated?.Invoke(user);
        }
      }

      // This runs after the switch, so a message that was just marked read, such as an offline
      // sender's invite during replay, is not announced.
      if (ShouldShowToUser(data)) {
        InboxMessageAdded?.Invoke(data);
      }
    }

    /// <summary>
    /// Marks every unread request between the two users as read, then saves once, adds the friend,
    /// reports telemetry and raises FriendListChanged.
    /// </summary>
    private void ProcessFriendAccepted(InboxData acceptData) {
      if (acceptData == null) {
        return;
      }

      // Mark all as read first
      IndividualUserSettingsData user = GetOrCreateSettings();

      // In case received an accepted response even though this user has not any request received nor sent
      // (This happen when two users sent each other a friend request at the same time, and after that this user is force-joined
      //  with bidirectional request status which the friend request is accepted)
      // We need to check it to prevent showing additional clan invite notification which the user never gets it before
      bool anyRequestReceived = false;

      for (int i = 0; i < _inbox.Count; i++) {
        InboxData inboxData = _inbox[i];
        string inboxDataType = inboxData.Type;
        if (inboxDataType == "friend-request-sent" ||
            inboxDataType == "friend-request-received") {
          if (inboxData.Profile != null &&
              inboxData.Profile.UserID == acceptData.Profile.UserID &&
              !user.ReadMessages.Contains(inboxData.ID)) {
            MarkAsReadInternal(inboxData);
            if (inboxDataType == "friend-request-received") {
              anyRequestReceived = true;
            }
          }
        }
      }

      if (anyRequestReceived) {
        MarkAsReadInternal(acceptData);
      }

      UserSettings.Save();

      AddFriend(acceptData.Profile);
      TelemetryService.FriendRequestResponse(PlayerCache.UserData.Profile.UserID,
                                             PlayerCache.UserData.Profile.LevelID,
                                             acceptData.Profile.UserID,
                                             acceptData.Profile.LevelID,
                                             AnalyticsRequestType.Accept);

      FriendListChanged?.Invoke();
    }

    /// <summary>
    /// Caches the message's clan as partial if GetClan cannot find it. The sender's related
    /// requests and the acceptance itself are marked read, with one save at the end.
    /// </summary>
    private void ProcessMemberOrClanRequestAccepted(InboxData acceptData) {
      if (acceptData == null) {
        return;
      }

      if (acceptData.Clan != null && GetClan(acceptData.Clan.ClanID) == null) {
        SetClan(acceptData.Clan, false);
      }

      // Mark all requests, those are covered by a simple read message
      IndividualUserSettingsData user = GetOrCreateSettings();

      for (int i = 0; i < _inbox.Count; i++) {
        InboxData inboxData = _inbox[i];
        string inboxDataType = inboxData.Type;
        if (inboxDataType == "member-request-sent" ||
            inboxDataType == "clan-invite-received") {
          if (inboxData.Profile != null &&
              inboxData.Profile.UserID == acceptData.Profile.UserID &&
              !user.ReadMessages.Contains(inboxData.ID)) {
            MarkAsReadInternal(inboxData);
          }
        }
      }

      MarkAsReadInternal(acceptData);

      UserSettings.Save();
    }

    /// <summary>
    /// Marks read every received invite whose presence points at the expired room; invites without
    /// a presence are left alone.
    /// </summary>
    private void ProcessGameInviteExpired(GameInviteExpiredData expiredData) {
      if (expiredData == null) {
        return;
      }

      MarkAllAsRead(entry => entry.Type == "game-invite-received" &&
                                           entry.Presence != null &&
                                           entry.Presence.RoomID == expiredData.RoomID);
    }

    /**
     * Triggered when this user or someone else joins a clan
     */
    private void ProcessMemberJoined(InboxData data) {
      // Has two branches: the local user joining fetches the full clan, while another user joining
      // updates the cached clan in place.
      if (data == null) {
        return;
      }

      if (data.Profile.UserID == PlayerCache.UserData.Profile.UserID) {
        /* Get full clan with member list */
        RequestFullClanWithMembers(data.Clan.ClanID, OnMemberJoinedAndFullClanReceived);

        // Mark invites as read, they are covered by a simple read message
        MarkAllAsRead(entry =>
          entry.Clan != null &&
          entry.Clan.ClanID == data.Clan.ClanID &&
          entry.Type == "clan-invite-received");
      } else {
        // Somebody joined a clan, add them to this clan
        var clan = GetClan(data.Clan.ClanID);
        // A missing clan is created as partial from the message so the member can be recorded.
        if (clan == null) {
          Logger.Log("Member joined on a clan that did not exist, creating it");
          clan = GetOrCreateClan(data.Clan.ClanID);
          long serverTime;
          ServerTime.TryGetServerTime(out serverTime);
          clan.SetClan(data.Clan, false, serverTime);
        }

        clan.Members.Add(data.Profile.UserID);

        // Keeps the count in step with the member list; for example, 4 members plus this join
        // gives a MemberAmount of 5.
        clan.Clan.MemberAmount = clan.Members.Count;

        SetUser(data.Profile, false);
        // SetUser has just created the entry for this non-null profile, so the indexer cannot miss
        // here.
        RemoteUserData user = _users[data.Profile.UserID];
        if (data.Presence != null) {
          user.Presence = data.Presence;
        }

        // Mark invites as read, they are covered by a simple read message
        MarkAllAsRead(entry =>
          entry.Profile != null &&
          entry.Profile.UserID == user.Profile.UserID &&
          (entry.Type == "clan-invite-sent" || entry.Type == "member-request-received"));

        // Mark as read, we don't need the message anymore
        IndividualUserSettingsData settings = GetOrCreateSettings();
        // "member-joined" is an internal type, so marking it read raises no InboxMessageRemoved.
        if (!settings.ReadMessages.Contains(data.ID)) {
          MarkAsReadInternal(data);
          UserSettings.Save();
        }

        ClanMemberAdded?.Invoke(user);
        UserUpdated?.Invoke(user);
      }
    }

    /// <summary>
    /// A null result, meaning the fetch failed, triggers a reload to the Boot scene. Otherwise the
    /// local clan data in PlayerCache is rebuilt and ClanJoined fires.
    /// </summary>
    private void OnMemberJoinedAndFullClanReceived(RemoteClanData clanData) {
      if (clanData == null) {
        ApplicationReloadSignal.Fire(SceneLocation.Boot);
      } else if (clanData.Clan == null) {
        Logger.LogError("Trying to set the local clan to null");
      } else if (clanData.Members == null) {
        Logger.LogError("Trying to set the local clan members to null");
      } else {
        // The member list from server doesn't include the local user, so he needs to be appended here.
        clanData.Members.Add(PlayerCache.UserData.Profile.UserID);
        clanData.Clan.MemberAmount = clanData.Members.Count;
        // Slots follow the member set's iteration order; a member that is not cached leaves a null
        // slot in the array.
        ProfileData[] members = new ProfileData[clanData.Members.Count];
        int i = 0;
        foreach (var member in clanData.Members) {
          RemoteUserData remoteUser = GetCachedUser(member);
          if (remoteUser != null) {
            members[i] = remoteUser.Profile;
          } else {
            Logger.LogError("Could not find user: " + member);
          }
          i++;
        }

        PlayerCache.UserData.Profile.ClanID = clanData.Clan.ClanID;
        PlayerCache.UserData.ClanData = new ClanWithMembersData {
          Clan = clanData.Clan,
          Members = members
        };

        ClanJoined?.Invoke();
      }
    }

    private void ProcessMemberLeft(FriendRemovedData memberData) {
      if (memberData == null) {
        return;
      }
      ProcessMemberLeft(memberData.UserID);
    }

    /// <summary>
    /// Always edits the local player's clan, whatever clan the event refers to. ClanMemberRemoved
    /// fires even when that clan is not cached.
    /// </summary>
    private void ProcessMemberLeft(int userID) {
      // Clear this user from his clan
      int clanID = PlayerCache.UserData.Profile.ClanID;
      var clan = GetClan(clanID);
      if (clan != null) {
        clan.Members.Remove(userID);
        clan.Clan.MemberAmount = clan.Members.Count;
        clan.ForceStale();
      } else {
        Logger.LogError("Cannot find the local clan");
      }

      ClanMemberRemoved?.Invoke(userID);

      if (_users.ContainsKey(userID)) {
        RemoteUserData user = _users[userID];
        // When the leaver is the local user, ClearLocalClan resets the local clan data;
        // UserUpdated then fires without a friend check.
        if (userID == PlayerCache.UserData.Profile.UserID) {
          ClearLocalClan();
          UserUpdated?.Invoke(user);
        } else {
          // Clear this user's clan id (this is cached so it will not necessarily flushed)
          user.Profile.ClanID = 0;

          // Whether this user left or had been kicked out, we need to apply the notification that non-friend user has left the clan
          if (_friends.Contains(user.Profile.UserID))
          {
            UserUpdated?.Invoke(user);
          }
        }
      }
    }

    /// <summary>
    /// Every unread message from that user is marked read, whatever its type, before the friend is
    /// removed. The user's profile stays in _users.
    /// </summary>
    private void ProcessFriendRemoved(FriendRemovedData data) {
      if (data == null) {
        return;
      }

      // First, mark all related inbox to that user as "read"
      IndividualUserSettingsData user = GetOrCreateSettings();

      for (int i = 0; i < _inbox.Count; i++) {
        InboxData inboxData = _inbox[i];
        string inboxDataType = inboxData.Type;
        if (inboxData.Profile != null &&
            inboxData.Profile.UserID == data.UserID &&
            !user.ReadMessages.Contains(inboxData.ID)) {
          // Update user settings first
          MarkAsReadInternal(inboxData);
        }
      }

      UserSettings.Save();

      // Second, notify UI
      _friends.Remove(data.UserID);

      FriendListChanged?.Invoke();
    }

    // Kind of inbox that we don't want to show
    private static bool IsInternalMessage(string inboxMessageType) {
      // These types are stored and tracked but never listed in the inbox, and marking them read
      // raises no removal events.
      switch (inboxMessageType) {
        case "friend-request-sent":
        case "clan-invite-sent":
        case "member-request-sent":
        case "game-invite-sent":
        case "member-kicked":
        // Also exclude "member-joined" message
        case "member-joined":
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// Event data is cast with "as", so a payload of the wrong type becomes null. The Process
    /// methods ignore null, while the presence branch logs it.
    /// </summary>
    private void OnRTNEventReceived(string eventName, object eventData) {
      switch (eventName) {
        case "member-online":
        case "friend-online": {
            var data = eventData as UserPresenceUpdate;
            if (data == null) {
              Logger.LogError("Online status could not be casted");
            } else if (!_users.ContainsKey(data.Presence.UserID)) {
              Logger.LogError("Received status update from someone who is not in our user list: " + data.Presence.UserID);
            } else if (eventName == "friend-online" && !_friends.Contains(data.Presence.UserID)) {
              Logger.LogError("Received status update from someone who is not in our friend list: " + data.Presence.UserID);
            } else {
              RemoteUserData user = _users[data.Presence.UserID];
              user.Presence = data.Presence;
              UserUpdated?.Invoke(user);
            }
            break;
          }
        case "friend-removed": {
            var data = eventData as FriendRemovedData;
            ProcessFriendRemoved(data);
            break;
          }
        case "member-left":
        case "member-kicked": {
            var data = eventData as FriendRemovedData;
            ProcessMemberLeft(data);
            break;
          }
        case "game-invite-expired": {
            var data = eventData as GameInviteExpiredData;
            ProcessGameInviteExpired(data);
            break;
          }
        case "friend-request-accepted":
        case "friend-request-sent":
        case "friend-request-received":
        case "member-request-sent":
        case "member-request-received":
        case "member-request-accepted":
        case "clan-invite-sent":
        case "clan-invite-received":
        case "clan-invite-accepted":
        case "game-invite-sent":
        case "game-invite-received":
        case "member-joined": {
            var data = eventData as InboxData;
            ProcessInboxMessage(data);
            break;
          }
        // Listed explicitly so it is not logged as unsupported.
        case "self-online":
          break;
        default:
          Logger.LogError("Unsupported event: " + eventName);
          break;
      }
    }

    private void OnAppPaused(bool pause) {
      if (!pause) {
        // Nothing happens on pause; on resume, fresh data is requested and handled by
        // OnResumeDataReceived.
        APIService.Resume(OnResumeDataReceived);
      }
    }

    private void OnLocalUserDataReceived() {
      InitializeCache();
    }

    /// <summary>
    /// On failure the current cache is kept. On success only the presence lists in PlayerCache are
    /// replaced, and the whole cache is rebuilt from PlayerCache.
    /// </summary>
    private void OnResumeDataReceived(APIResponse<UserData> response) {
      if (!response.Success) {
        Logger.LogError($"Failed to resume: {response.ErrorMessage}at: {response.StackTrace}");
      } else {
        PlayerCache.UserData.ClanMemberPresences = response.Data.ClanMemberPresences;
        PlayerCache.UserData.FriendPresences = response.Data.FriendPresences;
        InitializeCache();
      }
    }

    /// <summary>
    /// On success the profile is cached as full and the cached entry is passed on; on failure the
    /// callback receives null.
    /// </summary>
    private void OnRemoteUserDataReceived(UserDataResponse response) {
      if (response.Success) {
        var data = response.Data.Profile;
        SetUser(data, true);

        _requestUserCallback?.Invoke(_users[data.UserID]);
      } else {
        _requestUserCallback?.Invoke(null);
      }
    }

    private void OnRemoteClanDataReceived(GetClanDataResponse response) {
      if (response.Success) {
        var data = response.Data;
        // Members are cached with the clan, so the entry passed to the callback has its member
        // list.
        SetClan(response.Data.Clan, true, response.Data.Members);

        _requestClanCallback?.Invoke(_clans[response.Data.Clan.ClanID]);
      } else {
        _requestClanCallback?.Invoke(null);
      }
    }

    /// <summary>
    /// Each result is cached as a full clan with no members, then the raw response is passed on
    /// whether or not it succeeded.
    /// </summary>
    private void OnSearchClan(SearchClanResponse response) {
      if (response.Success) {
        ClanData[] clans = response.Data.Clans;
        for (int i = 0; i < clans.Length; i++) {
          SetClan(clans[i], true);
        }
      }

      _searchClanCallback?.Invoke(response);
    }

    /// <summary>
    /// A successful create makes the new clan the local clan in both PlayerCache and the cache.
    /// </summary>
    private void OnCreateClan(CreateClanResponse response) {
      if (response.Success) {
        var data = response.Data;
        SetLocalClan(data.ClanData.Clan, data.ClanData.Members);
      }

      _createClanCallback?.Invoke(response);
    }

    private void OnEditClan(EditClanResponse response) {
      if (response.Success) {
        SetLocalClan(response.Data.ClanData.Clan, response.Data.ClanData.Members);
      }

      _editClanCallback?.Invoke(response);
    }

    private void OnGetSuggestedClans(SearchClanResponse response) {
      if (response.Success) {
        ClanData[] clans = response.Data.Clans;
        for (int i = 0; i < clans.Length; i++) {
          SetClan(clans[i], true);
        }
      }

      _getSuggestedClansCallback?.Invoke(response);
    }

    /// <summary>
    /// Does not clear the local clan; ClearLocalClan runs only from ProcessMemberLeft when the
    /// leaving ID is the local user's. The callback fires whatever the outcome.
    /// </summary>
    private void OnLeaveClan(Response response) {
      if (response.Success) {
        // After leaving a clan we mark all clan invited messages and join requests as read as they no longer applies.
        // We don't need to tell those messages that user left the clan, all related information correctly reflected on their own side
        MarkAllAsRead(entry =>
          entry.Type == "clan-invite-sent" ||
          entry.Type == "clan-invite-accepted" ||
          entry.Type == "member-request-received");
      }
      _leaveClanCallback?.Invoke(response);
    }
  }
}
