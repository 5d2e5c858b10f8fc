/*
 * Builds and maintains the scrolling list of friends who can be invited to the current game.
 * Refresh despawns every row and spawns one pooled FriendInviteEntry per cached friend. It then
 * reapplies invites held in the custom game context and sorts the rows. Remote-cache events and
 * FriendInvitedSignal keep the rows current afterwards. In toggle mode a press only flips a row's
 * invited flag, for GetInvitedFriends to collect. Otherwise a press sends a game invite for the
 * current room, and the response sets the row's final state.
 */
using System;
using System.Collections.Generic;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using Source.Game.UI.Menus.CustomGames;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Signals;
using UnityEngine;
using Source.Core.ThirdParty.Telemetry;
using Source.Core.Caches;

namespace Source.Game.UI.InviteFriends
{
  public sealed class FriendInviteList : SYBEVAN.SYBEVANBehaviour, SYBEVAN.DependencyInjection.IInitialize
  {
    /// <summary>
    /// The sort picker is filled from these names in declaration order, and OnSortByChanged casts
    /// the picker index straight back. Reordering the members changes both.
    /// </summary>
    public enum SortBy
    {
      Name,
      Level
    }

    [SerializeField] private Transform _scrollContents;
    [SerializeField] private TMPro.TMP_Text _noFriendText;
    [SerializeField] private bool _isInviteToggle;
    [SerializeField] private IteratingListView _sortByList;
    /// <summary>
    /// These setter-only injected properties copy into private fields, which OnDestroy sets back to
    /// null.
    /// </summary>
    [Inject] private RemoteCache RemoteCache { set => _remoteCache = value; }
    [Inject] private IBadgeAtlas BadgeAtlas { set => _badgeAtlas = value; }
    [Inject] private IRankAtlas RankAtlas { set => _rankAtlas = value; }
    [Inject] private FriendInviteEntryFactory FriendInviteEntryFactory { set => _friendEntryFactory = value; }
    [Inject] private Source.Core.WebServices.IClientAPIService APIService { set => _apiService = value; }
    [Inject] private Source.Core.ArmajetClientService.IArmajetClientService ClientService { get; set; }
    [Inject] private FriendInvitedSignal FriendInvitedSignal { get; set; }
    [Inject] private CustomGameContext CustomGameContext { get; set; }
    [Inject] private Source.Game.Atlases.ClanAtlas ClanAtlas { get; set; }
    [Inject] private CustomColors CustomColors { get; set; }
    [Inject] private TelemetryService TelemetryService { get; set; }
    [Inject] private IPlayerCache PlayerCache { get; set; }

    private RemoteCache _remoteCache;
    private IBadgeAtlas _badgeAtlas;
    private IRankAtlas _rankAtlas;
    private FriendInviteEntryFactory _friendEntryFactory;
    private Source.Core.WebServices.IClientAPIService _apiService;
    private List<FriendInviteEntry> _friendEntries;
    /// <summary>
    /// Holds the row whose invite request is waiting for a response. Each new non-toggle press
    /// replaces it.
    /// </summary>
    private FriendInviteEntry _processingEntry;
    /// <summary>
    /// Starts as Name, the enum's first member.
    /// </summary>
    private SortBy _sortBy;

    protected override void Awake()
    {
      // The list is created in Awake because Refresh in Start and Clear in OnDestroy both iterate
      // it.
      _friendEntries = new List<FriendInviteEntry>();

      if (_sortByList != null)
      {
        _sortByList.Init(new List<string>(Enum.GetNames(typeof(SortBy))), OnSortByChanged);
      }
    }

    private void Start()
    {
      Refresh();
    }

    public void Initialize()
    {
      if (_remoteCache != null)
      {
        _remoteCache.UserUpdated += OnFriendUpdated;
        _remoteCache.FriendListChanged += OnFriendListChanged;
      }

      // Other code can raise this signal with a user ID to mark that friend's row as invited.
      FriendInvitedSignal?.Register(OnFriendInvitedExternally);
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();

      if (_remoteCache != null)
      {
        _remoteCache.UserUpdated -= OnFriendUpdated;
        _remoteCache.FriendListChanged -= OnFriendListChanged;
      }

      FriendInvitedSignal?.UnRegister(OnFriendInvitedExternally);

      // Clear needs _friendEntryFactory to despawn rows, so it runs before the references are
      // nulled.
      Clear();

      _remoteCache = null;
      _badgeAtlas = null;
      _rankAtlas = null;
      _friendEntryFactory = null;
      _apiService = null;
    }

    public void Populate()
    {
      Refresh();
    }

    /// <summary>
    /// Collects user IDs of rows whose Invited flag is set, in current display order. It returns an
    /// empty list when none are set.
    /// </summary>
    public List<int> GetInvitedFriends()
    {
      List<int> result = new List<int>();

      for (int i = 0; i < _friendEntries.Count; ++i)
      {
        FriendInviteEntry entry = _friendEntries[i];
        if (entry.Invited)
        {
          result.Add(entry.Profile.UserID);
        }
      }

      return result;
    }

    public void Clear()
    {
      for (int i = 0; i < _friendEntries.Count; ++i)
      {
        // The handler is removed before despawning so a reused row cannot call into this list
        // twice.
        _friendEntries[i].InvitePressed -= OnFriendInvitePressed;
        _friendEntryFactory.Despawn(_friendEntries[i]);
      }

      _friendEntries.Clear();
    }

    private void Refresh()
    {
      Clear();

      if (_remoteCache != null)
      {
        List<int> friends = _remoteCache.GetFriends();
        _noFriendText?.gameObject.SetActive(friends.Count == 0);

        for (int i = 0; i < friends.Count; i++)
        {
          int friendID = friends[i];
          UserStorageState userState = _remoteCache.GetUserState(friendID);
          // Relies on the numeric order of UserStorageState. Rows are made only for friends at
          // Shallow or later; any other friend is logged and gets no row.
          if (userState >= UserStorageState.Shallow)
          {
            FriendInviteEntry entry = SpawnEntry();
            PopulateFriend(_remoteCache.GetCachedUser(friendID), entry);
          }
          else
          {
            _logger.LogError("Friend is in friend list but not in user data, this is an invalid state, id: " + friendID);
          }
        }
      }

      // Handle any friends we need to invite Externally
      if (CustomGameContext != null && CustomGameContext.Invited)
      {
        // Runs after the rows are rebuilt, so invites chosen elsewhere survive a refresh. IDs with
        // no matching row are ignored.
        for (int i = 0; i < CustomGameContext.FriendsToInvite.Length; ++i)
        {
          OnFriendInvitedExternally(CustomGameContext.FriendsToInvite[i]);
        }
      }

      SortFriends();
    }

    private FriendInviteEntry SpawnEntry()
    {
      FriendInviteEntry entry = _friendEntryFactory.Spawn();
      // Passing false to SetParent keeps the prefab's local layout instead of its world position.
      entry.Transform.SetParent(_scrollContents, false);
      entry.InvitePressed += OnFriendInvitePressed;

      _friendEntries.Add(entry);

      return entry;
    }

    private void PopulateFriend(RemoteUserData friend, FriendInviteEntry entry)
    {
      if (friend == null || entry == null)
      {
        LogError("Could not populate friend, null data");
        return;
      }

      bool inSameGame = IsInSameGame(friend.Presence);
      RemoteClanData clanData = _remoteCache.GetClan(friend.Profile.ClanID);

      entry.gameObject.SetActive(true);
      // A friend without a cached clan gets null clan data.
      entry.Populate(_badgeAtlas, ClanAtlas, _rankAtlas, CustomColors, friend.Profile, clanData == null ? null : clanData.Clan, friend.Presence, inSameGame);
    }

    /// <summary>
    /// True only when the friend is online, the local client is in a room (non-zero ID), and both
    /// room IDs match. For example, local 42 and online friend 42 gives true; local 0 gives false
    /// whatever the friend's room is.
    /// </summary>
    private bool IsInSameGame(UserPresenceData presence)
    {
      return presence != null && presence.IsOnline && ClientService != null
        && (ClientService.RoomID != 0) && (ClientService.RoomID == presence.RoomID);
    }

    private void SortFriends()
    {
      // Sibling indices are reassigned after sorting so the on-screen order matches the list.
      _friendEntries.Sort(FriendComparer);
      for (int i = 0; i < _friendEntries.Count; i++)
      {
        _friendEntries[i].Transform.SetSiblingIndex(i);
      }
    }

    private void OnSortByChanged(int index)
    {
      _sortBy = (SortBy)index;
      SortFriends();
    }

    /// <summary>
    /// A negative result puts a first. Example: a in a game and b only online gives 0 - 1 = -1, so
    /// a leads. Being in a game here also requires being online. Level sorts high to low: a at 10
    /// and b at 20 gives 20 - 10 = 10, so b leads.
    /// </summary>
    private int FriendComparer(FriendInviteEntry a, FriendInviteEntry b)
    {
      bool isOnlineB = b.Presence != null && b.Presence.IsOnline;
      bool isInGameB = isOnlineB && b.Presence.RoomID != 0;
      bool isOnlineA = a.Presence != null && a.Presence.IsOnline;
      bool isInGameA = isOnlineA && a.Presence.RoomID != 0;

      if (isInGameA != isInGameB)
      {
        return Convert.ToInt32(isInGameB) - Convert.ToInt32(isInGameA);
      }

      if (isOnlineA != isOnlineB)
      {
        return Convert.ToInt32(isOnlineB) - Convert.ToInt32(isOnlineA);
      }

      switch (_sortBy)
      {
        case SortBy.Name:
          // string.Compare without options uses the current culture.
          return string.Compare(a.Profile.Alias, b.Profile.Alias);

        case SortBy.Level:
          return b.Profile.LevelID - a.Profile.LevelID;

        default:
          LogError("Unsupported SortBy: " + _sortBy);
          break;
      }
      return 0;
    }

    private void OnFriendUpdated(RemoteUserData friend)
    {
      for (int i = 0; i < _friendEntries.Count; i++)
      {
        // Only the first row with this user ID is updated, and the list is re-sorted whether or
        // not a row matched.
        if (_friendEntries[i].Profile.UserID == friend.Profile.UserID)
        {
          bool inSameGame = IsInSameGame(friend.Presence);
          _friendEntries[i].SetOnline(friend.Presence, inSameGame);
          break;
        }
      }

      SortFriends();
    }

    private void OnFriendInvitePressed(FriendInviteEntry entry)
    {
      if (entry == null)
      {
        return;
      }

      if (_isInviteToggle)
      {
        entry.SetInvited(!entry.Invited);
      }
      else
      {
        // The row is marked invited before the request goes out, which also disables its button.
        _processingEntry = entry;
        _processingEntry.SetInvited(true);

        // With no client service no request is sent, and the row stays marked invited.
        if (ClientService != null)
        {
          int roomID = ClientService.RoomID;
          _apiService.GameInvite(entry.Profile.UserID, roomID, OnFriendInvited);
        }
      }
    }

    private void OnFriendInvited(Source.Core.WebServices.Responses.Response response)
    {
      if (_processingEntry != null)
      {
        // A failed response puts the row back to not invited, so it can be pressed again.
        _processingEntry.SetInvited(response.Success);
      }

      if (!response.Success)
      {
        _logger.LogError(response.ToString());
      }
      else
      {
        // Map and mode fall back to null when there is no game instance.
        string map = ClientService?.GameInstance?.Map?.Name;
        string gameMode = ClientService?.GameInstance?.GameMode?.ModeInfo?.Key;

        TelemetryService.GameInviteSent(PlayerCache.UserData.Profile.UserID, PlayerCache.UserData.Profile.LevelID,
            _processingEntry.Profile.UserID, _processingEntry.Profile.LevelID, map, gameMode);
      }
    }

    private void OnFriendInvitedExternally(int userID)
    {
      for (int i = 0; i < _friendEntries.Count; ++i)
      {
        // Rows without a profile are skipped; only the first matching row is changed.
        if (_friendEntries[i].Profile != null && _friendEntries[i].Profile.UserID == userID)
        {
          _friendEntries[i].SetInvited(true);
          break;
        }
      }
    }

    private void OnFriendListChanged()
    {
      // An inactive list skips the rebuild. Its rows stay as they were until Populate is called.
      if (isActiveAndEnabled)
      {
        Refresh();
      }
    }
  }
}
