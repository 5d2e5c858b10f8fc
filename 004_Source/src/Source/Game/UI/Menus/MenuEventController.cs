/*
 * Decides what happens when the player arrives on the Home screen, running a chain of home prompts
 * in priority order: an offer to switch to another account, alias entry, a pending deep link, a
 * login reminder, and finally a leaderboard refresh that can lead to a season-results popup.
 * Initialize subscribes to the menu-changed and other-menu-closed signals, and Dispose
 * unsubscribes and stops any queued deep-link coroutine. Dialog callbacks and the closing of the
 * alias or reminder menus call the chain again, so the next prompt can appear once the current one
 * is dealt with. The leaderboard callback requests pending rewards, whose season payload is kept
 * in _season until ShowSeasonPopup hands it to SeasonContext.
 */
using System;
using System.Collections;
using UnityEngine;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Signals;
using SYBEVAN.Logging;
using Source.Core.Account;
using Source.Core.ArmajetClientService;
using Source.Core.Caches;
using Source.Core.Connectivity;
using Source.Core.Util;
using Source.Core.FTUE;
using Source.Core.NeonService;
using Source.Core.Overlays;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Clan;
using Source.Core.WebServices.Responses.User;
using Source.Game.UI.Login;
using Source.Game.UI.Menus.Armory;
using Source.Game.UI.Menus.BountyBoxOpen;
using Source.Game.UI.Menus.Leaderboard;
using Source.Game.UI.Menus.Razer;
using Source.Game.UI.OtherMenus;
using Source.Game.UI.Signals;
using Object = UnityEngine.Object;

namespace Source.Game.UI.Menus
{
    public sealed class MenuEventController : IInitialize, IDisposable
    {
        /// <summary>
        /// Rich-text colour used in the account alert messages as an opening tag such as
        /// &lt;#ffcc33&gt;, closed by &lt;/color&gt;.
        /// </summary>
        private const string TextColor = "#ffcc33";
        /// <summary>
        /// Weapon id looked up in PlayerCache; the promotion popup opens only when the player has
        /// no weapon data for it.
        /// </summary>
        private const int RazerModID = 1730;
        private const int MinAliasLength = 3;

        /// <summary>
        /// Keeps a second pending-rewards request from starting while one is in flight;
        /// OnPendingRewardsReceived clears it on every response.
        /// </summary>
        bool _isRequestingSeason;
        /// <summary>
        /// Season reward payload waiting for its popup; ShowSeasonPopup moves it into SeasonContext
        /// and clears it.
        /// </summary>
        PendingRewardPayload _season;

        /// <summary>
        /// Kept so Dispose can stop a deep-link coroutine that is still waiting for its frame,
        /// before the services it uses are nulled.
        /// </summary>
        SYBEVANCoroutine _deeplinkCoroutine;

        [Inject]
        private ISBMLog Logger { get; set; }

        [Inject]
        private MenuChangedSignal MenuChangedSignal { get; set; }

        [Inject]
        private RequestActiveMenuSignal RequestActiveMenuSignal { get; set; }

        [Inject]
        private IClientAPIService ApiService { get; set; }

        [Inject]
        private ISeasonContext SeasonContext { get; set; }

        [Inject]
        private IArmajetClientService ClientService { get; set; }

        [Inject]
        private ILeaderboardContext LeaderboardContext { get; set; }

        [Inject]
        private AccountService AccountService { get; set; }

        [Inject]
        private IMessageBox MessageBox { get; set; }

        [Inject]
        private IPlayerCache PlayerCache { get; set; }

        [Inject]
        private OtherMenuSystem OtherMenuSystem { get; set; }

        [Inject]
        private SBIDContext LoginContext { get; set; }

        [Inject]
        private ApplicationReloadSignal ApplicationReloadSignal { get; set; }

        [Inject]
        private OtherMenuClosedSignal OtherMenuClosedSignal { get; set; }

        [Inject]
        private CurrencyView CurrencyView { get; set; }

        [Inject]
        private DeepLinkContext DeepLinkContext { get; set; }

        [Inject]
        private ICoroutine Coroutine { get; set; }

        [Inject]
        private INeonService NeonService { get; set; }

        [Inject]
        private RemoteCache RemoteCache { get; set; }

        [Inject]
        private FTUEService FTUEService { get; set; }

        [Inject]
        private SBIDLoginController SBIDLoginPopup { get; set; }


        public void Initialize()
        {
            MenuChangedSignal?.Register(OnMenuChanged);
            OtherMenuClosedSignal?.Register(OnOtherMenuClosed);
        }

        public void Dispose()
        {
            MenuChangedSignal?.UnRegister(OnMenuChanged);
            OtherMenuClosedSignal?.UnRegister(OnOtherMenuClosed);

            // A coroutine left running here would call ProcessDeepLink on the next frame after the
            // services below are cleared.
            if (_deeplinkCoroutine != null && _deeplinkCoroutine.IsRunning)
            {
                _deeplinkCoroutine.Stop();
            }

            Logger = null;
            MenuChangedSignal = null;
            RequestActiveMenuSignal = null;
            ApiService = null;
            SeasonContext = null;
            ClientService = null;
            LeaderboardContext = null;
            AccountService = null;
            MessageBox = null;
            PlayerCache = null;
            OtherMenuSystem = null;
            LoginContext = null;
            ApplicationReloadSignal = null;
            OtherMenuClosedSignal = null;
            CurrencyView = null;
            Coroutine = null;
        }

        private void ProcessHomeTriggeredEvents()
        {
            // A missing AccountService counts as already prompted, so the account-alert branch is
            // skipped.
            bool hasPromptedPlatformLogin = AccountService == null || AccountService.HasPromptedPlatformLogin;
            // PromptPlatformLogin is called even when the prompt has already been shown; its
            // result is used only when hasPromptedPlatformLogin is false.
            AccountCheckPlatformResponseData data = AccountService?.PromptPlatformLogin();
            // The alert needs a not-yet-prompted player, response data, IsMidatorLoggedIn false
            // and no active FTUE; "!= true" also treats a null FTUEService as inactive.
            if (!hasPromptedPlatformLogin && data != null && !AccountService.IsMidatorLoggedIn && FTUEService?.IsActive != true)
            {
                // Both alerts pass ProcessHomeTriggeredEvents as the cancel action, so cancelling
                // runs the whole chain again from the top.
                if (data.RequiresMidatorID)
                {
                    string msg = $"Do you want to load another account with <{TextColor}>Player Rank {data.LevelID}</color>? Log in with your MIDATOR ID.";
                    MessageBox.Show("Account Alert", msg, MessageBoxType.ConfirmCancelX, "YES", "CANCEL", () =>
                    {
                        LoginContext.LogIn = true;
                        LoginContext.MidatorID = data.MidatorID;
                        OtherMenuSystem.Open<SBIDVerification>();
                    }, ProcessHomeTriggeredEvents);
                }
                else
                {
                    // An empty or null alias is shown as "<unnamed>" so the message never contains
                    // an empty name.
                    string alias = string.IsNullOrEmpty(data.Alias) ? "<unnamed>" : data.Alias;
                    string msg = $"Do you want to load <{TextColor}>{alias}</color>'s account with <{TextColor}>Player Rank {data.LevelID}</color>? WARNING: progress in the current game will be lost.";
                    MessageBox.Show("Account Alert", msg, MessageBoxType.ConfirmCancelX, "YES", "CANCEL", () =>
                    {
                        // The result comes back in OnAccountSwitched, which either reloads the
                        // application or runs this chain again.
                        AccountService.SwitchAccount(data, OnAccountSwitched);
                    }, ProcessHomeTriggeredEvents);
                }
                // Returning here keeps the other home prompts from opening on top of the account
                // alert.
                return;
            }

            // Closing EnterAliasName fires OnOtherMenuClosed, which runs this chain again so later
            // steps are reached.
            if (PlayerCache != null && PlayerCache.UserData.Profile.NeedNewAlias && FTUEService?.IsActive != true)
            {
                OtherMenuSystem.Open<EnterAliasName>();
            }
            else if (DeepLinkContext.HasPendingDeeplink)
            {
                // The link is handled one frame later through the coroutine rather than inside
                // this menu-change callback.
                _deeplinkCoroutine = Coroutine.SYBEVANStartCoroutine(ProcessDeepLinkCoroutine());
            }
            else
            {
                if (SBIDLoginPopup.ShouldReminderShow && FTUEService?.IsActive != true)
                {
                    SBIDLoginPopup.ShowReminder();
                    // The reminder stops the chain; closing SBIDLoginReminder runs it again
                    // through OnOtherMenuClosed.
                    return;
                }

                if (LeaderboardContext != null)
                {
                    // OnLeaderboardReceived unregisters itself, so each visit to Home gets at most
                    // one leaderboard callback.
                    LeaderboardContext.RegisterForLeaderboardUpdates(OnLeaderboardReceived);
                    LeaderboardContext.UpdateLeaderboard();
                }
            }
        }

        private IEnumerator ProcessDeepLinkCoroutine()
        {
            // Waits one frame before the link is handled.
            yield return null;
            ProcessDeepLink();
        }

        private void ProcessDeepLink()
        {
            if (!DeepLinkContext.HasPendingDeeplink)
            {
                // Reached if the flag was cleared between scheduling the coroutine and this frame.
                Logger.LogError("Invalid state, trying to process empty deeplink");

                return;
            }

            ScreenDeepLink screenContext = DeepLinkContext.ScreenDeepLink;
            GameDeepLink gameContext = DeepLinkContext.GameDeepLink;

            // Screen links take precedence over game links; a screen link whose id is Back is
            // skipped and the game link is tried instead.
            if (screenContext != null && screenContext.ID != ScreenId.Back)
            {
                if (screenContext.ID == ScreenId.Profile && screenContext.Context != null)
                {
                    // The link context is cast to string and used as the search term.
                    ApiService.SearchUser((string)screenContext.Context, response =>
                    {
                        if (response.Success)
                        {
                            foreach (SearchUserData user in response.Data)
                            {
                                if (user != null && user.User != null)
                                {
                                    ProfileData profile = user.User;
                                    // Other users' profiles go into RemoteCache before navigation,
                                    // so the Profile screen opened with that UserID can find them;
                                    // the player's own profile is not stored.
                                    if (profile.UserID != PlayerCache.UserData.Profile.UserID)
                                    {
                                        RemoteCache.SetUser(profile, false);
                                    }

                                    RequestActiveMenuSignal?.Fire(screenContext.TransitionType, screenContext.ID, true, profile.UserID);
                                }
                                else
                                {
                                    MessageBox.Show("Error", $"Could not find user '{screenContext.Context}'", MessageBoxType.Confirm, "CONFIRM", "CANCEL");
                                }
                            }
                        }
                        else
                        {
                            MessageBox.ShowServerError(response.StatusCode);
                        }
                    });
                }
                else if (screenContext.ID == ScreenId.Clan && screenContext.Context != null)
                {
                    // Only the first clan in the results is used; for example, a search that
                    // returns three clans opens the first one.
                    ApiService.SearchClan((string)screenContext.Context, (SearchClanResponse response) =>
                    {
                        if (response.Success)
                        {
                            if (response.Data.Clans.Length > 0)
                            {
                                ClanData clan = response.Data.Clans[0];

                                if (clan.ClanID != PlayerCache.UserData.Profile.ClanID)
                                {
                                    RemoteCache.SetClan(clan, false);
                                }

                                // The full clan with members is fetched before the screen is
                                // pushed, and a null result shows the not-found message instead.
                                RemoteCache.RequestFullClanWithMembers(clan.ClanID, (data) =>
                                {
                                    if (data != null)
                                    {
                                        RequestActiveMenuSignal?.Fire(screenContext.TransitionType, screenContext.ID, true, clan.ClanID);
                                    }
                                    else
                                    {
                                        MessageBox.Show("Error", $"Could not find clan '{screenContext.Context}'", MessageBoxType.Confirm, "CONFIRM", "CANCEL");
                                    }
                                });
                            }
                            else
                            {
                                MessageBox.Show("Error", $"Could not find clan '{screenContext.Context}'", MessageBoxType.Confirm, "CONFIRM", "CANCEL");
                            }
                        }
                        else
                        {
                            MessageBox.ShowServerError(response);
                        }
                    });
                }
                else
                {
                    // Other screens are opened directly, with the raw link context passed through.
                    RequestActiveMenuSignal?.Fire(screenContext.TransitionType, screenContext.ID, true, screenContext.Context);
                }
            }
            else if (gameContext != null)
            {
                // A non-zero RoomID takes precedence over RoomCode; with neither set, nothing is
                // joined.
                if (gameContext.RoomID != 0)
                {
                    NeonService.ConnectWithRoomID(gameContext.RoomID, null);
                }
                else if (gameContext.RoomCode != null)
                {
                    NeonService.ConnectWithRoomCode(gameContext.RoomCode, null);
                }
            }

            // The promotion check runs for every kind of link, independently of the screen or game
            // branch above.
            if (DeepLinkContext.OpenRazerPopup)
            {
                if (PlayerCache.GetPlayerWeaponData(RazerModID) == null)
                {
                    OtherMenuSystem.Open<RazerPromotionPopup>();
                }
            }

            // Cleared even while a profile or clan search is still pending, so the next Home visit
            // won't handle the same link again.
            DeepLinkContext.HasPendingDeeplink = false;
        }

        private void ShowSeasonPopup()
        {
            if (SeasonContext != null)
            {
                // The payload is handed over and cleared, but the SeasonResults screen is pushed
                // even when SeasonContext is null.
                SeasonContext.LastSeasonData = _season;
                _season = null;
            }

            RequestActiveMenuSignal?.Fire(ScreenTransitionType.Push, ScreenId.SeasonResults);
        }

        private void OnOtherMenuClosed(Type menuType)
        {
            // Only these two menus resume the chain; closing any other menu leaves it untouched.
            if (menuType == typeof(EnterAliasName) || menuType == typeof(SBIDLoginReminder))
            {
                ProcessHomeTriggeredEvents();
            }
        }

        private void OnMenuChanged(MenuChangeData menuChangeData)
        {
            if (menuChangeData.NewScreen == ScreenId.Home)
            {
                ProcessHomeTriggeredEvents();

                if (menuChangeData.OldScreen == ScreenId.BountyBoxOpen)
                {
                    // The rating prompt appears only when returning to Home from BountyBoxOpen,
                    // with player level 2 or higher, outside a test build.
                    if (PlayerCache.UserData.Profile.LevelID >= 2 && !TestFlightChecker.IsRunningInTestFlight())
                    {
                        PaperPlaneTools.RateBox.Instance.Show();
                    }
                }
            }
            else if (LeaderboardContext != null)
            {
                // Leaving Home drops the leaderboard callback, so a late response can't lead to a
                // season popup on another screen.
                LeaderboardContext.UnRegisterForLeaderboardUpdates(OnLeaderboardReceived);
            }
        }

        private void OnAccountSwitched(AccountSwitchResponse response)
        {
            if (response.Success)
            {
                bool shouldReloadApplicaton = false;
                // Anonymous, New and Loaded mean a different account is now active, so the app
                // reloads from the Boot scene; Current and unknown statuses are logged and the
                // home chain continues.
                switch (response.Data.AccountStatus)
                {
                    case AccountStatus.Current:
                        {
                            Logger.LogError("Account is current, why are we trying to switch to the account we are already on? " + response.Data.AccountStatus);
                        }
                        break;
                    case AccountStatus.Anonymous:
                    case AccountStatus.New:
                    case AccountStatus.Loaded:
                        {
                            shouldReloadApplicaton = true;
                        }
                        break;
                    default:
                        {
                            Logger.LogError("Unsupported AccountStatus: " + response.Data.AccountStatus);
                        }
                        break;
                }

                // Without a reload signal the code falls back to running the chain again instead
                // of reloading.
                if (shouldReloadApplicaton && ApplicationReloadSignal != null)
                {
                    ApplicationReloadSignal.Fire(SceneLocation.Boot);
                }
                else
                {
                    ProcessHomeTriggeredEvents();
                }
            }
            else
            {
                // Both buttons resume the chain, so the player ends up back in the normal flow
                // after a failed switch.
                MessageBox?.Show("Error", "The account could not be switched.", MessageBoxType.Confirm, "OK", "CANCEL", ProcessHomeTriggeredEvents, ProcessHomeTriggeredEvents);
            }
        }

        private void OnLeaderboardReceived(LeaderboardContextData leaderboardData)
        {
            if (LeaderboardContext != null)
            {
                LeaderboardContext.UnRegisterForLeaderboardUpdates(OnLeaderboardReceived);
            }

            bool isConnectedToNeon = ClientService != null && ClientService.Connected;
            bool isNewSeason = LeaderboardContext != null && LeaderboardContext.IsNewSeason;
            // Pending rewards are requested only when the client service is disconnected, the
            // leaderboard reports a new season and no request is already in flight.
            if (!isConnectedToNeon && isNewSeason && !_isRequestingSeason)
            {
                _isRequestingSeason = true;
                ApiService.GetPendingRewards(OnPendingRewardsReceived);
            }
        }

        private void OnPendingRewardsReceived(PendingRewardsResponse response)
        {
            // Cleared before any check, so a failed or malformed response still allows a later
            // request.
            _isRequestingSeason = false;
            if (response.Success)
            {
                // On this early return IsNewSeason stays true, so a later leaderboard callback can
                // ask again.
                if (response.Data == null || response.Data.Items == null)
                {
                    Logger.LogError("Pending rewards data was malformed: " + response);
                    return;
                }

                if (LeaderboardContext != null)
                {
                    LeaderboardContext.IsNewSeason = false;
                }

                for (int i = 0; i < response.Data.Items.Length; i++)
                {
                    PendingRewardData item = response.Data.Items[i];
                    PendingRewardPayload payload = item.ParsePayload();
                    if (payload != null)
                    {
                        if (payload.Type == "season")
                        {
                            _season = payload;

                            // Connection is checked again because it may have changed while the
                            // request was pending; when connected, the payload stays in _season
                            // without a popup.
                            bool isConnectedToNeon = ClientService.Connected;
                            if (!isConnectedToNeon && LeaderboardContext != null && _season != null)
                            {
                                ShowSeasonPopup();
                            }

                            if (CurrencyView != null)
                            {
                                CurrencyView.Refresh(false);
                            }

                            // Only the first "season" payload is used; the loop stops there and
                            // any items after it are not examined.
                            break;
                        }
                    }
                    else
                    {
                        // An item that fails to parse is logged and skipped, and the loop goes on
                        // to the next one.
                        Logger.LogError("Could not parse pending rewards payload: " + item);
                    }
                }
            }
        }
    }
}
