/*
 * Runs the lobby map vote through signals. GetMaps fires a request; the candidate reply replaces
 * the candidate array and resets the vote; vote updates fill the counters. Buttons, names, images,
 * counts and selection marks are parallel arrays matched to candidates by index, and any of them
 * may be shorter than the others or hold nulls. Initialize registers the two listeners and one
 * click handler per button, and Dispose removes them through the stored delegates, so Dispose
 * pairs with a prior Initialize. A vote fires the chosen candidate's index and marks it locally.
 */
using System;
using NorviRio.Core;
using Source.Core.ArmajetClientService;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Lobby
{
    /// <summary>
    /// The lobby's map vote: asks the match server for the candidate maps, shows one button per
    /// candidate with its name, thumbnail and vote count, and sends the player's vote when one is
    /// pressed.
    /// </summary>
    public sealed class MapVoteView : SYBEVANBehaviour, IInitialize, IDisposable
    {
        [SerializeField]
        private Button[] _candidateButtons = new Button[0];

        [SerializeField]
        private TMP_Text[] _candidateNames = new TMP_Text[0];

        [SerializeField]
        private Image[] _candidateImages = new Image[0];

        [SerializeField]
        private TMP_Text[] _voteCounts = new TMP_Text[0];

        [SerializeField]
        private GameObject[] _selectedMarks = new GameObject[0];

        [Inject] private SendMapVoteCandidateRequestSignal SendMapVoteCandidateRequestSignal { get; set; }
        [Inject] private MapVoteCandidateResponseSignal MapVoteCandidateResponseSignal { get; set; }
        [Inject] private MapVotesUpdatedSignal MapVotesUpdatedSignal { get; set; }
        [Inject] private SendMapVoteSignal SendMapVoteSignal { get; set; }
        [Inject] private IDataService DataService { get; set; }
        [Inject] private MapThumbAtlas MapThumbAtlas { get; set; }

        private MapVoteCandidate[] _candidates = new MapVoteCandidate[0];
        /// <summary>
        /// Stored so that Dispose can remove the same delegate instances. A new lambda would not
        /// match the registered one.
        /// </summary>
        private UnityEngine.Events.UnityAction[] _onCandidatePressed = new UnityEngine.Events.UnityAction[0];

        /// <summary>
        /// The candidate the player voted for, or -1 before voting.
        /// </summary>
        public int VotedIndex { get; private set; } = -1;

        public MapVoteCandidate[] Candidates => _candidates;

        public void Initialize()
        {
            MapVoteCandidateResponseSignal?.Register(OnCandidatesReceived);
            MapVotesUpdatedSignal?.Register(OnVotesUpdated);

            _onCandidatePressed = new UnityEngine.Events.UnityAction[_candidateButtons.Length];
            for (int i = 0; i < _candidateButtons.Length; i++)
            {
                // Copied on each pass so that every handler votes for its own button's index.
                int index = i;
                _onCandidatePressed[i] = () => Vote(index);
                _candidateButtons[i]?.onClick.AddListener(_onCandidatePressed[i]);
            }

            ShowCandidates();
        }

        public void Dispose()
        {
            MapVoteCandidateResponseSignal?.UnRegister(OnCandidatesReceived);
            MapVotesUpdatedSignal?.UnRegister(OnVotesUpdated);

            // Bounded by both arrays, so Dispose stays within range even when the handler array is
            // still empty.
            for (int i = 0; i < _candidateButtons.Length && i < _onCandidatePressed.Length; i++)
            {
                _candidateButtons[i]?.onClick.RemoveListener(_onCandidatePressed[i]);
            }
        }

        /// <summary>
        /// Asks the match server for the maps to vote on; the answer fills the buttons.
        /// </summary>
        public void GetMaps()
        {
            SendMapVoteCandidateRequestSignal?.Fire();
        }

        /// <summary>
        /// Sends a vote for the candidate at the index; an index without a candidate is ignored.
        /// </summary>
        public void Vote(int index)
        {
            // Until candidates arrive the array is empty, so every press is ignored.
            if (index < 0 || index >= _candidates.Length)
            {
                return;
            }

            VotedIndex = index;
            SendMapVoteSignal?.Fire(index);
            ShowSelection();
        }

        private void OnCandidatesReceived(MapVoteCandidate[] candidates)
        {
            _candidates = candidates ?? new MapVoteCandidate[0];
            // A new candidate list makes any earlier vote index meaningless, so the vote is
            // cleared.
            VotedIndex = -1;
            ShowCandidates();
        }

        private void OnVotesUpdated(int[] votes)
        {
            for (int i = 0; i < _voteCounts.Length; i++)
            {
                if (_voteCounts[i] != null)
                {
                    // A missing or short votes array shows "0". With votes {3, 1} and three
                    // counters, the third counter reads "0".
                    _voteCounts[i].text = votes != null && i < votes.Length ? votes[i].ToString() : "0";
                }
            }
        }

        private void ShowCandidates()
        {
            for (int i = 0; i < _candidateButtons.Length; i++)
            {
                // Buttons beyond the candidate count are hidden. Candidates beyond the button
                // count are never shown.
                bool hasCandidate = i < _candidates.Length;

                if (_candidateButtons[i] != null)
                {
                    _candidateButtons[i].gameObject.SetActive(hasCandidate);
                }

                if (!hasCandidate)
                {
                    continue;
                }

                // A map ID unknown to the static data leaves the name blank and keeps the previous
                // sprite.
                Map map = DataService != null ? DataService.GetMap(_candidates[i].MapID) : null;

                if (i < _candidateNames.Length && _candidateNames[i] != null)
                {
                    _candidateNames[i].text = map != null ? map.Name : string.Empty;
                }

                if (i < _candidateImages.Length && _candidateImages[i] != null && map != null && MapThumbAtlas != null)
                {
                    _candidateImages[i].sprite = MapThumbAtlas.GetSprite(map.Asset);
                }
            }

            // Passing null shows 0 on every counter until the next vote update arrives.
            OnVotesUpdated(null);
            ShowSelection();
        }

        private void ShowSelection()
        {
            for (int i = 0; i < _selectedMarks.Length; i++)
            {
                if (_selectedMarks[i] != null)
                {
                    // While VotedIndex is -1, no mark is shown.
                    _selectedMarks[i].SetActive(i == VotedIndex);
                }
            }
        }
    }
}
