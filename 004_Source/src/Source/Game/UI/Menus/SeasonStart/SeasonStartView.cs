/*
 * Shows the start of a new season. On transition in it keeps the leaderboard context's cached data
 * and fills the name, snippet, description and countdown clock from its SeasonData. As an
 * ITickable it updates the countdown from server time on each Tick while the component is active
 * and enabled. The continue button pops back with ScreenId.Back.
 */
using Source.Core.Caches;
using Source.Core.WebServices.Responses.User;
using Source.Game.UI.Menus.Leaderboard;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Tickers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Source.Game.UI.Menus.SeasonStart
{
    public sealed class SeasonStartView : MenuView, ITickable
    {
        private ILeaderboardContext _leaderboardContext;
        /// <summary>
        /// Set on transition in, and Tick drives the clock only after this is non-null.
        /// </summary>
        private LeaderboardContextData _leaderboardData;
        private ServerTime _serverTime;

        [SerializeField]
        private TMP_Text _seasonDateText;

        [SerializeField]
        private TMP_Text _titleText;

        [SerializeField]
        private TMP_Text _descriptionText;

        [SerializeField]
        private SeasonCountdownClock _countdownClock;

        [SerializeField]
        private PressedButton _continueButton;

        [Inject]
        private ILeaderboardContext LeaderboardContext
        {
            set { _leaderboardContext = value; }
        }

        [Inject]
        private ServerTime ServerTime
        {
            set { _serverTime = value; }
        }

        protected override void Awake()
        {
            base.Awake();

            if(_continueButton != null)
            {
                _continueButton.onClick.AddListener(OnContinuePressed);
            }
        }

        protected override void OnMenuTransitionIn(object menuContext)
        {
            if(_leaderboardContext != null)
            {
                _leaderboardData = _leaderboardContext.CachedLeaderboardData;
                if(_leaderboardData != null)
                {
                    Populate(_leaderboardData.SeasonData);
                }
                else
                {
                    LogError("Season start requires a cached leaderboard to display correctly");
                }
            }
        }
 
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_continueButton != null)
            {
                _continueButton.onClick.RemoveListener(OnContinuePressed);
            }

            _leaderboardContext = null;
            _serverTime = null;
        }

        public void Tick()
        {
            if(isActiveAndEnabled)
            {
                // Server time is queried on every active tick. When no time is available the clock
                // is updated with 0 instead.
                bool gotTime = _serverTime.TryGetServerTime(out long serverTime);

                if (_leaderboardData != null && _countdownClock != null)
                {
                    if(gotTime)
                    {
                        _countdownClock.UpdateClock(serverTime);
                    }
                    else
                    {
                        _countdownClock.UpdateClock(0);
                    }
                }
            }
        }

        private void Populate(SeasonData seasonData)
        {
            if (_seasonDateText != null)
            {
                _seasonDateText.text = seasonData.Name;
            }

            if (_titleText != null)
            {
                _titleText.text = seasonData.Snippet;
            }

            if (_descriptionText != null)
            {
                // The pattern is a literal double backslash followed by n, and it is replaced by a
                // single backslash followed by n.
                _descriptionText.text = seasonData.Description.Replace("\\\\n", "\\n");
            }

            if(_countdownClock != null)
            {
                // The clock gets the whole SeasonData here, and Tick later feeds it only the
                // current time.
                _countdownClock.Populate(seasonData);
            }
        }

        private void OnContinuePressed()
        {
            // Pops with ScreenId.Back, whereas the results screen names ScreenId.SeasonStart.
            RequestActiveMenuSignal?.Fire(ScreenTransitionType.Pop, ScreenId.Back);
        }
    }
}
