/*
 * Shows one inbox message as a reusable list row. Populate stores the InboxData and the sender's
 * presence, then chooses the status text, its colour and which action buttons to show based on the
 * message type. It then passes the profile, clan and online state to the FriendUI child. Button
 * clicks are wired in Awake and raised again as events that carry this entry, so the list that
 * owns it can act on them. The maximized flag drives the animator's Opened bool and enables or
 * disables the action buttons. Enabling the entry collapses it, and disabling it hides the okay
 * and ignore buttons, so a reused entry starts without the previous message's buttons.
 */
using Source.Core.Util;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using SYBEVAN.DependencyInjection.Factories;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Source.Game.UI.OmniMenu
{
    /// <summary>
    /// UI element displaying a summary of a InboxEntry.
    /// </summary>
    public sealed class InboxEntry : MonoPoolable, IMaximizableListElement
    {
        #region Delegates
        /// <summary>
        /// Handlers get the entry itself, so one handler can serve every row and still read UserID,
        /// RoomID or InboxData from the row that was pressed.
        /// </summary>
        public delegate void InboxPressedHandler(InboxEntry entry);
        #endregion

        #region Events

        /// <summary>
        /// Called when the entry has been toggled.
        /// </summary>
        public event PressedHandler MaximizeToggled;

        /// <summary>
        /// Called when the ignore or okay button is pressed.
        /// </summary>
        public event InboxPressedHandler IgnorePressed;

        /// <summary>
        /// Called when the profile button is pressed.
        /// </summary>
        public event InboxPressedHandler ProfilePressed;

        /// <summary>
        /// Called when the join button is pressed.
        /// </summary>
        public event InboxPressedHandler JoinPressed;
        #endregion

        #region Private Variables

        // Animator Hashes
        private static readonly int OpenedParam = Animator.StringToHash("Opened");
        private static readonly int ResetParam = Animator.StringToHash("Reset");
        private static readonly int RemoveParam = Animator.StringToHash("Remove");

        // UI Support Info
        [SerializeField] private Animator _animator;
        [SerializeField] private FriendUI _friendUI;
        [SerializeField] private TMP_Text _statusText;
        [SerializeField] private TMP_Text _timestampText;
        [SerializeField] private CustomColors _customColors;
        [SerializeField] private PressedButton _maximizeButton;
        [SerializeField] private PressedButton _ignoreButton;
        [SerializeField] private PressedButton _profileButton;
        [SerializeField] private PressedButton _joinButton;
        [SerializeField] private PressedButton _okayButton;
        [SerializeField] private TMP_Text _joinText;

        // Status
        private bool _online;
        private bool _inGame;
        private bool _isMaximized;
        /// <summary>
        /// The value -1 differs from any secondsAgo of zero or more, so the first UpdateClock call
        /// with such a value always writes the timestamp text.
        /// </summary>
        private int _lastTimestamp = -1;
        private int _roomID;

        // Data
        private InboxData _inboxData;
        #endregion

        #region Public Properties
        public int RoomID => _roomID;
        public bool IsMaximized => _isMaximized;
        /// <summary>
        /// Before Populate has stored data, or when the data has no profile, the ID falls back to
        /// 0.
        /// </summary>
        public int UserID => _inboxData?.Profile?.UserID ?? 0;
        public long CreatedTimestamp => _inboxData?.Created ?? 0;
        public string MessageType => _inboxData?.Type;
        public InboxData InboxData => _inboxData;
        #endregion

        #region Unity Event Functions
        protected override void Awake()
        {
            base.Awake();

            // Listen for the maximize toggle event.
            if (_maximizeButton != null)
            {
                _maximizeButton.onClick.AddListener(OnMaximizeToggled);
            }

            // Listen for the profile button pressed event.
            if (_profileButton != null)
            {
                _profileButton.onClick.AddListener(OnProfilePressed);
            }

            // Listen for the ignore button pressed event.
            if (_ignoreButton != null)
            {
                _ignoreButton.onClick.AddListener(OnIgnorePressed);
            }

            // Listen for the okay button pressed event.
            if (_okayButton != null)
            {
                // The okay button has the same handler as the ignore button, so pressing okay also
                // raises IgnorePressed. There is no separate okay event.
                _okayButton.onClick.AddListener(OnIgnorePressed);
            }

            // Listen for the join button pressed event.
            if (_joinButton != null)
            {
                _joinButton.onClick.AddListener(OnJoinPressed);
            }
        }

        private void OnEnable()
        {
            // Each activation, including reuse of a pooled entry, starts collapsed with the action
            // buttons disabled.
            SetMaximized(false);
        }

        /// <summary>
        /// Populate only ever switches the okay and ignore buttons on and never off. Hiding them
        /// here stops a previous message's buttons from appearing when the entry is shown again for
        /// a different message.
        /// </summary>
        private void OnDisable()
        {
            // Hide the okay button.
            if (_okayButton != null)
            {
                _okayButton.gameObject.SetActive(false);
            }

            // Hide the ignore button.
            if (_ignoreButton != null)
            {
                _ignoreButton.gameObject.SetActive(false);
            }
        }

        protected override void OnDestroy()
        {
            // Removes exactly the listeners that Awake added, with the same null checks.
            base.OnDestroy();

            // Remove the maximize toggle event.
            if (_maximizeButton != null)
            {
                _maximizeButton.onClick.RemoveListener(OnMaximizeToggled);
            }

            // Remove the profile button pressed event.
            if (_profileButton != null)
            {
                _profileButton.onClick.RemoveListener(OnProfilePressed);
            }

            // Remove the ignore button pressed event.
            if (_ignoreButton != null)
            {
                _ignoreButton.onClick.RemoveListener(OnIgnorePressed);
            }

            // Remove the okay button pressed event.
            if (_okayButton != null)
            {
                _okayButton.onClick.RemoveListener(OnIgnorePressed);
            }

            // Remove the join button pressed event.
            if (_joinButton != null)
            {
                _joinButton.onClick.RemoveListener(OnJoinPressed);
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Populates the list entry with the given data.
        /// </summary>
        public void Populate(IBadgeAtlas badgeAtlas, ClanAtlas clanAtlas, InboxData inboxData, ProfileData latestProfile, ClanData clan, UserPresenceData presence, GameMode gameMode)
        {
            // With null data the entry keeps its previous contents, room ID and online state.
            if (inboxData == null)
            {
                return;
            }

            // Reset animations.
            if (isActiveAndEnabled)
            {
                // The Reset trigger is skipped while the entry is inactive. After reactivation,
                // OnEnable resets the Opened state instead.
                _animator?.SetTrigger(ResetParam);
            }

            // Store the UI data.
            _inboxData = inboxData;
            // With no presence the room ID is 0. The in-game check in SetOnline treats that value
            // as not in a room.
            _roomID = presence?.RoomID ?? 0;

            // Update UI.
            if (_statusText != null)
            {
                // The whole type switch sits inside the status text check, so an entry without a
                // status text also toggles no buttons.
                string status;
                Color color = Color.white;
                // By default the text is white and the join button is shown with the label ACCEPT.
                // Each case overrides only what differs, so "friend-request-received" keeps ACCEPT
                // and also shows the ignore button.
                bool requireJoin = true;
                string joinText = "ACCEPT";
                switch (inboxData.Type)
                {
                    // Friend Requests
                    case "friend-request-received":
                        status = "SENT YOU A FRIEND REQUEST";
                        _ignoreButton.gameObject.SetActive(true);
                        break;
                    case "friend-request-accepted":
                        // Of the three "accepted" notices, only this one shows the okay button.
                        // The clan ones hide the join button and show no other action button.
                        status = "ACCEPTED YOUR FRIEND REQUEST";
                        color = _customColors.FriendOnlineColor;
                        requireJoin = false;
                        _okayButton.gameObject.SetActive(true);
                        break;

                    // Clan Member Requests
                    case "member-request-received":
                        status = "ASKED TO JOIN YOUR CLAN";
                        _ignoreButton.gameObject.SetActive(true);
                        break;
                    case "member-request-accepted":
                        status = "ACCEPTED YOU INTO THE CLAN";
                        color = _customColors.FriendOnlineColor;
                        requireJoin = false;
                        break;

                    // Clan Invites
                    case "clan-invite-received":
                        status = "SENT YOU A CLAN INVITE";
                        joinText = "JOIN";
                        _ignoreButton.gameObject.SetActive(true);
                        break;
                    case "clan-invite-accepted":
                        status = "ACCEPTED YOUR CLAN INVITE";
                        color = _customColors.FriendOnlineColor;
                        requireJoin = false;
                        break;

                    // Game Invites
                    case "game-invite-received":
                        // Private takes precedence over custom. Only a public, non-custom match
                        // names the game mode. For example, a presence with both IsPrivate and
                        // IsCustom set shows the private text.
                        if (gameMode != null && presence != null)
                        {
                            if (presence.IsPrivate)
                            {
                                status = "INVITED YOU TO PLAY A PRIVATE MATCH";
                            }
                            else if (presence.IsCustom)
                            {
                                status = "INVITED YOU TO PLAY A CUSTOM MATCH";
                            }
                            else
                            {
                                status = $"INVITED YOU TO PLAY {gameMode.Name}";
                            }
                        }
                        else
                        {
                            // Without a game mode or presence the generic text is used, but the
                            // invite still gets the in-game colour, a JOIN button and the ignore
                            // button.
                            status = "INVITED YOU TO PLAY";
                            LogError("Game invite was received with no game mode or presence");
                        }
                        color = _customColors.FriendInGameColor;
                        joinText = "JOIN";
                        _ignoreButton.gameObject.SetActive(true);
                        break;

                    // Unsupported.
                    case "friend-request-sent":
                    case "clan-invite-sent":
                    case "member-request-sent":
                    case "game-invite-sent":
                    case "friend-online":
                    case "self-online":
                    case "member-online":
                    case "member-joined":
                    default:
                        status = string.Empty;
                        LogError($"Unsupported inbox data type: {inboxData.Type}");
                        break;
                }

                if (_statusText != null)
                {
                    _statusText.text = status;
                    _statusText.color = color;
                }

                if (_joinButton != null)
                {
                    _joinButton.gameObject.SetActive(requireJoin);
                }

                // The label is only rewritten when the join button is visible. A hidden button
                // keeps its old text.
                if (_joinText != null && requireJoin)
                {
                    _joinText.text = joinText;
                }
            }

            // This must run before FriendUI is populated, because that call reads the _online and
            // _inGame values set here.
            SetOnline(presence);

            // Update display
            _friendUI?.Populate(badgeAtlas, clanAtlas, latestProfile, clan, _online, _inGame);
        }

        /// <summary>
        /// The maximize button itself is never disabled here, so a collapsed entry can always be
        /// opened. While collapsed, the profile, okay, ignore and join components are disabled.
        /// </summary>
        public void SetMaximized(bool maximized)
        {
            _isMaximized = maximized;
            if (_animator != null && isActiveAndEnabled)
            {
                // The animator bool is only set while the entry is active. The stored flag is
                // still updated, and OnEnable reapplies false on the next activation.
                _animator.SetBool(OpenedParam, maximized);
            }

            if (_profileButton != null)
            {
                _profileButton.enabled = maximized;
            }

            if (_okayButton != null)
            {
                _okayButton.enabled = maximized;
            }

            if (_ignoreButton != null)
            {
                _ignoreButton.enabled = maximized;
            }

            if (_joinButton != null)
            {
                _joinButton.enabled = maximized;
            }
        }

        public void SetOnline(UserPresenceData status)
        {
            // Both flags are cleared first, so a null presence reports the user as offline and not
            // in a game.
            _online = false;
            _inGame = false;

            if (status != null)
            {
                _online = status?.IsOnline == true;
                // A user counts as in game whenever the room ID differs from its default value,
                // whatever IsOnline says.
                _inGame = status.RoomID != default;
            }
        }

        /// <summary>
        /// The text is rewritten only when the value changes. For example, calling with 90 twice
        /// updates the text once to the ToDisplayTime form followed by "ago", while 0 or any
        /// negative value shows "Just now".
        /// </summary>
        public void UpdateClock(int secondsAgo)
        {
            if (_lastTimestamp != secondsAgo && _timestampText != null)
            {
                if (secondsAgo > 0)
                {
                    _timestampText.text = $"{secondsAgo.ToDisplayTime()} ago";
                }
                else
                {
                    _timestampText.text = "Just now";
                }

                _lastTimestamp = secondsAgo;
            }
        }

        /// <summary>
        /// Only the animator's Remove trigger fires. The data, events and pool state of the entry
        /// are left as they are.
        /// </summary>
        public void Remove()
        {
            _animator?.SetTrigger(RemoveParam);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Called when the maximize button is pressed.
        /// </summary>
        private void OnMaximizeToggled()
        {
            // The entry does not change its own maximized state. A subscriber must call
            // SetMaximized, and with no subscribers the press does nothing.
            if (MaximizeToggled == null)
            {
                return;
            }

            MaximizeToggled.Invoke(this);
        }

        private void OnProfilePressed()
        {
            if (ProfilePressed == null)
            {
                return;
            }

            // Raises the event only when something has subscribed, passing this entry so the
            // handler can read UserID.
            ProfilePressed.Invoke(this);
        }

        private void OnIgnorePressed()
        {
            if (IgnorePressed == null)
            {
                return;
            }

            // Both the ignore and okay buttons arrive here.
            IgnorePressed.Invoke(this);
        }

        private void OnJoinPressed()
        {
            if (JoinPressed == null)
            {
                return;
            }

            // The subscriber can read RoomID from the entry to find the room to join.
            JoinPressed.Invoke(this);
        }

        #endregion
    }
}
