/*
 * Shows how many of the player's challenges have an uncollected level and collects all of them
 * with one button press. CountChallengesToCollect holds the rule, which HasChallengesToCollect and
 * Refresh use and OnCollectPressed repeats inline: a challenge counts when its current level is
 * above its last collected level and the static data knows its ID. Initialize must run before the
 * button responds. Each screen entry calls Refresh, and so does each collect reply, so the summary
 * and the button follow the player cache as rewards come in.
 */
using Source.Core.Caches;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using SYBEVAN.DependencyInjection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Challenges
{
    /// <summary>
    /// The challenges screen: shows how many challenge levels wait to be collected and collects
    /// their rewards. A challenge has a reward to collect once its current level is past the last
    /// level collected.
    /// </summary>
    public sealed class ChallengesView : MenuView
    {
        private const string NothingToCollectText = "Complete challenges to earn rewards.";
        private const string ToCollectFormat = "{0} challenge rewards ready to collect!";

        [SerializeField]
        private TMP_Text _summaryText;

        [SerializeField]
        private Button _collectButton;

        [Inject] private IPlayerCache PlayerCache { get; set; }
        [Inject] private IDataService DataService { get; set; }
        [Inject] private IClientAPIService ApiService { get; set; }
        [Inject] private ChallengeCollectedSignal ChallengeCollectedSignal { get; set; }

        /// <summary>
        /// Whether any challenge of the player, known to the static data, has a level whose reward
        /// is not collected yet.
        /// </summary>
        public static bool HasChallengesToCollect(IPlayerCache playerCache, IDataService dataService)
        {
            return CountChallengesToCollect(playerCache, dataService) > 0;
        }

        /// <summary>
        /// A null anywhere in the cache chain, or a missing data service, gives 0 instead of
        /// throwing, and null entries are skipped. For example, challenges at (current 3, collected
        /// 1) and (current 2, collected 2) count 1, since only the first is past its last collected
        /// level.
        /// </summary>
        private static int CountChallengesToCollect(IPlayerCache playerCache, IDataService dataService)
        {
            UserChallengeData[] challenges = playerCache?.UserData?.Challenges;
            if (challenges == null || dataService == null)
            {
                return 0;
            }

            int count = 0;
            for (int i = 0; i < challenges.Length; i++)
            {
                UserChallengeData challenge = challenges[i];
                if (challenge != null && challenge.CurrentLevel > challenge.LastLevelCollected && dataService.GetChallenge(challenge.ID) != null)
                {
                    count++;
                }
            }

            return count;
        }

        public override void Initialize()
        {
            base.Initialize();

            _collectButton?.onClick.AddListener(OnCollectPressed);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _collectButton?.onClick.RemoveListener(OnCollectPressed);
        }

        protected override void OnMenuTransitionIn(object menuContext)
        {
            base.OnMenuTransitionIn(menuContext);

            Refresh();
        }

        private void Refresh()
        {
            int toCollect = CountChallengesToCollect(PlayerCache, DataService);

            if (_summaryText != null)
            {
                // With 2 to collect the text reads "2 challenge rewards ready to collect!". At 0
                // the fixed text shows and the button below becomes non-interactable.
                _summaryText.text = toCollect > 0 ? string.Format(ToCollectFormat, toCollect) : NothingToCollectText;
            }

            if (_collectButton != null)
            {
                _collectButton.interactable = toCollect > 0;
            }
        }

        private void OnCollectPressed()
        {
            UserChallengeData[] challenges = PlayerCache?.UserData?.Challenges;
            if (challenges == null || ApiService == null)
            {
                return;
            }

            // One request goes out for each eligible challenge, all at once. Replies can come back
            // in any order, and each one recounts from the cache.
            for (int i = 0; i < challenges.Length; i++)
            {
                UserChallengeData challenge = challenges[i];
                if (challenge != null && challenge.CurrentLevel > challenge.LastLevelCollected && DataService.GetChallenge(challenge.ID) != null)
                {
                    // Held in a local so that each reply fires the signal with its own challenge's
                    // ID.
                    int challengeID = challenge.ID;
                    ApiService.CollectChallenge(challengeID, response =>
                    {
                        if (response.Success)
                        {
                            // Only a successful reply applies the inventory updates and announces
                            // the collection. A failed reply still refreshes the screen.
                            PlayerCache.ProcessInventoryUpdates(response.InventoryUpdates);
                            ChallengeCollectedSignal?.Fire(challengeID);
                        }

                        Refresh();
                    });
                }
            }
        }
    }
}
