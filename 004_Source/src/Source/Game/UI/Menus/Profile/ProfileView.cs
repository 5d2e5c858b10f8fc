/*
 * Shows a player's profile screen. Rank, valor, the badge card and the action buttons come from
 * the view model's basic profile straight away, and the stat panels are filled when the full user
 * record arrives through a callback. Awake wires the buttons and Initialize subscribes to
 * game-join signals and view model and cache events. OnMenuTransitionIn picks the profile, shows
 * the refreshing placeholder and calls RefreshAll. Each button starts a spinner and an
 * asynchronous view model call, and on success the callback re-runs RefreshAll so the buttons
 * match the new friend or clan state. OnDestroy undoes the listed subscriptions and clears the
 * injected references.
 */
using Neon.Core.Client;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Signals;
using Source.Core.ArmajetClientService;
using Source.Core.Caches;
using Source.Core.NeonService;
using Source.Core.Overlays;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses;
using Source.Game.Atlases;
using Source.Game.UI.Menus.Challenges;
using Source.Game.UI.Signals;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;
using Weapon = Source.Core.WebServices.Data.Weapon;

namespace Source.Game.UI.Menus.Profile
{
    /// <summary>
    /// The injected properties below are filled by the dependency injection container before
    /// Initialize runs. Several methods still check them for null because OnDestroy clears them
    /// again.
    /// </summary>
    public sealed class ProfileView : MenuView
    {
        [Inject]
        IBadgeAtlas BadgeAtlas { get; set; }

        [Inject]
        MedalsAtlas MedalAtlas { get; set; }

        [Inject]
        CustomColors CustomColors { get; set; }

        [Inject]
        IProfileViewModel ViewModel { get; set; }

        [Inject]
        BlockingMessage Message { get; set; }

        [Inject]
        Spinner Spinner { get; set; }

        [Inject]
        IMessageBox MessageBox { get; set; }

        [Inject]
        IRankAtlas RankAtlas { get; set; }

        [Inject]
        RequestingGameSignal RequestingGameSignal { get; set; }

        [Inject]
        ConnectionFailedSignal ConnectionFailedSignal { get; set; }

        [Inject]
        RequestingGameFailedSignal RequestingGameFailedSignal { get; set; }

        [Inject]
        ClanAtlas ClanAtlas { get; set; }

        [Inject]
        IArmajetClientService ClientService { get; set; }

        [Inject]
        RemoteCache RemoteCache { get; set; }

        [Inject]
        IDataService DataService { get; set; }

        [Inject]
        IPlayerCache PlayerCache { get; set; }

        /// <summary>
        /// Hex color placed inside a TextMeshPro rich-text tag, so the player's alias stands out in
        /// the remove-friend confirmation.
        /// </summary>
        private const string TextColor = "#ffcc33";

        /// <summary>
        /// Set by RequestingGameSignal and cleared by either failure signal. While it is true,
        /// OnJoinPressed ignores clicks, so a second join request cannot start during a pending
        /// one.
        /// </summary>
        private bool _isJoiningGame;

        // PlayerInfo panel
        [Header("PlayerInfo")]
        [SerializeField]
        private TextMeshProUGUI _rankText;
        [SerializeField]
        private Image _rankImage;
        [SerializeField]
        private TextMeshProUGUI _xpText;
        [SerializeField]
        private Slider _xpSlider;
        [SerializeField]
        private FriendUI _friendUI;
        [SerializeField]
        private TMP_Text _onlineStatusText;
        [SerializeField]
        private Button _editBadgeButton;
        [SerializeField]
        private Button _addFriendButton;
        [SerializeField]
        private Button _removeFriendButton;
        [SerializeField]
        private GameObject _friendRequestedButtonGroup;
        [SerializeField]
        private Button _friendAcceptButton;
        [SerializeField]
        private Button _friendRejectButton;
        [SerializeField]
        private Button _joinButton;
        [SerializeField]
        private TextMeshProUGUI _currentValorNumberText;
        [SerializeField]
        private TextMeshProUGUI _currentValorRankText;
        [SerializeField]
        Button _clanButton;
        [SerializeField]
        Button _inviteToClanButton;

        /// <summary>
        /// Shown only when the full user data has arrived; SetRefreshingFullUser always sets it to
        /// the opposite of _refreshingFullUserContent.
        /// </summary>
        [SerializeField]
        private GameObject _fullUserContent;
        [SerializeField]
        private GameObject _refreshingFullUserContent;

        /// <summary>
        /// Each spinner target belongs to one button action. The same target is passed when the
        /// spinner starts and again in the matching callback when it stops.
        /// </summary>
        [SerializeField]
        private SpinnerTarget _viewClanSpinnerTarget;
        [SerializeField]
        private SpinnerTarget _addFriendSpinnerTarget;
        [SerializeField]
        private SpinnerTarget _removeFriendSpinnerTarget;
        [SerializeField]
        private SpinnerTarget _acceptFriendSpinnerTarget;
        [SerializeField]
        private SpinnerTarget _rejectFriendSpinnerTarget;
        [SerializeField]
        private SpinnerTarget _joinGameSpinnerTarget;
        [SerializeField]
        private SpinnerTarget _inviteToClanSpinnerTarget;

        // AchievementsInfo panel
        [Header("AchievementsInfo")]
        [SerializeField]
        private TextMeshProUGUI _challengesCompletionPercentageText;
        [SerializeField]
        private Image _challengesRadialFillImage;
        [SerializeField]
        private Image _bestMedalImage;
        [SerializeField]
        private WeaponCard _topWeaponCard;
        [SerializeField]
        private Button _challengesButton;
        [SerializeField]
        private GameObject _challengeAlert;
        [SerializeField]
        private Button _medalsButton;

        // WinLossInfo panel
        [Header("WinLossInfo")]
        [SerializeField]
        private TextMeshProUGUI _roundsText;
        [SerializeField]
        private TextMeshProUGUI _winsText;
        [SerializeField]
        private TextMeshProUGUI _lossesText;
        [SerializeField]
        private TextMeshProUGUI _tiesText;
        [SerializeField]
        private WinLossGraph _winLossGraph;
        [SerializeField]
        private TextMeshProUGUI _avgWinLossRatioText;

        // KillsDeathsInfo panel
        [Header("KillsDeathsInfo")]
        [SerializeField]
        private TextMeshProUGUI _killsText;
        [SerializeField]
        private TextMeshProUGUI _assistsText;
        [SerializeField]
        private TextMeshProUGUI _deathsText;
        [SerializeField]
        private TextMeshProUGUI _accuracyText;
        [SerializeField]
        private KillDeathGraph _killDeathGraph;
        [SerializeField]
        private TextMeshProUGUI _avgKillDeathRatioText;

        // CareerInfo panel
        [Header("CareerInfo")]
        [SerializeField]
        private TextMeshProUGUI _bestScoreNumberText;
        [SerializeField]
        private TextMeshProUGUI _mostKillsNumberText;
        [SerializeField]
        private TextMeshProUGUI _topStreakNumberText;
        [SerializeField]
        private TextMeshProUGUI _mostMedalsNumberText;
        [SerializeField]
        private TextMeshProUGUI _armoryCompletionPercentageText;
        [SerializeField]
        private Image _armoryRadialFillImage;
        [SerializeField]
        private TextMeshProUGUI _timePlayedText;

        /// <summary>
        /// Each listener is added only when its button is assigned in the inspector, so a prefab
        /// may leave any of these buttons out.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (_editBadgeButton != null)
            {
                _editBadgeButton.onClick.AddListener(OnEditBadgeButtonClicked);
            }

            if (_medalsButton != null)
            {
                _medalsButton.onClick.AddListener(OnMedalsButtonClicked);
            }

            if (_challengesButton != null)
            {
                _challengesButton.onClick.AddListener(OnChallengesButtonClicked);
            }

            if (_addFriendButton != null)
            {
                _addFriendButton.onClick.AddListener(OnAddFriendPressed);
            }

            if (_removeFriendButton != null)
            {
                _removeFriendButton.onClick.AddListener(OnRemoveFriendPressed);
            }

            if (_friendAcceptButton != null)
            {
                _friendAcceptButton.onClick.AddListener(OnAcceptFriendPressed);
            }

            if (_friendRejectButton != null)
            {
                _friendRejectButton.onClick.AddListener(OnRejectFriendPressed);
            }

            if (_joinButton != null)
            {
                _joinButton.onClick.AddListener(OnJoinPressed);
            }

            if (_clanButton != null)
            {
                _clanButton.onClick.AddListener(OnViewClanPressed);
            }

            if (_inviteToClanButton != null)
            {
                _inviteToClanButton.onClick.AddListener(OnInviteToClanPressed);
            }
        }

        /// <summary>
        /// Subscribes to the join-state signals and to user and inbox changes. The null checks let
        /// the view run when a dependency was not bound.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            RequestingGameSignal?.Register(OnRequestingGame);

            ConnectionFailedSignal?.Register(OnConnectionFailed);

            RequestingGameFailedSignal?.Register(OnRequestingGameFailed);

            if (ViewModel != null)
            {
                ViewModel.UserUpdated += OnUserUpdated;
            }

            if (RemoteCache != null)
            {
                RemoteCache.FriendRequestInboxMessageRemoved += OnInboxFriendRequestMessageRemoved;
            }
        }

        /// <summary>
        /// A non-null menu context is unboxed straight to int, so any other boxed type throws
        /// InvalidCastException here. A null context passes 0 to SetBasicProfile.
        /// </summary>
        protected override void OnMenuTransitionIn(object menuContext)
        {
            if (menuContext == null)
            {
                ViewModel?.SetBasicProfile(0);
            }
            else
            {
                // If one supplies the player ID as menu context when
                // transitioning to this view, it will be used instead.
                ViewModel?.SetBasicProfile((int)menuContext);
            }

            // Set Refreshing amidst Set Basic Profile and Full Profile (Refresh).
            SetRefreshingFullUser(true);

            RefreshAll();
        }

        /// <summary>
        /// Clears the top weapon card so the next profile opened does not briefly show this
        /// player's weapon before PopulateAchievementsInfo sets it again.
        /// </summary>
        protected override void OnMenuDeactivated()
        {
            base.OnMenuDeactivated();

            if (_topWeaponCard != null)
            {
                _topWeaponCard.ClearWeapon();
            }
        }

        /// <summary>
        /// Removes the three menu-button listeners, unregisters the signals and detaches the event
        /// handlers added in Initialize, then drops the injected references.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_editBadgeButton != null)
            {
                _editBadgeButton.onClick.RemoveListener(OnEditBadgeButtonClicked);
            }

            if (_medalsButton != null)
            {
                _medalsButton.onClick.RemoveListener(OnMedalsButtonClicked);
            }

            if (_challengesButton != null)
            {
                _challengesButton.onClick.RemoveListener(OnChallengesButtonClicked);
            }

            RequestingGameSignal?.UnRegister(OnRequestingGame);

            ConnectionFailedSignal?.UnRegister(OnConnectionFailed);

            RequestingGameFailedSignal?.UnRegister(OnRequestingGameFailed);

            if (ViewModel != null)
            {
                ViewModel.UserUpdated -= OnUserUpdated;
            }

            RemoteCache.FriendRequestInboxMessageRemoved -= OnInboxFriendRequestMessageRemoved;

            // Once these are null, a late callback that checks Spinner or Message for null, or
            // uses them through ?., skips that work.
            BadgeAtlas = null;
            MedalAtlas = null;
            CustomColors = null;
            ViewModel = null;
            Message = null;
            Spinner = null;
            MessageBox = null;
            RankAtlas = null;
            RequestingGameSignal = null;
            ConnectionFailedSignal = null;
            RequestingGameFailedSignal = null;
            ClanAtlas = null;
            ClientService = null;
        }

        /// <summary>
        /// Fills all the values (loading existing and defaults if not).
        /// </summary>
        private void RefreshAll()
        {
            // Populate immediate details and parts of details we do know.
            PopulatePlayerInfo();
            // Runs on basic data only. IsSelf, IsFriend, request flags and clan IDs are read as
            // the view model holds them right now.
            PopulateButtonBelt();
            // The alert depends on local challenge data, not on the viewed player, so it can be
            // set before the full user arrives.
            PopulateChallengeAlert();

            // Request more details,
            // might trigger an update to this class when updated cache is received.
            ViewModel?.RequestFullUser(OnFullUserReceived);
        }

        // ============================================================
        // UNIFORM POPULATION THROUGHOUT AND AFTER FULL USER REQUESTED,
        // ============================================================

        private void PopulatePlayerInfo()
        {
            // Rank
            _rankText.text = ViewModel.Level.ToString();

            if (RankAtlas != null)
            {
                _rankImage.sprite = RankAtlas.GetSprite(ViewModel.Level);
            }

            // XP
            _xpText.text = string.Empty;
            _xpSlider.value = 0;

            // Valor
            _currentValorNumberText.text = ViewModel.Valor.ToString();
            // A null or empty ranked string is shown as "UNRANKED" instead of leaving the label
            // blank.
            _currentValorRankText.text = string.IsNullOrEmpty(ViewModel.ValorRanked) ? "UNRANKED" : ViewModel.ValorRanked;

            _friendUI.Populate(BadgeAtlas, ClanAtlas, ViewModel.GetProfile(), ViewModel.GetClan(), false, false);
        }

        private void PopulateXP()
        {
            // XPRequired of -1 is handled as the maximum level: it shows "MAX" and a full slider.
            int xpRequired = ViewModel.XPRequired;

            if (xpRequired == -1) // Max
            {
                _xpText.text = "MAX";
                _xpSlider.value = 1;
            }
            else
            {
                _xpText.text = string.Format("{0} / {1}", ViewModel.XP, xpRequired);
                // The float cast avoids integer division. For example XP 250 with 1000 required
                // gives "250 / 1000" and a slider value of 0.25, where int division would give 0.
                _xpSlider.value = (float)ViewModel.XP / xpRequired;
            }
        }
        /// <summary>
        /// A null presence counts as offline and not in game. The status text is shown only for
        /// friends, while the online indicator on the friend card is set for any viewed player.
        /// </summary>
        private void PopulateOnlineStatus(UserPresenceData presence)
        {
            bool online = presence != null && presence.IsOnline;
            bool isInGame = presence != null && presence.RoomID != 0;

            _friendUI.SetOnline(online, isInGame);

            _onlineStatusText.gameObject.SetActive(ViewModel.IsFriend);

            if (ViewModel.IsFriend)
            {
                if (isInGame)
                {
                    // The game mode is looked up by ID. For private and custom rooms the mode name
                    // is not shown, but the mode must still resolve for any text to be set.
                    GameMode roomGameMode = ViewModel.GetGameMode(presence.GameModeID);

                    if (roomGameMode != null)
                    {
                        _onlineStatusText.color = CustomColors.FriendInGameColor;

                        if (presence.IsPrivate)
                        {
                            _onlineStatusText.text = "PLAYING A PRIVATE MATCH";
                        }
                        else if (presence.IsCustom)
                        {
                            _onlineStatusText.text = "PLAYING A CUSTOM MATCH";
                        }
                        else
                        {
                            _onlineStatusText.text = "PLAYING " + roomGameMode.Name;
                        }
                    }
                    else
                    {
                        // With an unknown mode the status text and color keep whatever the
                        // previous populate left in them; only an error is logged.
                        LogError("Unknown game mode: " + presence.GameModeID);
                    }
                }
                else if (online)
                {
                    _onlineStatusText.text = "IN MENUS";
                    _onlineStatusText.color = CustomColors.FriendOnlineColor;
                }
                else
                {
                    _onlineStatusText.text = "OFFLINE";
                    _onlineStatusText.color = Color.white;
                }
            }

            // isInGame is false whenever presence is null, so the && stops before
            // presence.IsPrivate is read. Join is offered only for a friend in a room that is not
            // private.
            _joinButton.gameObject.SetActive(ViewModel.IsFriend && isInGame && !presence.IsPrivate);
            // The button stays visible but is disabled when the local client is already in the
            // same room as the viewed player.
            _joinButton.interactable = !IsInSameGame(presence);
        }

        private void PopulateButtonBelt()
        {
            // Badge editing, challenges and medals apply only to the local player's own profile.
            _editBadgeButton.gameObject.SetActive(ViewModel.IsSelf);
            _challengesButton.gameObject.SetActive(ViewModel.IsSelf);
            _medalsButton.gameObject.SetActive(ViewModel.IsSelf);

            // Add Friend is hidden for self, for existing friends, and when the viewed player has
            // a pending request to us. It is then greyed out after a request has been sent.
            _addFriendButton.gameObject.SetActive(!ViewModel.IsSelf && !ViewModel.IsFriend && !ViewModel.IsRequestingToBeFriend);
            _addFriendButton.interactable = !ViewModel.HasSentFriendRequest;

            _removeFriendButton.gameObject.SetActive(ViewModel.IsFriend);

            // The accept/reject group is shown while the viewed player is requesting friendship;
            // OnInboxFriendRequestMessageRemoved can also hide it.
            _friendRequestedButtonGroup.SetActive(ViewModel.IsRequestingToBeFriend);

            // myClanID is taken from the viewed profile from GetProfile. A null profile gives 0,
            // which then disables the clan button.
            int myClanID = ViewModel.GetProfile()?.ClanID ?? 0;
            ClanData myLocalClan = ViewModel.GetLocalClan();
            ProfileData localProfile = ViewModel.GetLocalProfile();
            // With no local clan, the lifted comparison is null == int, which is false, so
            // viewingMyClan is false.
            bool viewingMyClan = myLocalClan?.ClanID == myClanID;
            // Comparing with true turns a null local clan into false before MinValor is read.
            // Invite also needs the viewed player's Valor to be at least the clan's MinValor, e.g.
            // Valor 1200 passes a MinValor of 1000.
            bool canInvite = myLocalClan?.CanInviteUsers(localProfile.UserID) == true && ViewModel.Valor >= myLocalClan.MinValor;

            _clanButton.interactable = myClanID != 0;
            // The invite button is hidden for self, for members of the local clan, when the local
            // player lacks invite rights, and after an invite was already sent.
            _inviteToClanButton.gameObject.SetActive(!ViewModel.IsSelf && !viewingMyClan && canInvite && !ViewModel.HasInvitedToClan);
        }

        private void PopulateAchievementsInfo()
        {
            float challengesCompletionRatio = ViewModel.GetChallengeCompletionRatio();
            Medal topMedal = ViewModel.GetTopMedal();
            // With no top medal the "MedalMissing" sprite key is used, so the image always gets a
            // lookup key.
            string topMedalSpriteKey = topMedal?.Asset ?? "MedalMissing";
            Sprite topMedalSprite = MedalAtlas.GetSprite(topMedalSpriteKey);
            Weapon topWeapon = ViewModel.GetTopWeapon();

            // The ratio is in 0..1. For example 0.456 becomes RoundToInt(45.6) = 46, shown as
            // "46%", while the radial fill takes 0.456 directly.
            _challengesCompletionPercentageText.text = string.Format("{0}%", Mathf.RoundToInt(challengesCompletionRatio * 100f));
            _challengesRadialFillImage.fillAmount = challengesCompletionRatio;
            _bestMedalImage.sprite = topMedalSprite;

            // The card is cleared first so a null or different weapon does not leave parts of the
            // previous card visible.
            _topWeaponCard.ClearWeapon();
            _topWeaponCard.SetWeapon(topWeapon);
        }

        private void PopulateWinLossInfo()
        {
            int totalWins = ViewModel.TotalWins;
            int totalLosses = ViewModel.TotalLosses;
            // Zero losses are divided by 1 instead. So 7 wins and 0 losses give 7.0, and 7 wins
            // and 2 losses give 3.5, shown with F1 as "3.5".
            float avgWinLossRatio = (float)totalWins / ((totalLosses == 0) ? 1 : totalLosses);

            _roundsText.text = ViewModel.TotalGames.ToString();
            _winsText.text = totalWins.ToString();
            _lossesText.text = totalLosses.ToString();
            _tiesText.text = ViewModel.TotalTies.ToString();
            _winLossGraph.Graph(ViewModel.WinLossHistory);

            _avgWinLossRatioText.text = avgWinLossRatio.ToString("F1");
        }

        private void PopulateKillsDeathsInfo()
        {
            // The K/D ratio comes from the view model already averaged. It is shown with one
            // decimal and passed to the graph together with the five per-round values.
            float averageKDRatio = ViewModel.AverageKDRatio;

            _killsText.text = ViewModel.TotalKills.ToString();
            _assistsText.text = ViewModel.TotalAssists.ToString();
            _deathsText.text = ViewModel.TotalDeaths.ToString();
            // AverageAccuracy is used as a percentage already and only rounded, e.g. 62.7 shows as
            // "63%".
            _accuracyText.text = string.Format("{0}%", Mathf.RoundToInt(ViewModel.AverageAccuracy));

            _avgKillDeathRatioText.text = averageKDRatio.ToString("F1");
            _killDeathGraph.Graph(averageKDRatio, CustomColors.ProfilePositiveColor, CustomColors.ProfileNegativeColor,
                ViewModel.KillDeathRound1, ViewModel.KillDeathRound2, ViewModel.KillDeathRound3, ViewModel.KillDeathRound4, ViewModel.KillDeathRound5);
        }

        private void PopulateCareerInfo()
        {
            float armoryCompletionRatio = ViewModel.ArmoryCompletionRatio;

            _bestScoreNumberText.text = ViewModel.BestScore.ToString();
            _mostKillsNumberText.text = ViewModel.BestKills.ToString();
            _topStreakNumberText.text = ViewModel.BestKillStreak.ToString();
            _mostMedalsNumberText.text = ViewModel.BestMedals.ToString();
            // Same scaling as the challenges ratio: 0.8 becomes "80%" with the radial fill at 0.8.
            _armoryCompletionPercentageText.text = string.Format("{0}%", Mathf.RoundToInt(armoryCompletionRatio * 100));
            _armoryRadialFillImage.fillAmount = armoryCompletionRatio;
            // The int cast truncates any fractional part of TotalTime before UIUtilities formats
            // it.
            _timePlayedText.text = UIUtilities.ToDisplayTime((int)ViewModel.TotalTime);
        }

        /// <summary>
        /// Each container is optional. When both exist, exactly one of them is active: the
        /// placeholder while refreshing, the full content afterwards.
        /// </summary>
        private void SetRefreshingFullUser(bool refreshing)
        {
            if (_refreshingFullUserContent != null)
            {
                _refreshingFullUserContent.gameObject.SetActive(refreshing);
            }
            if (_fullUserContent == null)
            {
                return;
            }
            _fullUserContent.gameObject.SetActive(!refreshing);
        }

        /// <summary>
        /// True only when the viewed player is online and the local client is in a room, meaning
        /// RoomID is not 0, with the same ID as the player's room.
        /// </summary>
        private bool IsInSameGame(UserPresenceData presence)
        {
            return presence != null
                && presence.IsOnline
                && ClientService != null
                && ClientService.RoomID != 0
                && ClientService.RoomID == presence.RoomID;
        }

        /// <summary>
        /// Null data only logs and leaves the refreshing placeholder up. Otherwise it reveals the
        /// full content and fills every panel that needs the full record, including presence.
        /// </summary>
        private void OnFullUserReceived(RemoteUserData data)
        {
            if (data == null)
            {
                Log("Full user data could not be retrieved");
            }
            else
            {
                SetRefreshingFullUser(false);

                // Update parts dependent on full user. (Completes details.)
                PopulateXP();
                PopulateOnlineStatus(data.Presence);
                PopulateAchievementsInfo();
                PopulateWinLossInfo();
                PopulateKillsDeathsInfo();
                PopulateCareerInfo();
            }
        }

        // ==============
        // MAIN BUTTONS,
        // ==============

        private void PopulateChallengeAlert()
        {
            if (_challengeAlert != null)
            {
                _challengeAlert.SetActive(ChallengesView.HasChallengesToCollect(PlayerCache, DataService));
            }
        }

        /// <summary>
        /// Pushes the badges screen on top of this one, so going back returns to the profile.
        /// </summary>
        private void OnEditBadgeButtonClicked()
        {
            RequestActiveMenuSignal?.Fire(ScreenTransitionType.Push, ScreenId.Badges, true);
        }

        private void OnMedalsButtonClicked()
        {
            RequestActiveMenuSignal?.Fire(ScreenTransitionType.Push, ScreenId.Medals, true);
        }

        private void OnChallengesButtonClicked()
        {
            RequestActiveMenuSignal?.Fire(ScreenTransitionType.Push, ScreenId.Challenges, true);
        }

        /// <summary>
        /// The spinner runs until OnFriendAdded stops it. If ViewModel is null the spinner is
        /// started but no call is made.
        /// </summary>
        private void OnAddFriendPressed()
        {
            if (Spinner != null)
            {
                Spinner.SetIsSpinning(true, _addFriendSpinnerTarget);
            }

            ViewModel?.AddFriend(OnFriendAdded);
        }

        /// <summary>
        /// Nothing is sent until the player confirms. The spinner and RemoveFriend only run inside
        /// the confirm callback, and without a MessageBox the button does nothing.
        /// </summary>
        private void OnRemoveFriendPressed()
        {
            string message = $"Are you sure you want to remove <{TextColor}>{ViewModel.Alias}</color>\nfrom your friend list?";

            if (MessageBox != null)
            {
                MessageBox.Show("REMOVE FRIEND?", message, MessageBoxType.ConfirmCancelX, "YES", "CANCEL", () =>
                {
                    if (Spinner != null)
                    {
                        Spinner.SetIsSpinning(true, _removeFriendSpinnerTarget);
                    }

                    ViewModel?.RemoveFriend(OnFriendRemoved);
                });
            }
        }

        private void OnAcceptFriendPressed()
        {
            if (Spinner != null)
            {
                Spinner.SetIsSpinning(true, _acceptFriendSpinnerTarget);
            }

            ViewModel?.AcceptFriend(OnFriendAccepted);
        }

        private void OnRejectFriendPressed()
        {
            if (Spinner != null)
            {
                Spinner.SetIsSpinning(true, _rejectFriendSpinnerTarget);
            }

            ViewModel?.RejectFriend(OnFriendRejected);
        }

        /// <summary>
        /// The join-state flag is checked before the spinner starts, so a click while a join is
        /// pending shows no feedback.
        /// </summary>
        private void OnJoinPressed()
        {
            if (_isJoiningGame)
            {
                return;
            }

            if (Spinner != null)
            {
                Spinner.SetIsSpinning(true, _joinGameSpinnerTarget);
            }

            ViewModel?.JoinGame(OnJoinGame);
        }

        /// <summary>
        /// The spinner is stopped before checking the result, so it ends on both success and
        /// failure.
        /// </summary>
        private void OnFriendAdded(Response response)
        {
            if (Spinner != null)
            {
                Spinner.SetIsSpinning(false, _addFriendSpinnerTarget);
            }

            if (response.Success)
            {
                Message?.Display("Friend request sent", 1.5f);

                // Must refresh all after
                // since the user is also the friend,
                // and we want to update the Button Belt.
                RefreshAll();
            }
            else
            {
                Message?.DisplayServerError(response);
            }
        }

        /// <summary>
        /// On success RefreshAll re-evaluates the button belt, so Remove Friend is hidden and Add
        /// Friend can show again once IsFriend reports false.
        /// </summary>
        private void OnFriendRemoved(Response response)
        {
            if (Spinner != null)
            {
                Spinner.SetIsSpinning(false, _removeFriendSpinnerTarget);
            }

            if (response.Success)
            {
                Message?.Display("Friend removed", 1.5f);

                // Must refresh all after
                // since the user is also no longer the friend,
                // and we want to update the Button Belt.
                RefreshAll();
            }
            else
            {
                Message?.DisplayServerError(response);
            }
        }

        /// <summary>
        /// On success the refresh rebuilds the button belt from the view model's updated friend
        /// state; a failure shows the server's error message.
        /// </summary>
        private void OnFriendAccepted(Response response)
        {
            if (Spinner != null)
            {
                Spinner.SetIsSpinning(false, _acceptFriendSpinnerTarget);
            }

            if (response.Success)
            {
                RefreshAll();
            }
            else
            {
                if (Spinner != null)
                {
                    Spinner.SetIsSpinning(false, _acceptFriendSpinnerTarget);
                }

                Message?.DisplayServerError(response);
            }
        }

        /// <summary>
        /// The rejection result is handled like the other friend actions: stop the spinner, then
        /// refresh or show the server error.
        /// </summary>
        private void OnFriendRejected(Response response)
        {
            if (Spinner != null)
            {
                Spinner.SetIsSpinning(false, _rejectFriendSpinnerTarget);
            }

            if (response.Success)
            {
                RefreshAll();
            }
            else
            {
                Message?.DisplayServerError(response);
            }
        }

        /// <summary>
        /// Only stops the spinner. Whether the join went ahead is tracked through the requesting
        /// and failure signals, not through this response.
        /// </summary>
        private void OnJoinGame(Response response)
        {
            if (Spinner != null)
            {
                Spinner.SetIsSpinning(false, _joinGameSpinnerTarget);
            }
        }

        /// <summary>
        /// Fired through RequestingGameSignal; from here until a failure signal, join clicks are
        /// ignored.
        /// </summary>
        private void OnRequestingGame()
        {
            _isJoiningGame = true;
        }

        /// <summary>
        /// Either failure signal re-enables joining. The connection status and message are not used
        /// here.
        /// </summary>
        private void OnConnectionFailed(ConnectionStatus connectionStatus, string message)
        {
            _isJoiningGame = false;
        }

        private void OnRequestingGameFailed(string message)
        {
            _isJoiningGame = false;
        }

        /// <summary>
        /// The spinner is only used when a target is assigned, and OnFullClanReceived uses the same
        /// check to stop it.
        /// </summary>
        private void OnViewClanPressed()
        {
            if ((Spinner != null && _viewClanSpinnerTarget != null))
            {
                Spinner.SetIsSpinning(true, _viewClanSpinnerTarget);
            }

            ViewModel.RequestFullClan(OnFullClanReceived);
        }

        private void OnFullClanReceived(RemoteClanData data)
        {
            if (Spinner != null && _viewClanSpinnerTarget != null)
            {
                Spinner.SetIsSpinning(false, _viewClanSpinnerTarget);
            }

            // Opens the clan roster only for a full clan record that includes its member list,
            // passing the clan ID as that screen's context. Anything else shows a short failure
            // message.
            if (data != null && data.IsFullClan && data.HasMemberList)
            {
                RequestActiveMenuSignal?.Fire(ScreenTransitionType.Push, ScreenId.ClanRoster, true, data.Clan.ClanID);
            }
            else if (Message != null)
            {
                Message.Display("Could not retrieve the clan", 1.5f);
            }
        }

        /// <summary>
        /// Unlike the friend handlers, ViewModel is called without a null check, so this assumes
        /// the view model is still injected.
        /// </summary>
        private void OnInviteToClanPressed()
        {
            if (Spinner != null)
            {
                Spinner.SetIsSpinning(true, _inviteToClanSpinnerTarget);
            }

            ViewModel.InviteToClan(OnInvitedToClan);
        }

        /// <summary>
        /// On success RefreshAll re-runs PopulateButtonBelt, which hides the invite button once
        /// HasInvitedToClan reports true.
        /// </summary>
        private void OnInvitedToClan (Response response)
        {
            if (Spinner != null)
            {
                Spinner.SetIsSpinning(false, _inviteToClanSpinnerTarget);
            }

            if (response.Success)
            {
                RefreshAll();
            }
            else
            {
                Message?.DisplayServerError(response);
            }
        }

        /// <summary>
        /// Refreshes only while the view is active and the update is for the profile on screen.
        /// This requests the full user again through RefreshAll.
        /// </summary>
        private void OnUserUpdated(RemoteUserData userData)
        {
            if (userData != null
                && isActiveAndEnabled
                && userData.Profile.UserID == ViewModel.GetProfile().UserID)
            {
                RefreshAll();
            }
        }

        /// <summary>
        /// Hides only the accept/reject group for the matching user instead of running a full
        /// refresh, and only while the view is active.
        /// </summary>
        private void OnInboxFriendRequestMessageRemoved(int userID)
        {
            if (isActiveAndEnabled
                && ViewModel != null
                && ViewModel.UserID == userID)
            {
                _friendRequestedButtonGroup.SetActive(false);
            }
        }
    }
}
