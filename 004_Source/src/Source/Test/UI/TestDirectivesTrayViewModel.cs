/*
 * Serves the directives tray view model's state from inspector fields. GetAssignedDirective
 * searches the serialized directive array by difficulty and returns a new AssignedDirectiveData
 * copied from the first match. The skip flags and timer come straight from the inspector.
 * Directive definitions are looked up by ID through the injected data service, and the refresh,
 * collect and skip calls are handed unchanged to the injected API service.
 */
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses;
using Source.Game.UI.OmniMenu;
using UnityEngine;

namespace Source.Test.UI
{
    /// <summary>
    /// Serves the assigned directives and skip state from inspector fields; directive data comes
    /// from the data service and the refresh, collect and skip calls still go to the API.
    /// </summary>
    public sealed class TestDirectivesTrayViewModel : SYBEVANBehaviour, IDirectivesTrayViewModel
    {
        /// <summary>
        /// Serialized mirror of the AssignedDirectiveData fields that GetAssignedDirective copies.
        /// </summary>
        [System.Serializable]
        private sealed class TestDirective
        {
            [SerializeField] public int ID;
            [SerializeField] public int Difficulty;
            [SerializeField] public int ProgressAmount;
            [SerializeField] public bool IsActive;
            [SerializeField] public bool IsComplete;
            [SerializeField] public bool IsCollected;
        }

        [SerializeField] private bool _isActionable;
        [SerializeField] private bool _canSkipDirective;
        /// <summary>
        /// Returned as entered; this class never counts it down.
        /// </summary>
        [SerializeField] private int _timeUntilNextSkip;
        /// <summary>
        /// May be null or contain null entries; the search skips both.
        /// </summary>
        [SerializeField] private TestDirective[] _directives;

        // DI
        private IClientAPIService _api;
        private IDataService _dataService;

        /// <summary>
        /// Setter-only injection points; the methods below use the stored fields.
        /// </summary>
        [Inject]
        private IClientAPIService API
        {
            set => _api = value;
        }

        [Inject]
        private IDataService DataService
        {
            set => _dataService = value;
        }

        public bool IsActionable => _isActionable;
        public bool CanSkipDirective => _canSkipDirective;
        public int TimeUntilNextSkip => _timeUntilNextSkip;

        /// <summary>
        /// Builds a new directive from the first inspector entry of the difficulty; null when none
        /// has it.
        /// </summary>
        public AssignedDirectiveData GetAssignedDirective(int difficulty)
        {
            if (_directives != null)
            {
                for (int i = 0; i < _directives.Length; i++)
                {
                    TestDirective directive = _directives[i];
                    // The key is difficulty, not ID. When several entries share a difficulty, only
                    // the first is ever served.
                    if (directive != null && directive.Difficulty == difficulty)
                    {
                        // A new object on each call; changes to it do not change the inspector
                        // data.
                        return new AssignedDirectiveData
                        {
                            ID = directive.ID,
                            Difficulty = directive.Difficulty,
                            ProgressAmount = directive.ProgressAmount,
                            IsActive = directive.IsActive,
                            IsComplete = directive.IsComplete,
                            IsCollected = directive.IsCollected
                        };
                    }
                }
            }

            return null;
        }

        public SYBEVAN.WebServices.Data.DirectiveData GetDirectiveData(int directiveID)
        {
            // Looked up by the directive's ID, not by difficulty.
            return _dataService.GetDirectiveData(directiveID);
        }

        public void RefreshDirectives(ResponseHandler<DirectiveResponse> onResponse)
        {
            // Forwarded unchanged; the response arrives through the handler.
            _api.RefreshDirectives(onResponse);
        }

        public void CollectDirective(int directiveID, ResponseHandler<DirectiveResponse> onResponse)
        {
            _api.CollectDirective(directiveID, onResponse);
        }

        public void SkipDirective(int directiveID, ResponseHandler<DirectiveResponse> onResponse)
        {
            _api.SkipDirective(directiveID, onResponse);
        }
    }
}
