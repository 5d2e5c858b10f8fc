/*
 * Shows a match scoreboard in one or two columns whose rows are pooled entry views, and can save
 * and restore what it shows. SetLayout decides whether list index 1 means the second column. Every
 * method that takes a list index goes through that choice, so the layout must be set before
 * entries or headers are placed. Extract copies the headers and active rows into a MatchStats
 * snapshot. Populate replays one by applying its layout, then spawning and filling rows team by
 * team. Initialize wires the three join buttons to signals; OnDestroy unhooks them and clears the
 * pool.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Factories;
using NorviRio.Core;
using Source.Core.ArmajetClientService;
using Source.Core.Settings;
using Source.Core.Util;
using Source.Game.Atlases;
using Source.Game.Gameplay;


namespace Source.Game.UI.Scoreboard
{
    public sealed class ScoreboardView : SYBEVANBehaviour, IInitialize
    {
        public ScoreboardView() { }

        /// <summary>
        /// Seconds ShowRoundOver waits, when asked to delay, before activating the round-over
        /// container.
        /// </summary>
        private const float GameOverWaitTime = 1.3f;
        /// <summary>
        /// Read by IsTeamBContent, SetJoinButtonsActive and Extract, so it decides which column
        /// each list index lands in.
        /// </summary>
        private ScoreboardViewLayout _layout;

        private IFactory<ScoreboardEntryView> _pool;
        private ICoroutine _coroutineService;
        private RequestJoinSignal _requestJoinSignal;
        private RequestSpectateSignal _requestSpectateSignal;

        [SerializeField]
        private Transform _contentTeamA;
        [SerializeField]
        private Transform _contentTeamB;
        [SerializeField]
        private TMP_Text _scoreTeamA;
        [SerializeField]
        private TMP_Text _scoreTeamB;
        [SerializeField]
        private TMP_Text _titleTeamA;
        [SerializeField]
        private TMP_Text _titleTeamB;
        [SerializeField]
        private GameObject _layoutTeamB;
        [SerializeField]
        private Transform _gameOverLocation;
        [SerializeField]
        private Image _backgroundImage;
        [SerializeField]
        private Button _joinButtonTeamA;
        [SerializeField]
        private Button _joinButtonTeamB;
        [SerializeField]
        private Button _joinButtonSpectator;

        /// <summary>
        /// These setter-only injection points write straight into the backing fields, which
        /// Initialize checks for null and OnDestroy partly resets.
        /// </summary>
        [Inject]
        private IFactory<ScoreboardEntryView> Pool { set { _pool = value; } }
        [Inject]
        private ICoroutine CoroutineService { set { _coroutineService = value; } }
        [Inject]
        private RequestJoinSignal RequestJoinSignal { set { _requestJoinSignal = value; } }
        [Inject]
        private RequestSpectateSignal RequestSpectateSignal { set { _requestSpectateSignal = value; } }
        /// <summary>
        /// These injected services are not checked in Initialize. The atlases and colors are handed
        /// to every spawned entry, and BuildSettings decides whether clan data is shown.
        /// </summary>
        [Inject]
        private IBadgeAtlas BadgeAtlas { get; set; }
        [Inject]
        private ClanAtlas ClanAtlas { get; set; }
        [Inject]
        private IRankAtlas RankAtlas { get; set; }
        [Inject]
        private CustomColors CustomColors { get; set; }
        [Inject]
        private BuildSettings BuildSettings { get; set; }


        /// <summary>
        /// Missing dependencies are only logged and setup continues, so a missing signal surfaces
        /// only when its button is pressed. Listeners are added on each call, so calling this twice
        /// registers each handler twice.
        /// </summary>
        public void Initialize()
        {
            if (_pool == null)
            {
                _logger.LogError("IFactory<ScoreboardElementView> not injected!");
            }

            if (_coroutineService == null)
            {
                _logger.LogError("_coroutineService not injected!");
            }

            if (_requestJoinSignal == null)
            {
                _logger.LogError($"{nameof(_requestJoinSignal)} is not injected!");
            }

            if (_requestSpectateSignal == null)
            {
                _logger.LogError($"{nameof(_requestSpectateSignal)} is not injected!");
            }

            if (_joinButtonTeamA != null)
            {
                _joinButtonTeamA.onClick.AddListener(OnJoinTeamAPressed);
            }
            else
            {
                _logger.LogError($"{nameof(_joinButtonTeamA)} is null!");
            }

            if (_joinButtonTeamB != null)
            {
                _joinButtonTeamB.onClick.AddListener(OnJoinTeamBPressed);
            }
            else
            {
                _logger.LogError($"{nameof(_joinButtonTeamB)} is null!");
            }

            if (_joinButtonSpectator != null)
            {
                _joinButtonSpectator.onClick.AddListener(OnJoinSpectatorPressed);
            }
            else
            {
                _logger.LogError($"{nameof(_joinButtonSpectator)} is null!");
            }
        }

        /// <summary>
        /// Removes the same handlers Initialize added and clears the pool. With _pool nulled
        /// afterwards, AddElement returns null and RemoveElement does nothing.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_pool != null)
            {
                _pool.Clear();
            }

            if (_joinButtonTeamA != null)
            {
                _joinButtonTeamA.onClick.RemoveListener(OnJoinTeamAPressed);
            }

            if (_joinButtonTeamB != null)
            {
                _joinButtonTeamB.onClick.RemoveListener(OnJoinTeamBPressed);
            }

            if (_joinButtonSpectator != null)
            {
                _joinButtonSpectator.onClick.RemoveListener(OnJoinSpectatorPressed);
            }

            _pool = null;
            _coroutineService = null;
        }

        public void SetLayout(ScoreboardViewLayout layout)
        {
            // The layout is stored before the switch, so an unsupported value is still kept and
            // used by IsTeamBContent, while the team B column is left as it was.
            _layout = layout;
            switch (layout)
            {
                case ScoreboardViewLayout.FreeForAll:
                    if (_layoutTeamB != null)
                    {
                        _layoutTeamB.SetActive(false);
                    }
                    break;

                case ScoreboardViewLayout.TwoTeam:
                    if (_layoutTeamB != null)
                    {
                        _layoutTeamB.SetActive(true);
                    }
                    break;

                default:
                    _logger.LogError($"Unsupported scoreboard layout: {layout}");
                    break;
            }
        }

        /// <summary>
        /// Spawns an entry under the column chosen by IsTeamBContent, with SetParent(parent, false)
        /// keeping its local transform values, and gives it the injected atlases and colors.
        /// Returns null when the pool is gone.
        /// </summary>
        public ScoreboardEntryView AddElement(int listIndex)
        {
            ScoreboardEntryView element = null;
            bool isTeamB = IsTeamBContent(listIndex);
            var parent = isTeamB ? _contentTeamB : _contentTeamA;
            if (_pool != null)
            {
                element = _pool.Spawn();
                element.transform.SetParent(parent, false);
                element.Init(BadgeAtlas, RankAtlas, ClanAtlas, CustomColors);
            }

            // Moves that column's join button to the end of its parent's child order. The button
            // is used without a null check, so it must be assigned even when the pool is missing.
            if (isTeamB)
            {
                _joinButtonTeamB.transform.SetAsLastSibling();
            }
            else
            {
                _joinButtonTeamA.transform.SetAsLastSibling();
            }

            return element;
        }

        public void RemoveElement(ScoreboardEntryView element)
        {
            if (_pool != null && element != null)
            {
                // Detaches the entry before despawning it so it is no longer a child of its
                // column.
                element.transform.SetParent(null, false);
                _pool.Despawn(element);
            }
        }

        /// <summary>
        /// Sets an entry's position among its parent's children; static because it touches only the
        /// entry.
        /// </summary>
        public static void SetElementIndex(ScoreboardEntryView element, int index)
        {
            if (element != null)
            {
                element.transform.SetSiblingIndex(index);
            }
        }

        public void MoveElement(ScoreboardEntryView element, int listIndex)
        {
            if (element != null)
            {
                var parent = IsTeamBContent(listIndex) ? _contentTeamB : _contentTeamA;
                // Unlike AddElement, this SetParent overload keeps the entry's world position.
                element.transform.SetParent(parent);
            }
        }

        public void SetTitle(string headerText, int listIndex)
        {
            TMP_Text title = IsTeamBContent(listIndex) ? _titleTeamB : _titleTeamA;
            if (title != null)
            {
                title.text = headerText;
            }
        }

        public void SetScore(string headerText, int listIndex)
        {
            TMP_Text score = IsTeamBContent(listIndex) ? _scoreTeamB : _scoreTeamA;
            if (score != null)
            {
                score.text = headerText;
            }
        }

        public void SetTitleScoreColor(Color color, int listIndex)
        {
            TMP_Text title = IsTeamBContent(listIndex) ? _titleTeamB : _titleTeamA;
            if (title != null)
            {
                title.color = color;
            }

            TMP_Text score = IsTeamBContent(listIndex) ? _scoreTeamB : _scoreTeamA;
            if (score != null)
            {
                score.color = color;
            }
        }

        internal void ShowRoundOver(bool delay)
        {
            // Runs on the injected coroutine service rather than on this behaviour.
            _coroutineService.StartCoroutine(InvokeGameOver(delay));
        }

        private IEnumerator InvokeGameOver(bool delay)
        {
            // The scoreboard moves under the round-over container right away with unit scale; only
            // the container's activation waits.
            _transform.SetParent(_gameOverLocation, false);
            _transform.localScale = Vector3.one;

            if (delay)
            {
                yield return new WaitForSeconds(GameOverWaitTime);
            }
            if (_gameOverLocation != null)
            {
                _gameOverLocation.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Snapshots the current display: two team records built from both header sets, even in
        /// free-for-all, plus one record per active pooled entry.
        /// </summary>
        public void Extract(MatchStats stats)
        {
            if (stats == null)
            {
                return;
            }

            stats.IsInitialized = true;
            stats.Layout = _layout;
            stats.Teams = new List<MatchTeamStats>(2);
            stats.Teams.Add(new MatchTeamStats());
            stats.Teams.Add(new MatchTeamStats());
            stats.Teams[0].ListIndex = 0;
            stats.Teams[0].Color = _titleTeamA.color;
            stats.Teams[0].Score = _scoreTeamA.text;
            stats.Teams[0].Title = _titleTeamA.text;
            stats.Teams[1].ListIndex = 1;
            stats.Teams[1].Color = _titleTeamB.color;
            stats.Teams[1].Score = _scoreTeamB.text;
            stats.Teams[1].Title = _titleTeamB.text;

            // Reads the first GetTotalActive() items of the pool's Objects list.
            int active = _pool.GetTotalActive();
            for (int i = 0; i < active; ++i)
            {
                ScoreboardEntryView entryView = _pool.Objects[i];
                MatchPlayerStats playerStats = new MatchPlayerStats();
                playerStats.BackgroundColor = entryView.BackgroundColor;
                playerStats.TextColor = entryView.TextColor;
                playerStats.BadgeID = entryView.BadgeID;
                playerStats.Level = entryView.Rank;
                playerStats.Name = entryView.Title;
                playerStats.Score = entryView.Score;
                playerStats.Kills = entryView.Kills;
                playerStats.Deaths = entryView.Deaths;
                playerStats.Assists = entryView.Assists;
                // The sibling index is stored so PopulateTeam can restore row order.
                playerStats.Index = entryView.transform.GetSiblingIndex();
                playerStats.ClanName = entryView.ClanTag;
                playerStats.ClanTagSymbol = entryView.ClanSymbol;
                playerStats.ClanTagColor1 = entryView.ClanColor1;
                playerStats.ClanTagColor2 = entryView.ClanColor2;

                // Any entry not parented under the team A column is filed under team index 1.
                bool isTeamA = entryView.transform.parent == _contentTeamA;
                int index = isTeamA ? 0 : 1;
                stats.Teams[index].Players.Add(playerStats);
            }
        }

        public void Populate(MatchStats stats)
        {
            if (stats == null)
            {
                return;
            }

            // The layout is applied first so IsTeamBContent routes each team's rows using the
            // restored layout.
            SetLayout(stats.Layout);

            for (int i = 0; i < stats.Teams.Count; ++i)
            {
                MatchTeamStats teamStats = stats.Teams[i];
                PopulateTeam(teamStats);
            }
        }

        public void SetJoinButtonsActive(bool newTeamAIsActive, bool newTeamBIsActive)
        {
            _joinButtonTeamA.gameObject.SetActive(newTeamAIsActive);
            // Team B's button shows only in TwoTeam layout; for example,
            // SetJoinButtonsActive(true, true) under FreeForAll shows only team A's button.
            _joinButtonTeamB.gameObject.SetActive(newTeamBIsActive && _layout == ScoreboardViewLayout.TwoTeam);
        }

        public void SetSpectateButtonActive(bool newIsActive)
        {
            _joinButtonSpectator.gameObject.SetActive(newIsActive);
        }

        private bool IsTeamBContent(int listIndex)
        {
            // Example: with TwoTeam, list index 1 goes to team B and 0 to team A. With FreeForAll
            // both go to team A, as does any index other than 1.
            return _layout != ScoreboardViewLayout.FreeForAll && listIndex == 1;
        }

        private void PopulateTeam(MatchTeamStats stats)
        {
            if (stats == null)
            {
                return;
            }

            // In free-for-all the hidden team B header would map onto team A, so it is skipped.
            if (_layout != ScoreboardViewLayout.FreeForAll || stats.ListIndex != 1)
            {
                SetTitleScoreColor(stats.Color, stats.ListIndex);
                SetTitle(stats.Title, stats.ListIndex);
                SetScore(stats.Score, stats.ListIndex);
            }

            // Every entry is spawned before any is reordered, and the smallest stored index is
            // found along the way, so the indices can be rebased.
            ScoreboardEntryView[] entries = new ScoreboardEntryView[stats.Players.Count];
            int minIndex = int.MaxValue;
            for (int i = 0; i < stats.Players.Count; ++i)
            {
                entries[i] = AddElement(stats.ListIndex);
                if (stats.Players[i].Index < minIndex)
                {
                    minIndex = stats.Players[i].Index;
                }
            }

            for (int i = 0; i < stats.Players.Count; ++i)
            {
                MatchPlayerStats playerStats = stats.Players[i];
                ScoreboardEntryView entryView = entries[i];
                PopulatePlayer(entryView, playerStats);
                // Rebases stored sibling indices to start at zero: stored 3, 4, 5 become 0, 1, 2.
                // With no players minIndex stays int.MaxValue, but this loop never runs.
                SetElementIndex(entryView, playerStats.Index - minIndex);
            }
        }

        private void PopulatePlayer(ScoreboardEntryView view, MatchPlayerStats stats)
        {
            if (view == null || stats == null)
            {
                return;
            }

            view.BadgeID = stats.BadgeID;
            view.Rank = stats.Level;
            view.Title = stats.Name;
            view.Score = stats.Score;
            view.Kills = stats.Kills;
            view.Deaths = stats.Deaths;
            view.Assists = stats.Assists;
            view.BackgroundColor = stats.BackgroundColor;
            view.TextColor = stats.TextColor;
            // With the clan feature off, any stored clan data is replaced by an empty tag and a
            // zero symbol and colors.
            if (BuildSettings.FeatureSettings.Clan)
            {
                view.SetClan(stats.ClanName, stats.ClanTagSymbol, stats.ClanTagColor1, stats.ClanTagColor2);
            }
            else
            {
                view.SetClan(string.Empty, 0, 0, 0);
            }
        }

        /// <summary>
        /// The join handlers fire the join signal with Team1 or Team2; the spectator button fires
        /// the payload-less spectate signal.
        /// </summary>
        private void OnJoinTeamAPressed()
        {
            _requestJoinSignal.Fire(GameTeam.Team1);
        }
        private void OnJoinTeamBPressed()
        {
            _requestJoinSignal.Fire(GameTeam.Team2);
        }
        private void OnJoinSpectatorPressed()
        {
            _requestSpectateSignal.Fire();
        }
    }
}
