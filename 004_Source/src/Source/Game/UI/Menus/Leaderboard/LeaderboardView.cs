/*
 * Drives a three-tab leaderboard menu for players, clans and friends, using data that the injected
 * leaderboard context pushes to it. On transition in, the view registers a callback and asks for
 * an update. Each tick while it is active, it asks again and passes the server time to the season
 * clock. New data, filtered by its received timestamp, and tab presses both lead to PopulateTab,
 * which clears the spawned player rows and rebuilds the rows or clan list for the current tab
 * index. Profile and clan presses on a row check the remote cache first; otherwise they request
 * the data and show a spinner on the row until the callback opens a screen or shows an error.
 */
using System.Collections.Generic;

using SYBEVAN.DependencyInjection;
using SYBEVAN.Tickers;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

using Source.Core.Caches;
using Source.Core.Settings;
using Source.Core.Util;
using Source.Core.WebServices.Data;

using Source.Game.Atlases;
using Source.Game.UI.Menus.Clan;
using Source.Game.UI.Signals;

namespace Source.Game.UI.Menus.Leaderboard
{
    /// <summary>
    /// Menu view that is also ticked, so it can keep requesting leaderboard updates and keep the
    /// season countdown current while visible.
    /// </summary>
    public sealed class LeaderboardView : MenuView, ITickable
    {
        /// <summary>
        /// These indices match the order of _tabButtons in the inspector; OnTabPressed turns a
        /// pressed button into one of these values by its array position.
        /// </summary>
        private const int PlayerTabIndex = 0;
        private const int ClanTabIndex = 1;
        private const int FriendTabIndex = 2;

        /// <summary>
        /// Shown in _refreshText when no leaderboard data has arrived yet, or when the friends list
        /// is empty.
        /// </summary>
        private const string LeaderboardRefreshText = "Leaderboard is refreshing";
        private const string NoFriendsText = "You have no friends";

        [Header("Buttons")]
        [SerializeField]
        private TabButton[] _tabButtons;

        [Header("References")]
        [SerializeField]
        private SeasonView _seasonView;
        [SerializeField]
        private Transform _playerScrollContents;
        [SerializeField]
        private Transform _friendsScrollContents;
        [SerializeField]
        private ClanList _clanList;
        [SerializeField]
        private TMP_Text _refreshText;

        [SerializeField]
        private GameObject _clanButton;

        /// <summary>
        /// Supplies the current server time for the season clock; see Tick.
        /// </summary>
        private ServerTime _serverTime;

        /// <summary>
        /// Latest accepted leaderboard data; it stays null until the first delivery that has
        /// SeasonData.
        /// </summary>
        private LeaderboardContextData _leaderboardData;
        private ILeaderboardContext _leaderboardContext;

        /// <summary>
        /// Spawns and despawns player rows; every spawned row is tracked in
        /// _leaderboardPlayerEntries so ClearEntries can return it.
        /// </summary>
        private LeaderboardPlayerEntryFactory _leaderboardPlayerEntryFactory;
        private List<LeaderboardPlayerEntry> _leaderboardPlayerEntries;

        /// <summary>
        /// Row whose profile or clan request is in flight; the async callbacks use it to stop the
        /// right spinner and to read the row's clan.
        /// </summary>
        private LeaderboardPlayerEntry _pendingProfileEntry;

        /// <summary>
        /// Index of the selected tab, set only in OnTabPressed and read by PopulateTab and
        /// OnFriendUpdated.
        /// </summary>
        private int _tabIndex;
        /// <summary>
        /// These delegates are created once in Awake, so subscribing and unsubscribing every row
        /// uses the same instances rather than a new delegate per row.
        /// </summary>
        private LeaderboardPlayerEntry.PlayerButtonPressed _onPlayerMaximizeToggled;
        private LeaderboardPlayerEntry.PlayerButtonPressed _onPlayerProfilePressed;
        private LeaderboardPlayerEntry.PlayerButtonPressed _onPlayerClanPressed;
        /// <summary>
        /// ReceivedTimestamp of the last accepted data; OnSeasonDataReceived drops deliveries that
        /// repeat it.
        /// </summary>
        private long _lastReceivedTime;
        /// <summary>
        /// The first tab press is forced only once; later openings keep the tab buttons, and the
        /// tab index with them, as they were selected.
        /// </summary>
        private bool _firstActivation = true;

        [Inject]
        private ILeaderboardContext LeaderboardContext { set => _leaderboardContext = value; }

        [Inject]
        private ServerTime ServerTime { set => _serverTime = value; }

        [Inject]
        private LeaderboardPlayerEntryFactory LeaderboardPlayerEntryFactory { set => _leaderboardPlayerEntryFactory = value; }

        [Inject]
        private RemoteCache RemoteCache { get; set; }

        [Inject]
        private Spinner Spinner { get; set; }

        [Inject]
        private BlockingMessage Message { get; set; }

        [Inject]
        private IRankAtlas RankAtlas { get; set; }

        [Inject]
        private IBadgeAtlas BadgeAtlas { get; set; }

        [Inject]
        private ClanAtlas ClanAtlas { get; set; }

        [Inject]
        private BuildSettings BuildSettings { get; set; }

        /// <summary>
        /// Wires tab events here rather than in Initialize, so the buttons report presses from the
        /// moment the object wakes.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // Cache the row handlers before any row can be spawned, since PopulatePlayers and
            // ClearEntries both use these fields.
            _onPlayerMaximizeToggled = OnPlayerMaximizeToggled;
            _onPlayerProfilePressed = OnPlayerProfilePressed;
            _onPlayerClanPressed = OnPlayerClanPressed;

            _leaderboardPlayerEntries = new List<LeaderboardPlayerEntry>();

            if (_tabButtons.Length > 0)
            {
                for (int i = 0; i < _tabButtons.Length; i++)
                {
                    _tabButtons[i].TabButtonPressed += OnTabPressed;
                }
            }
        }

        /// <summary>
        /// Checks the injected context, subscribes to friend updates from the remote cache, and
        /// hides the clan button when the clan feature is off.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            if (_leaderboardContext == null)
            {
                LogError($"{nameof(_leaderboardContext)} is null!");
            }

            // UserUpdated drives OnFriendUpdated, which updates presence on existing friend rows
            // without a rebuild.
            if (RemoteCache != null)
            {
                RemoteCache.UserUpdated += OnFriendUpdated;
            }

            if (!BuildSettings.FeatureSettings.Clan)
            {
                _clanButton.SetActive(false);
            }
        }

        /// <summary>
        /// Registers for data before requesting an update, so a response delivered during
        /// UpdateLeaderboard still reaches OnSeasonDataReceived.
        /// </summary>
        protected override void OnMenuTransitionIn(object menuContext)
        {
            if (_leaderboardContext != null)
            {
                _leaderboardContext.RegisterForLeaderboardUpdates(OnSeasonDataReceived);
                _leaderboardContext.UpdateLeaderboard();
            }

            // Only the first opening forces the player tab; if no data has arrived yet,
            // PopulateTab just shows the refreshing text.
            if (_firstActivation)
            {
                _firstActivation = false;
                OnTabPressed(_tabButtons[PlayerTabIndex]);
            }
        }

        /// <summary>
        /// Runs every tick but does nothing while the menu is inactive or disabled.
        /// </summary>
        public void Tick()
        {
            if (isActiveAndEnabled)
            {
                _leaderboardContext.UpdateLeaderboard();

                // If server time is unavailable, the clock gets 0, which SeasonCountdownClock
                // treats as a signal to blank its text.
                bool validServerTime = _serverTime.TryGetServerTime(out long now);

                // The clock is updated only once data exists, because the countdown needs the
                // season end date set by SeasonView.Populate.
                if (_leaderboardData != null)
                {
                    if (validServerTime)
                    {
                        UpdateSeasonClock(now);
                    }
                    else
                    {
                        UpdateSeasonClock(0);
                    }
                }
            }
        }

        /// <summary>
        /// Stops data callbacks while hidden; the next transition in registers again.
        /// </summary>
        protected override void OnMenuTransitionOut()
        {
            if (_leaderboardContext != null)
            {
                _leaderboardContext.UnRegisterForLeaderboardUpdates(OnSeasonDataReceived);
            }
        }

        /// <summary>
        /// Clears rows before the factory reference is nulled below, because ClearEntries despawns
        /// the rows through that factory.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_leaderboardContext != null)
            {
                _leaderboardContext.UnRegisterForLeaderboardUpdates(OnSeasonDataReceived);
            }

            for (int i = 0; i < _tabButtons.Length; i++)
            {
                _tabButtons[i].TabButtonPressed -= OnTabPressed;
            }

            if (RemoteCache != null)
            {
                RemoteCache.UserUpdated -= OnFriendUpdated;
            }

            // Unsubscribes every row and returns it to the factory.
            ClearEntries();

            _serverTime = null;

            _leaderboardData = null;
            _leaderboardContext = null;

            _leaderboardPlayerEntryFactory = null;
        }

        /// <summary>
        /// Rebuilds the content of the selected tab from _leaderboardData and sets the status text.
        /// </summary>
        private void PopulateTab(int index)
        {
            // An empty string hides _refreshText at the end; a non-empty one shows it with that
            // text.
            var refreshString = string.Empty;

            // With no data yet, the existing rows are left in place and only the refreshing
            // message is shown.
            if (_leaderboardData != null)
            {
                ClearEntries();

                // The switch reads _tabIndex, which OnTabPressed sets before calling this method.
                switch (_tabIndex)
                {
                case PlayerTabIndex:
                {
                    _seasonView.Populate(_leaderboardData.SeasonData);

                    PopulatePlayers(_leaderboardData.Users, _leaderboardData.ClanLookup, _playerScrollContents, false);
                    break;
                }

                case ClanTabIndex:
                {
                    _clanList.Populate(_leaderboardData.Clans);
                    break;
                }

                // An empty friends array shows the no-friends text; the call below then spawns no
                // rows.
                case FriendTabIndex:
                {
                    if (_leaderboardData.Friends.Length == 0)
                    {
                        refreshString = NoFriendsText;
                    }

                    PopulatePlayers(_leaderboardData.Friends, _leaderboardData.ClanLookup, _friendsScrollContents, true);

                    break;
                }

                default:
                {
                    LogError($"Unknown tab index: {_tabIndex}");
                    break;
                }
                }
            }
            else
            {
                refreshString = LeaderboardRefreshText;
            }

            // Runs for every case, so a message left from an earlier state is hidden whenever
            // refreshString stays empty.
            if (_refreshText != null)
            {
                _refreshText.gameObject.SetActive(!string.IsNullOrEmpty(refreshString));
                _refreshText.text = refreshString;
            }
        }

        /// <summary>
        /// Spawns one row per user under contentRoot, in array order, giving equal adjacent Valor
        /// values the same rank. Presence is looked up only on the friends tab, and only for cached
        /// friends other than the local user.
        /// </summary>
        private void PopulatePlayers(ProfileData[] users, Dictionary<int, ClanData> leaderboardClans, Transform contentRoot, bool showOnlineStatus)
        {
            if (users == null || contentRoot == null)
            {
                return;
            }

            // Competition ranking: for Valor values 900, 900, 800 the loop gives ranks 1, 1, 3,
            // because rank jumps to i + 1 whenever the value changes.
            int rank = 1;
            int oldValor = -1;

            for (int i = 0; i < users.Length; i++)
            {
                ProfileData userProfile = users[i];

                // oldValor starts at -1, so the first user always sets rank to 1.
                if (oldValor != userProfile.Valor)
                {
                    rank = i + 1;
                    oldValor = userProfile.Valor;
                }

                // The row is subscribed right after spawning; ClearEntries removes these same
                // handlers before despawning.
                LeaderboardPlayerEntry playerEntry = _leaderboardPlayerEntryFactory.Spawn();

                playerEntry.MaximizeToggled += _onPlayerMaximizeToggled;
                playerEntry.ProfilePressed += _onPlayerProfilePressed;
                playerEntry.ClanPressed += _onPlayerClanPressed;

                // Parenting with worldPositionStays false and moving the row to the last sibling
                // keeps the layout order equal to array order.
                playerEntry.Transform.SetParent(contentRoot, false);
                playerEntry.Transform.SetAsLastSibling();

                _leaderboardPlayerEntries.Add(playerEntry);

                // The local user's row gets isLocalUser, and on the friends tab it never shows
                // presence.
                bool isLocalUser = _leaderboardContext.LocalUserID == userProfile.UserID;
                bool isOnline = false;
                bool isInGame = false;

                bool isFriend = RemoteCache.IsFriend(userProfile.UserID);

                ClanData clan = FindClanForUser(leaderboardClans, userProfile);

                // Presence defaults to offline and not in game unless every condition here holds.
                if (showOnlineStatus && !isLocalUser && RemoteCache != null && isFriend)
                {
                    RemoteUserData rud = RemoteCache.GetCachedUser(userProfile.UserID);

                    // In game means online with a nonzero RoomID; a null Presence counts as
                    // offline.
                    isOnline = rud.Presence != null && rud.Presence.IsOnline;
                    isInGame = isOnline && rud.Presence.RoomID != 0;
                }

                playerEntry.gameObject.SetActive(true);

                playerEntry.Populate(BadgeAtlas, ClanAtlas, RankAtlas, userProfile, clan, rank, isLocalUser, isOnline, isInGame);
            }
        }

        /// <summary>
        /// Returns null for ClanID 0, which is treated as no clan. Otherwise it prefers the remote
        /// cache's clan over the leaderboard's lookup, and it logs an error and returns null when
        /// neither has the clan.
        /// </summary>
        private ClanData FindClanForUser(Dictionary<int, ClanData> leaderboardClans, ProfileData user)
        {
            ClanData clan = null;

            if (user.ClanID != 0)
            {
                RemoteClanData rcd = RemoteCache.GetClan(user.ClanID);

                if (rcd != null)
                {
                    clan = rcd.Clan;
                }
                else if (leaderboardClans.ContainsKey(user.ClanID))
                {
                    clan = leaderboardClans[user.ClanID];
                }
                else
                {
                    LogError("Could not find clan id {0} for user {1}", user.ClanID, user.Alias);
                }
            }

            return clan;
        }

        private void UpdateSeasonClock(long now)
        {
            if (_seasonView != null)
            {
                _seasonView.UpdateClock(now);
            }
        }

        /// <summary>
        /// Unsubscribes before despawning, so a despawned row no longer calls into this view and a
        /// row handed out again is not subscribed twice.
        /// </summary>
        private void ClearEntries()
        {
            if (_leaderboardPlayerEntries != null && _leaderboardPlayerEntries.Count > 0)
            {
                for (int i = 0; i < _leaderboardPlayerEntries.Count; i++)
                {
                    _leaderboardPlayerEntries[i].MaximizeToggled -= _onPlayerMaximizeToggled;
                    _leaderboardPlayerEntries[i].ProfilePressed -= _onPlayerProfilePressed;
                    _leaderboardPlayerEntries[i].ClanPressed -= _onPlayerClanPressed;

                    _leaderboardPlayerEntryFactory.Despawn(_leaderboardPlayerEntries[i]);
                }
            }

            _leaderboardPlayerEntries.Clear();
        }

        /// <summary>
        /// Pushes the clan roster screen with the clan id as its context.
        /// </summary>
        private void OpenClanMenu(int clanID)
        {
            RequestActiveMenuSignal?.Fire(ScreenTransitionType.Push, ScreenId.ClanRoster, true, clanID);
        }

        /// <summary>
        /// Accepts only data that has SeasonData and a ReceivedTimestamp different from the last
        /// accepted one; repeats are ignored, so an unchanged result does not tear down and respawn
        /// every row.
        /// </summary>
        private void OnSeasonDataReceived(LeaderboardContextData leaderboardData)
        {
            if (leaderboardData == null || leaderboardData.SeasonData == null || _lastReceivedTime == leaderboardData.ReceivedTimestamp)
            {
                return;
            }

            _leaderboardData = leaderboardData;
            _lastReceivedTime = leaderboardData.ReceivedTimestamp;

            PopulateTab(_tabIndex);
        }

        /// <summary>
        /// Makes the pressed button the only selected one, records its array position as the tab
        /// index, and repopulates.
        /// </summary>
        private void OnTabPressed(TabButton button)
        {
            // Pressing the already selected tab skips reselection, but it still falls through to
            // repopulate.
            if (!button.IsSelected)
            {
                button.Select();

                for (int i = 0; i < _tabButtons.Length; i++)
                {
                    if (_tabButtons[i] != button)
                    {
                        _tabButtons[i].Deselect();
                    }
                }
            }

            // A button that is not in _tabButtons leaves _tabIndex unchanged.
            for (int i = 0; i < _tabButtons.Length; i++)
            {
                if (_tabButtons[i] == button)
                {
                    _tabIndex = i;
                    break;
                }
            }

            PopulateTab(_tabIndex);
        }

        /// <summary>
        /// Works like an accordion: maximizing one row collapses any other maximized row, so at
        /// most one row is expanded; pressing an expanded row collapses it.
        /// </summary>
        private void OnPlayerMaximizeToggled(LeaderboardPlayerEntry selectedEntry)
        {
            if (selectedEntry.IsMaximized)
            {
                selectedEntry.SetMaximized(false);
            }
            else
            {
                selectedEntry.SetMaximized(true);

                for (int i = 0; i < _leaderboardPlayerEntries.Count; i++)
                {
                    LeaderboardPlayerEntry entry = _leaderboardPlayerEntries[i];

                    if (entry != selectedEntry && entry.IsMaximized)
                    {
                        entry.SetMaximized(false);
                    }
                }
            }
        }

        /// <summary>
        /// Shows a spinner on the row and then opens the profile, either straight from the cache or
        /// after a full user request.
        /// </summary>
        private void OnPlayerProfilePressed(LeaderboardPlayerEntry entry)
        {
            if (entry == null)
            {
                return;
            }

            // Remembered so OnFullProfileReceieved can stop this row's spinner and read its clan.
            _pendingProfileEntry = entry;
            Spinner?.SetIsSpinning(true, entry.ProfileSpinnerTarget);

            int userID = entry.Profile.UserID;

            // A null cache gives a null state, which is not Invalid, so the else branch runs.
            UserStorageState? userState = RemoteCache?.GetUserState(userID);

            if (userState == UserStorageState.Invalid)
            {
                // Invalid cached state means a full fetch is needed; the result arrives later
                // through the callback.
                RemoteCache?.RequestFullUser(userID, OnFullProfileReceieved);
            }
            else
            {
                // Cached data is passed to the same callback synchronously, so both paths share
                // one completion step.
                OnFullProfileReceieved(RemoteCache.GetCachedUser(userID));
            }
        }

        /// <summary>
        /// Stops the spinner, stores the row's clan in the cache if the cache lacks it, then pushes
        /// the Profile screen with the user id, or shows an error for 1.5 seconds when data is
        /// null.
        /// </summary>
        private void OnFullProfileReceieved(RemoteUserData data)
        {
            Spinner?.SetIsSpinning(false, _pendingProfileEntry.ProfileSpinnerTarget);

            // The clan is seeded only when the cache has no entry for that id, so an existing
            // cached clan is never overwritten.
            if (data != null && data.Profile.ClanID != 0)
            {
                RemoteClanData rcd = RemoteCache.GetClan(data.Profile.ClanID);

                if (rcd == null)
                {
                    RemoteCache.SetClan(_pendingProfileEntry.Clan, false);
                }
            }

            if (data != null)
            {
                RequestActiveMenuSignal?.Fire(ScreenTransitionType.Push, ScreenId.Profile, true, data.Profile.UserID);
            }
            else
            {
                Message?.Display("Could not retrieve profile", 1.5f);
            }
        }

        /// <summary>
        /// Patches presence on rows that are already shown instead of rebuilding the list; on any
        /// tab other than friends, the update is ignored.
        /// </summary>
        private void OnFriendUpdated(RemoteUserData friend)
        {
            if (friend == null || friend.Presence == null)
            {
                return;
            }

            // Every row whose user id matches is updated, so duplicate rows for one user all
            // change.
            if (_tabIndex == FriendTabIndex)
            {
                for (int i = 0; i < _leaderboardPlayerEntries.Count; i++)
                {
                    if (_leaderboardPlayerEntries[i].Profile.UserID == friend.Profile.UserID)
                    {
                        // Same online and in-game rule as in PopulatePlayers: in game means online
                        // with a nonzero RoomID.
                        bool isOnline = friend.Presence != null && friend.Presence.IsOnline;
                        bool isInGame = isOnline && friend.Presence.RoomID != 0;

                        _leaderboardPlayerEntries[i].SetOnline(isOnline, isInGame);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the roster at once if the cache already holds the full clan with its member list;
        /// otherwise it starts a request with a spinner on the row's clan target.
        /// </summary>
        private void OnPlayerClanPressed(LeaderboardPlayerEntry entry)
        {
            if (entry.Clan == null)
            {
                LogError("Trying to open a clan roster with no clan data");
                return;
            }

            if (RemoteCache == null)
            {
                return;
            }

            _pendingProfileEntry = entry;

            int clanId = entry.Clan.ClanID;

            RemoteClanData data = RemoteCache.GetClan(clanId);

            // Both IsFullClan and HasMemberList are needed, because the roster screen is opened
            // only with a complete member list.
            if (data != null && data.IsFullClan && data.HasMemberList)
            {
                OpenClanMenu(clanId);
            }
            else
            {
                if (Spinner != null && entry.ClanSpinnerTarget != null)
                {
                    Spinner.SetIsSpinning(true, entry.ClanSpinnerTarget);
                }
                // The result comes back through OnFullClanReceived, which repeats the completeness
                // check before opening.
                RemoteCache.RequestFullClanWithMembers(clanId, OnFullClanReceived);
            }
        }

        /// <summary>
        /// Stops the spinner on the pending row, then opens the roster if the returned clan is
        /// complete, or shows an error for 1.5 seconds.
        /// </summary>
        private void OnFullClanReceived(RemoteClanData data)
        {
            if (Spinner != null && _pendingProfileEntry != null)
            {
                Spinner.SetIsSpinning(false, _pendingProfileEntry.ClanSpinnerTarget);
            }

            if (data != null && data.IsFullClan && data.HasMemberList)
            {
                OpenClanMenu(data.Clan.ClanID);
            }
            else
            {
                if (Message != null)
                {
                    Message.Display("Could not retrieve the clan", 1.5f);
                }
            }
        }
    }
}
