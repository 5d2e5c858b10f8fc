/*
 * Pooled list entry that shows one player's profile for adding as a friend and raises events for
 * its buttons. Awake connects the maximize, add-friend and profile buttons to private handlers
 * that raise MaximizeToggled, AddFriendPressed and ProfilePressed with the entry itself as the
 * argument, and OnDestroy removes those listeners. Populate stores the profile and fills in the
 * rank image, the rank text and the nested friend display. The owning list uses SetMaximized and
 * SetInteractable to control the expanded state and the add button.
 */
using SYBEVAN.DependencyInjection.Factories;
using SYBEVAN.Utility;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.OmniMenu
{
    public sealed class AddFriendEntry : MonoPoolable
    {
        public event AddFriendPressedHandler MaximizeToggled;
        public event AddFriendPressedHandler ProfilePressed;
        public event AddFriendPressedHandler AddFriendPressed;
        
        /// <summary>
        /// The parameter hash is computed once, shared by all instances and reused by SetMaximized.
        /// </summary>
        private static readonly int OpenedParam = Animator.StringToHash("Opened");
        
        [SerializeField] private Animator _animator;
        [SerializeField] private FriendUI _friendUI;
        [SerializeField] private PressedButton _maximizeButton;
        [SerializeField] private PressedButton _addFriendButton;
        [SerializeField] private PressedButton _profileButton;
        [SerializeField] private TMP_Text _rankText;
        [SerializeField] private Image _rankImage;
        [SerializeField] private SpinnerTarget _spinnerTarget;

        public ProfileData ProfileData { get; private set; }
        /// <summary>
        /// Reports the last requested state, even if the animator was not updated at the time.
        /// </summary>
        public bool IsMaximized => _isMaximized;
        
        private bool _isMaximized;
        
        protected override void Awake()
        {
            base.Awake();
            if (_maximizeButton != null)
            {
                _maximizeButton.onClick.AddListener(OnMaximizeToggled);
            }
            if (_addFriendButton != null)
            {
                _addFriendButton.onClick.AddListener(OnAddFriendPressed);
            }
            if (_profileButton != null)
            {
                _profileButton.onClick.AddListener(OnProfilePressed);
            }
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_maximizeButton != null)
            {
                _maximizeButton.onClick.RemoveListener(OnMaximizeToggled);
            }
            if (_addFriendButton != null)
            {
                _addFriendButton.onClick.RemoveListener(OnAddFriendPressed);
            }
            if (_profileButton != null)
            {
                _profileButton.onClick.RemoveListener(OnProfilePressed);
            }
        }

        public void Populate(IBadgeAtlas badgeAtlas, IRankAtlas rankAtlas, ClanAtlas clanAtlas, ProfileData friendData, ClanData clan)
        {
            // friendData must not be null; it is stored first and then read for the rank fields.
            ProfileData = friendData;
            if (_rankImage != null)
            {
                // rankAtlas is used without a null check, so it must be supplied whenever
                // _rankImage is assigned.
                _rankImage.sprite = rankAtlas.GetSprite(friendData.LevelID);
            }
            if (_rankText != null)
            {
                _rankText.text =  friendData.LevelID.ToString();
            }

            // Both flags are always false here, so the nested display treats the entry as neither
            // the local player nor an existing friend.
            bool isLocalPlayer = false;
            bool isFriend = false;

            _friendUI?.Populate(badgeAtlas, clanAtlas, friendData, clan, isLocalPlayer, isFriend);
        }

        public void SetInteractable(bool interactable)
        {
            if (_addFriendButton != null)
            {
                _addFriendButton.interactable = interactable;
            }
        }

        public void SetMaximized(bool maximized)
        {
            _isMaximized = maximized;
            // When the entry is inactive or disabled, only the field changes. IsMaximized then
            // returns the new value, but the animator keeps its old one until SetMaximized is
            // called again while active.
            if (_animator != null && isActiveAndEnabled)
            {
                _animator.SetBool(OpenedParam, maximized);
            }
        }

        private void OnAddFriendPressed()
        {
            // Passing the entry itself lets one handler serve every pooled entry and read that
            // entry's ProfileData.
            AddFriendPressed?.Invoke(this);
        }
        
        private void OnMaximizeToggled()
        {
            MaximizeToggled?.Invoke(this);
        }
        
        private void OnProfilePressed()
        {
            ProfilePressed?.Invoke(this);
        }

        public UnityEngine.UI.SpinnerTarget AddFriendButtonSpinnerTarget => _spinnerTarget;
    }
}
