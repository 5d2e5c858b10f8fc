/*
 * A pooled leaderboard row that shows one player's place, level, name and valor, colours itself by
 * place, and raises its three button clicks as events carrying the row. The owner fills it with
 * Populate, updates presence with SetOnline, and expands or collapses it with SetMaximized, which
 * drives the Animator's "Opened" bool. Release clears IsMaximized, and OnEnable pushes the
 * collapsed state to the animator so that a reused row starts closed.
 */
using Source.Core.WebServices.Data;
using UnityEngine;
using UnityEngine.UI;
using SYBEVAN.DependencyInjection.Factories;
using Source.Core.Util;
using Source.Game.Atlases;
using TMPro;

namespace Source.Game.UI.Menus.Leaderboard
{
    public sealed class LeaderboardPlayerEntry : MonoPoolable
    {

        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private TMP_Text _leaderboardPlaceText;
        [SerializeField]
        private FriendUI _friendUI;
        [SerializeField]
        private Transform _placeUp;
        [SerializeField]
        private Transform _placeDown;
        [SerializeField]
        private Transform _placeEqual;
        [SerializeField]
        private TMP_Text _placeUpText;
        [SerializeField]
        private TMP_Text _placeDownText;
        [SerializeField]
        private TMP_Text _rankText;
        [SerializeField]
        private Image _rankIcon;
        [SerializeField]
        private TMP_Text _nameText;
        [SerializeField]
        private TMP_Text _valorText;
        [SerializeField]
        private PressedButton _maximizeButton;
        [SerializeField]
        private PressedButton _profileButton;
        [SerializeField]
        private PressedButton _clanButton;
        [SerializeField]
        private SpinnerTarget _profileSpinnerTarget;
        [SerializeField]
        private SpinnerTarget _clanSpinnerTarget;
        [SerializeField]
        private Image _backgroundImage;
        [SerializeField]
        private Image[] _gradients;
        [SerializeField]
        private CustomColors _customColors;
        
        /// <summary>
        /// Handlers receive the row itself, so they can read its Profile and Clan.
        /// </summary>
        public delegate void PlayerButtonPressed(LeaderboardPlayerEntry entry);
        public event PlayerButtonPressed MaximizeToggled;
        public event PlayerButtonPressed ProfilePressed;
        public event PlayerButtonPressed ClanPressed;

        public ProfileData Profile { get; set; }
        public ClanData Clan { get; set; }

        public SpinnerTarget ProfileSpinnerTarget
        {
            get { return _profileSpinnerTarget; }
        }

        public SpinnerTarget ClanSpinnerTarget
        {
            get { return _clanSpinnerTarget; }
        }

        public bool IsMaximized { get; set; }

        /// <summary>
        /// Listeners are added once here and removed in OnDestroy, not on each pool cycle, so a
        /// pooled row keeps its button wiring between uses.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (_maximizeButton != null)
            {
                _maximizeButton.onClick.AddListener(OnMaximizeToggled);
            }

            if (_profileButton != null)
            {
                _profileButton.onClick.AddListener(OnProfilePressed);
            }

            if (_clanButton != null)
            {
                _clanButton.onClick.AddListener(OnClanPressed);
            }
        }

        private void OnEnable()
        {
            // Whenever the row is enabled while not maximized, the animator is set to closed.
            if (IsMaximized == false && isActiveAndEnabled && _animator != null)
            {
                _animator.SetBool(OpenedParam, false);
            }
        }
        
        public override void Release()
        {
            base.Release();
            // Only the flag is cleared here; the animator follows in OnEnable or in the next
            // SetMaximized.
            IsMaximized = false;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            if (_maximizeButton != null)
            {
                _maximizeButton.onClick.RemoveListener(OnMaximizeToggled);
            }

            if (_profileButton != null)
            {
                _profileButton.onClick.RemoveListener(OnProfilePressed);
            }

            if (_clanButton != null)
            {
                _clanButton.onClick.RemoveListener(OnClanPressed);
            }
        }

        public void Populate(IBadgeAtlas badgeAtlas, ClanAtlas clanAtlas, IRankAtlas rankAtlas, ProfileData userProfile, ClanData clan, int ranking,
            bool isLocalUser, bool isOnline, bool isInGame)
        {
            // These are stored even when null, and the button events expose whatever was stored
            // last.
            Profile = userProfile;
            Clan = clan;

            // With a null profile, the texts keep their values from earlier use, and only the rank
            // colouring below is applied.
            if (userProfile != null)
            {
                if (_leaderboardPlaceText != null)
                {
                    _leaderboardPlaceText.text = ranking.ToString();
                }

                // All three place-change markers are hidden here, and nothing in this class turns
                // them back on.
                if (_placeUp != null)
                {
                    _placeUp.gameObject.SetActive(false);
                }

                if (_placeDown != null)
                {
                    _placeDown.gameObject.SetActive(false);
                }

                if (_placeEqual != null)
                {
                    _placeEqual.gameObject.SetActive(false);
                }

                if (_rankText != null)
                {
                    _rankText.text = userProfile.LevelID.ToString();
                }

                if (_rankIcon != null)
                {
                    _rankIcon.sprite = rankAtlas.GetSprite(userProfile.LevelID);
                }

                if (_friendUI != null)
                {
                    _friendUI.Populate(badgeAtlas, clanAtlas, userProfile, clan, isOnline, isInGame);
                }

                if (_nameText != null && _customColors != null)
                {
                    _nameText.color = isLocalUser ? _customColors.LeaderboardHighlightColor : Color.white;
                }

                if (_valorText != null)
                {
                    _valorText.text = userProfile.Valor.ToString();
                }

                if (_clanButton != null)
                {
                    // The clan button can be clicked only when a clan was passed in.
                    _clanButton.interactable = clan != null;
                }
            }

            if (_customColors != null)
            {
                // Places 1 to 3 get the gold, silver and bronze colours with gradients shown; any
                // other place gets the unexpanded colour with gradients hidden. For example,
                // ranking 4 turns the gradients off.
                if (ranking == 1)
                {
                    SetRankColor(_customColors.LeaderboardGoldColor, true);
                }
                else if (ranking == 2)
                {
                    SetRankColor(_customColors.LeaderboardSilverColor, true);
                }
                else if (ranking == 3)
                {
                    SetRankColor(_customColors.LeaderboardBronzeColor, true);
                }
                else
                {
                    SetRankColor(_customColors.LeaderboardUnexpandedColor, false);
                }
            }
        }

        public void SetOnline(bool isOnline, bool isInGame)
        {
            if (_friendUI != null)
            {
                _friendUI.SetOnline(isOnline, isInGame);
            }
        }

        public void SetMaximized(bool maximized)
        {
            IsMaximized = maximized;
            // The flag always changes, but the animator is updated only while the row is active
            // and enabled.
            if (isActiveAndEnabled && _animator != null)
            {
                _animator.SetBool(OpenedParam, maximized);
            }
        }

        private void SetRankColor(Color color, bool enableGradients)
        {
            // The background keeps its own alpha, and only the hue changes. For example, a colour
            // of (1, 0.8, 0, 1) on a background with alpha 0.5 gives (1, 0.8, 0, 0.5).
            Color output = new Color(color.r, color.g, color.b, _backgroundImage != null ? _backgroundImage.color.a : color.a);

            if (_backgroundImage != null)
            {
                _backgroundImage.color = output;
            }

            for (int i = 0; i < _gradients.Length; ++i)
            {
                _gradients[i].gameObject.SetActive(enableGradients);
                if (enableGradients == true)
                {
                    // Each gradient likewise keeps its own alpha, and only the RGB values come
                    // from the rank colour.
                    output = new Color(color.r, color.g, color.b, _gradients[i].color.a);
                    _gradients[i].color = output;
                }
            }
        }

        private void OnMaximizeToggled()
        {
            if (MaximizeToggled != null)
            {
                MaximizeToggled(this);
            }
        }

        private void OnProfilePressed()
        {
            if (ProfilePressed != null)
            {
                ProfilePressed(this);
            }
        }

        private void OnClanPressed()
        {
            if (ClanPressed != null)
            {
                ClanPressed(this);
            }
        }
        
        /// <summary>
        /// The parameter hash is computed once and shared by all rows.
        /// </summary>
        private static readonly int OpenedParam = Animator.StringToHash("Opened");
    }
}
