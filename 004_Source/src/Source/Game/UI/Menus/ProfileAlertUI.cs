/*
 * Profile alert badge that also lights when challenges are waiting to be collected, and refreshes
 * whenever a challenge is collected.
 */
using SYBEVAN.DependencyInjection;
using Source.Core.Caches;
using Source.Core.WebServices;
using Source.Game.UI.Menus.Challenges;

namespace Source.Game.UI.Menus
{
    public sealed class ProfileAlertUI : AutoRefreshingAlertUI
    {
        [Inject] private IPlayerCache PlayerCache { get; set; }
        [Inject] private IDataService DataService { get; set; }
        [Inject] private ChallengeCollectedSignal ChallengeCollectedSignal { get; set; }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Registers only once initialized; OnDisable unregisters whenever the signal exists.
            if (_isInitialized)
            {
                ChallengeCollectedSignal.Register(OnChallengeCompleted);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (ChallengeCollectedSignal != null)
            {
                ChallengeCollectedSignal.UnRegister(OnChallengeCompleted);
            }
        }

        /// <summary>
        /// Keeps the base alert sources and adds pending challenge collection, checked against the
        /// player cache and data service.
        /// </summary>
        protected override bool HasAnyAlerts() => base.HasAnyAlerts() || ChallengesView.HasChallengesToCollect(PlayerCache, DataService);

        private void OnChallengeCompleted(int challengeID)
        {
            RefreshAlert();
        }
    }
}
