/*
 * Slides a news panel in and out from a toggle button, shows a notification badge until the
 * current news version has been opened, and sends four link buttons to external pages. Initialize
 * wires the button listeners, hides the closer object and compares the version stored in
 * PlayerPrefs with _newsVersion to set the badge. Display is the one place that changes the open
 * state, animator flag, badge, sounds, button transition and closer object. The news button, a
 * press on the closer object and a navigation toggle all go back through OnNewsPressed, so every
 * open or close ends in Display.
 */
using Source.Core.Audio;
using Source.Game.UI;
using Source.Game.UI.Menus;
using Source.Game.UI.Signals;
using Source.Game;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Source.Game.Home
{
    public sealed class NewsFeedView : SYBEVAN.SYBEVANBehaviour, SYBEVAN.DependencyInjection.IInitialize, IPointerDownHandler, IDisplayable
    {
        private const string RedditURL = "https://reddit.com/r/examplegame";
        private const string TwitterURL = "https://twitter.com/examplegame";
        private const string DiscordURL = "https://discord.gg/examplegame";
        private const string FacebookURL = "https://facebook.com/examplegame";
        /// <summary>
        /// PlayerPrefs key that holds the news version the player last opened.
        /// </summary>
        public const string NewsFeedSeenParam = "NewsFeed";

        [SerializeField]
        private int _newsVersion = 2;

        [SerializeField]
        private PressedButton _newsButton;
        
        [SerializeField]
        private Animator _slideAnimator;

        [SerializeField]
        private AudioEvent _newsOpenAudioEvent;

        [SerializeField]
        private AudioEvent _newsCloseAudioEvent;

        [SerializeField] 
        private AudioEvent _selectAudioEvent;

        [SerializeField]
        private Button _redditButton;

        [SerializeField]
        private Button _twitterButton;

        [SerializeField]
        private Button _discordButton;

        [SerializeField]
        private Button _facebookButton;

        /// <summary>
        /// Active only while the panel is open; a pointer press that lands on it closes the panel.
        /// </summary>
        [SerializeField]
        private GameObject _rectCloser;

        [SerializeField] 
        private GameObject _notificationIcon;

        [SerializeField]
        private ScrollRect _scrollRect;

        /// <summary>
        /// Tracks the slide state; Display keeps it in step with the animator and Visible reports
        /// it.
        /// </summary>
        private bool _open = false;

        /// <summary>
        /// Hashed once, so SetBool does not convert the string on every call.
        /// </summary>
        private static readonly int ShowParam = Animator.StringToHash("Show");
        
        [SYBEVAN.DependencyInjection.InjectAttribute] private IAudioService AudioService {get;set;}
        [SYBEVAN.DependencyInjection.InjectAttribute] private NavigationToggleSignal NavigationToggleSignal {get;set;}
        
        public bool Visible => _open;

        public void Initialize()
        {
            if (_newsButton != null)
            {
                _newsButton.onClick.AddListener(OnNewsPressed);
            }
            else
            {
               // Only the news button is reported; a missing link button is skipped silently and
               // its link stays unreachable.
               LogError($"{nameof(_newsButton)} is null!");
            }

            if (_redditButton != null)
            {
                _redditButton.onClick.AddListener(OnRedditPressed);
            }

            if (_twitterButton != null)
            {
                _twitterButton.onClick.AddListener(OnTwitterPressed);
            }

            if (_discordButton != null)
            {
                _discordButton.onClick.AddListener(OnDiscordPressed);
            }

            if (_facebookButton != null)
            {
                _facebookButton.onClick.AddListener(OnFacebookPressed);
            }

            // _rectCloser and _notificationIcon are used without null checks, so both must be
            // assigned before Initialize runs.
            _rectCloser.SetActive(false);
            
            // Defaults to 0 when nothing is stored. The test is equality, so any stored value
            // other than _newsVersion, higher or lower, shows the badge.
            bool isOld = PlayerPrefs.GetInt(NewsFeedSeenParam, 0) == _newsVersion;   
            _notificationIcon.SetActive(isOld == false);
            // The null-conditional call lets the view run without a navigation signal; it then
            // just never auto-closes.
            NavigationToggleSignal?.Register(OnNavigationButtonPressed);
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            if (_newsButton != null)
            {
                _newsButton.onClick.RemoveListener(OnNewsPressed);
            }
            
            NavigationToggleSignal?.UnRegister(OnNavigationButtonPressed);
        }
        
        private void OnNewsPressed()
        {
            // Flips the state and hands it to Display, which applies every side effect.
            _open = !_open;
            Display(_open);
        }
        
        private void OnRedditPressed()
        {
            Application.OpenURL(RedditURL);
            // The select sound plays after the URL request has been issued.
            AudioService.Play(_selectAudioEvent);
        }
        
        private void OnTwitterPressed()
        {
            Application.OpenURL(TwitterURL);
            AudioService.Play(_selectAudioEvent);
        }
        
        private void OnDiscordPressed()
        {
            Application.OpenURL(DiscordURL);
            AudioService.Play(_selectAudioEvent);
        }
        
        private void OnFacebookPressed()
        {
            Application.OpenURL(FacebookURL);
            AudioService.Play(_selectAudioEvent);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // pointerEnter is the object under the pointer. Only a press directly on the closer
            // object while open counts, not presses on the panel's own contents.
            if (_open && eventData.pointerEnter == _rectCloser)
            {
                OnNewsPressed();
            }
        }

        private void OnNavigationButtonPressed(bool toggledOn)
        {
            // toggledOn is ignored: any navigation press closes an open feed, and nothing happens
            // when it is already closed.
            if (_open)
            {
                OnNewsPressed();
            }
        }

        public void Display(bool show = true)
        {
            // Sets _open directly rather than toggling it, so outside IDisplayable callers and
            // OnNewsPressed cannot drift out of sync.
            _open = show;
            _slideAnimator.SetBool(ShowParam, show);
            
            if (show)
            {
                // Save writes to disk straight away, so the seen version persists even if the app
                // does not exit normally.
                PlayerPrefs.SetInt(NewsFeedSeenParam, _newsVersion);
                PlayerPrefs.Save();
                _notificationIcon.SetActive(false);
                AudioService.Play(_newsOpenAudioEvent);
                // Turns off the button's transition while the panel is open; closing restores
                // Animation.
                _newsButton.transition = Selectable.Transition.None;
                _rectCloser.SetActive(true);
                // 1 is the top of the scroll range, so each opening starts at the first item.
                _scrollRect.verticalNormalizedPosition = 1f;
            }
            else
            {
                AudioService.Play(_newsCloseAudioEvent);
                _newsButton.transition = Selectable.Transition.Animation;
                // Clears the UI selection so the news button does not stay highlighted after
                // closing.
                EventSystem.current.SetSelectedGameObject(null);
                _rectCloser.SetActive(false);
            }
        }
    }
}
