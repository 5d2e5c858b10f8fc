/*
 * Builds up to three map-and-mode candidates from a playlist and tallies one vote per player to
 * pick a winner. CreateVoteChoices must run first, because it fills the candidate list and
 * allocates the tally array that GetVotes and SelectHighestVote read. The first candidate comes
 * from the mode just played. Further candidates come from shuffled passes over the playlist's
 * modes, at most one per mode per pass. Each is drawn at random and removed from the pool, so no
 * map-mode pair appears twice.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Source.Core.WebServices.Data;

namespace NorviRio.Core {
    public sealed class MapVotingController {
        public const int MAX_VOTE_CANDIDATES = 3;

        private NorviRioCore _gameInstance;
        private Playlist _playlist;
        private GameMode _lastMode;
        private List<MapVoteCandidate> _voteChoices;
        private Dictionary<int, int> _playerVotes;
        private int[] _tempVotes;

        public MapVotingController(
            NorviRioCore gameInstance,
            Playlist playlist,
            GameMode mode,
            Map map) {
            _gameInstance = gameInstance;
            _playlist = playlist;
            _lastMode = mode;
            _voteChoices = new List<MapVoteCandidate>();
            _playerVotes = new Dictionary<int, int>();
        }

        public List<MapVoteCandidate> VoteChoices { get { return _voteChoices; } }

        public MapVoteCandidate SelectHighestVote() {
            var votes = GetVotes();

            int highestVote = 0;
            int highestVoteIndex = 0;

            // The strict comparison keeps the lowest index on ties, and with no votes at all,
            // index 0 (the last mode's candidate) wins.
            for (int i = 0; i < votes.Length; ++i) {
                if (votes[i] > highestVote) {
                    highestVote = votes[i];
                    highestVoteIndex = i;
                }
            }

            return _voteChoices.Count > highestVoteIndex
                ? _voteChoices[highestVoteIndex]
                : default(MapVoteCandidate);
        }

        public void CreateVoteChoices() {
            _voteChoices.Clear();

            // GameModeList and each mode's MapList are comma-separated integer IDs, and int.Parse
            // throws on any non-numeric entry.
            var modeIDList = _playlist.GameModeList
                .Split(',')
                .Select(int.Parse);

            var remainingCandidates = modeIDList
                .SelectMany(m =>
                    _gameInstance.GameData.GetGameMode(m).MapList
                        .Split(',')
                        .Select(g => new MapVoteCandidate {
                            ModeID = m,
                            MapID = int.Parse(g)
                        })
                )
                .ToList();

            var rng = new System.Random();

            _voteChoices.Add(GetCandidateForMode(remainingCandidates, rng, _lastMode.ID));
            bool firstMatch = true;

            while (_voteChoices.Count < MAX_VOTE_CANDIDATES && remainingCandidates.Count > 0) {
                // Sorting by a random key reshuffles the mode order on every pass.
                modeIDList = modeIDList.OrderBy(m => rng.Next());

                foreach (int id in modeIDList) {
                    if (_voteChoices.Count == MAX_VOTE_CANDIDATES || remainingCandidates.Count == 0) {
                        break;
                    }

                    // On the first pass the last mode is skipped, since it already supplied the
                    // first candidate, so other modes get a chance at the remaining slots. Later
                    // passes allow it again.
                    if (firstMatch && id == _lastMode.ID) {
                        continue;
                    }

                    // A mode whose candidates are used up is skipped, since GetCandidateForMode
                    // would index an empty list.
                    if (!remainingCandidates.Any(c => c.ModeID == id)) {
                        continue;
                    }

                    _voteChoices.Add(
                        GetCandidateForMode(remainingCandidates, rng, id)
                    );
                }

                firstMatch = false;
            }

            // Sized to the final candidate count, which can be below three when the pool runs out.
            _tempVotes = new int[_voteChoices.Count];
        }

        /// <summary>
        /// A player's first vote stands, and later calls are ignored until ClearVote removes it.
        /// </summary>
        public void SetVote(int playerID, int voteIndex) {
            if (!_playerVotes.ContainsKey(playerID)) {
                _playerVotes[playerID] = voteIndex;
            }
        }

        public void ClearVote(int playerID) {
            if (_playerVotes.ContainsKey(playerID)) {
                _playerVotes.Remove(playerID);
            }
        }

        /// <summary>
        /// Every call returns the same reused array, so a caller must copy it to keep a tally.
        /// Votes whose index is at or past the candidate count are not counted.
        /// </summary>
        public int[] GetVotes() {
            for (int i = 0; i < _tempVotes.Length; ++i) {
                _tempVotes[i] = 0;
            }

            foreach (var vote in _playerVotes) {
                if (vote.Value < _tempVotes.Length) {
                    _tempVotes[vote.Value]++;
                }
            }

            return _tempVotes;
        }

        private static MapVoteCandidate GetCandidateForMode(
            List<MapVoteCandidate> remainingCandidates,
            System.Random rng,
            int modeID) {
            
            var matchingModeID = remainingCandidates.Where(c => c.ModeID == modeID).ToList();
            // The upper bound of Random.Next is exclusive, so rand is always a valid index into
            // the matching list.
            int rand = rng.Next(0, matchingModeID.Count);

            var chosen = matchingModeID[rand];
            remainingCandidates.Remove(chosen);

            return chosen;
        }
    }
}
