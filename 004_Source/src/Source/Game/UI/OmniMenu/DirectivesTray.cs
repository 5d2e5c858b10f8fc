/*
 * Keeps a fixed set of directive entries in step with the player's assigned directives; entry i
 * shows the directive of difficulty i + 1. Populate reads through the view model and server time.
 * It runs on Initialize, on every enable, and on each tick while the tray is active. Entries call
 * CollectDirective and SkipDirective, which show the entry's spinner and pass the request to the
 * view model. On reply each one hides the spinner, shows a server error on failure and
 * repopulates. Awake gives each entry this tray so it can call back.
 */
using Source.Core.Caches;
using Source.Core.Util;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses;
using Source.Game.Atlases;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Tickers;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.OmniMenu
{
    /// <summary>
    /// The omni menu's directives: one entry per difficulty (1 to 3), kept up to date from the
    /// view model every tick while shown. Collect and skip go to the server through the view model;
    /// the entry's spinner runs until the reply, which refreshes the entries.
    /// </summary>
    public sealed class DirectivesTray : SYBEVANBehaviour, IInitialize, ITickable
    {
        [SerializeField]
        private DirectiveEntry[] _entries = new DirectiveEntry[0];

        [Inject]
        private IDirectivesTrayViewModel ViewModel { get; set; }

        [Inject]
        private ServerTime ServerTime { get; set; }

        [Inject]
        private Spinner Spinner { get; set; }

        [Inject]
        public BlockingMessage BlockingMessage { get; private set; }

        [Inject]
        public CustomColors CustomColors { get; private set; }

        [Inject]
        public DirectivesAtlas DirectivesAtlas { get; private set; }

        public bool CanSkipDirective => ViewModel != null && ViewModel.CanSkipDirective;

        public int TimeUntilNextSkip => ViewModel != null ? ViewModel.TimeUntilNextSkip : 0;

        protected override void Awake()
        {
            base.Awake();

            for (int i = 0; i < _entries.Length; i++)
            {
                // Every serialized slot must be filled, because Init is called on each entry
                // without a null check.
                _entries[i].Init(this);
            }
        }

        public void Initialize()
        {
            Populate();
        }

        private void OnEnable()
        {
            Populate();
        }

        public void Tick()
        {
            // The check skips the refresh while the tray is hidden or disabled.
            if (isActiveAndEnabled)
            {
                Populate();
            }
        }

        public void CollectDirective(int directiveID, DirectiveEntry entry)
        {
            if (ViewModel == null)
            {
                return;
            }

            // The spinner stays on until the reply arrives, whether the request succeeded or
            // failed.
            entry.SetCollectSpinner(Spinner, true);
            ViewModel.CollectDirective(directiveID, response =>
            {
                entry.SetCollectSpinner(Spinner, false);
                OnDirectivesResponse(response);
            });
        }

        public void SkipDirective(int directiveID, DirectiveEntry entry)
        {
            if (ViewModel == null)
            {
                return;
            }

            entry.SetSkipSpinner(Spinner, true);
            ViewModel.SkipDirective(directiveID, response =>
            {
                entry.SetSkipSpinner(Spinner, false);
                OnDirectivesResponse(response);
            });
        }

        private void OnDirectivesResponse(DirectiveResponse response)
        {
            if (!response.Success)
            {
                BlockingMessage?.DisplayServerError(response);
            }

            Populate();
        }

        private void Populate()
        {
            if (ViewModel == null || ServerTime == null)
            {
                return;
            }

            // Passes -1 to the entries while server time is not available.
            long serverTime = ServerTime.TryGetServerTime(out long now) ? now : -1;

            for (int i = 0; i < _entries.Length; i++)
            {
                // Difficulties start at 1, so slot 0 shows difficulty 1. When no directive has
                // that difficulty, the entry gets null for both the assigned record and its data.
                AssignedDirectiveData assigned = ViewModel.GetAssignedDirective(i + 1);
                SYBEVAN.WebServices.Data.DirectiveData data = assigned != null ? ViewModel.GetDirectiveData(assigned.ID) : null;
                _entries[i].UpdateEntry(assigned, data, serverTime);
            }
        }
    }
}
