/*
 * Fills the season results screen each time it transitions in. The previous winners come from the
 * leaderboard context's cached season data, and the name, ranking, valor and rewards come from the
 * season context's last-season payload. Each reward is instantiated from a badge or gold prefab
 * under _rewardsContent and tracked in _rewardEntries. OnMenuTransitionOut destroys and forgets
 * those objects, so the next showing starts empty. Dependencies arrive through injected setter
 * properties and are dropped in OnDestroy, and the continue button pops the screen through
 * RequestActiveMenuSignal.
 */
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses.User;
using Source.Game.Atlases;
using Source.Game.UI.Menus.Badges;
using Source.Game.UI.Menus.Leaderboard;
using SYBEVAN.DependencyInjection;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Source.Game.UI.Menus.SeasonStart
{
    public sealed class SeasonResultsView : MenuView
    {
        private ILeaderboardContext _leaderboardContext;
        private ISeasonContext _seasonContext;
        private IBadgeAtlas _badgeAtlas;

        /// <summary>
        /// Reward objects created by Populate for the current showing. The list is created in Awake
        /// and emptied on transition out.
        /// </summary>
        private List<GameObject> _rewardEntries;

        [Header("Prefabs")]
        [SerializeField]
        private SeasonBadgeReward _badgePrefab;

        [SerializeField]
        private SeasonGoldReward _goldPrefab;

        [Header("References")]
        [SerializeField]
        private TMP_Text _seasonDateText;

        [SerializeField]
        private TMP_Text _placementText;

        [SerializeField]
        private TMP_Text _valorText;

        [SerializeField]
        private SeasonTopEntry[] _topEntries;

        [SerializeField]
        private GameObject _noRewardText;

        [SerializeField]
        private Transform _rewardsContent;

        [SerializeField]
        private PressedButton _continueButton;

        /// <summary>
        /// The injected setters only store the value in a field, and the rest of the view reads the
        /// fields.
        /// </summary>
        [Inject]
        private ILeaderboardContext LeaderboardContext
        {
            set { _leaderboardContext = value; }
        }

        [Inject]
        private ISeasonContext SeasonContext
        {
            set { _seasonContext = value; }
        }

        [Inject]
        private IBadgeAtlas BadgeAtlas
        {
            set { _badgeAtlas = value; }
        }

        /// <summary>
        /// Used only to look up a Badge by reward ID when a badge reward is built.
        /// </summary>
        [Inject]
        private Source.Core.WebServices.IDataService DataService
        {
            get;
            set;
        }

        protected override void Awake()
        {
            base.Awake();

            _rewardEntries = new List<GameObject>();

            if(_continueButton != null)
            {
                // The same listener is removed in OnDestroy.
                _continueButton.onClick.AddListener(OnContinuePressed);
            }
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void OnMenuTransitionIn(object menuContext)
        {
            // Population needs both contexts and a cached leaderboard. Without them nothing is
            // filled in and only an error is logged.
            if(_leaderboardContext != null &&
                _seasonContext != null &&
                _leaderboardContext.CachedLeaderboardData != null)
            {
                Populate(_leaderboardContext.CachedLeaderboardData.SeasonData, _seasonContext.LastSeasonData);
            }
            else
            {
                LogError("Season Results View was started without the proper contexts: {0} {1}", _leaderboardContext, _seasonContext);
            }
        }

        protected override void OnMenuTransitionOut()
        {
            // Destroying the reward objects here keeps repeated showings from piling up entries
            // under _rewardsContent.
            for(int i = 0; i < _rewardEntries.Count; i++)
            {
                Destroy(_rewardEntries[i]);
            }

            _rewardEntries.Clear();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_continueButton != null)
            {
                _continueButton.onClick.RemoveListener(OnContinuePressed);
            }

            _leaderboardContext = null;
            _badgeAtlas = null;
            DataService = null;
        }

        private void Populate(SeasonData currentSeason, PendingRewardPayload lastSeason)
        {
            // Previous winners fill the top slots in order, and slots left over are hidden. For
            // example, with 3 slots and 2 winners top is 2, so slots 0 and 1 are shown and
            // populated and slot 2 is hidden.
            if(_topEntries != null && currentSeason.PreviousWinners != null)
            {
                int top = Mathf.Min(_topEntries.Length, currentSeason.PreviousWinners.Length);
                for (int i = 0; i < top; i++)
                {
                    _topEntries[i].gameObject.SetActive(true);
                    _topEntries[i].Populate(currentSeason.PreviousWinners[i]);
                }

                for (int i = top; i < _topEntries.Length; i++)
                {
                    _topEntries[i].gameObject.SetActive(false);
                }
            }
            else
            {
                LogError("Previous winners are null!");
            }
            
            if (_seasonDateText != null)
            {
                _seasonDateText.text = lastSeason.SeasonName;
            }

            if (_placementText != null)
            {
                _placementText.text = lastSeason.Ranking;
            }

            if (_valorText != null)
            {
                _valorText.text = lastSeason.Valor.ToString();
            }

            if (lastSeason.Rewards != null)
            {
                int rewards = lastSeason.Rewards.Length;

                // Reward.Type picks the prefab. "badge" and "gold" entries are built, and any
                // other type logs an error and adds nothing.
                for (int i = 0; i < rewards; i++)
                {
                    Reward reward = lastSeason.Rewards[i];

                    switch (reward.Type)
                    {
                        case "badge":
                            if (_badgePrefab != null)
                            {
                                // The new object is added to _rewardEntries before Populate runs,
                                // so it is destroyed on transition out even when its Populate only
                                // logs an error.
                                SeasonBadgeReward badgeReward = Instantiate(_badgePrefab, _rewardsContent);
                                Badge badge = DataService.GetBadge(reward.ID);
                                _rewardEntries.Add(badgeReward.gameObject);
                                badgeReward.Populate(_badgeAtlas, badge);

                            }
                            break;
                        case "gold":
                            if (_goldPrefab != null)
                            {
                                SeasonGoldReward gold = Instantiate(_goldPrefab, _rewardsContent);
                                _rewardEntries.Add(gold.gameObject);
                                gold.Populate(reward.Amount);
                            }
                            break;
                        default:
                            LogError("Unsupported reward type:" + reward.Type);
                            break;
                    }
                }

                if(_noRewardText != null)
                {
                    // Shown only when the payload holds zero rewards.
                    _noRewardText.SetActive(rewards == 0);
                }
            }
            else
            {
                LogError("Last season rewards are null!");
            }
        }

        private void OnContinuePressed()
        {
            // Pops this screen and passes ScreenId.SeasonStart as the target.
            RequestActiveMenuSignal?.Fire(ScreenTransitionType.Pop, ScreenId.SeasonStart);
        }
    }
}
