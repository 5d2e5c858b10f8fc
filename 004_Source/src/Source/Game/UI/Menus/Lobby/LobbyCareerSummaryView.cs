/*
 * Shows the lobby career summary of the last match. The header holds the match result, mode icon,
 * game mode and map. Five comparison boxes show score, kills, kill/death ratio, streak and medals,
 * and plain texts show gold, deaths, assists and accuracy. Each box gets its stat from
 * LobbySummaryData plus the same three inspector colours for best, improvement and worse. Awake
 * only logs missing references.
 */
using SYBEVAN;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Lobby
{
    public class LobbyCareerSummaryView : SYBEVANBehaviour
    {
        [Header("Header")]
        [SerializeField]
        private Image _modeIcon;

        [SerializeField]
        private TMP_Text _matchResult, _gameMode, _map;

        [Header("Text")]
        [SerializeField]
        private TMP_Text _gold;

        [SerializeField]
        private TMP_Text _deaths, _assists, _accuracy;

        [Header("Boxes")]
        [SerializeField]
        private CareerSummaryBoxView _score;

        [SerializeField]
        private CareerSummaryBoxView _kills,
            _killDeathRatio,
            _streak,
            _medals;

        /// <summary>
        /// These three colours are passed unchanged to all five boxes.
        /// </summary>
        [Header("Colors")]
        [SerializeField]
        private Color _bestCircleColor;

        [SerializeField]
        private Color _improvementColor, _worseColor;

        protected override void Awake()
        {
            base.Awake();

            if (_modeIcon == null)
            {
                _logger.LogError("_modeIcon is null!");
            }

            if (_matchResult == null)
            {
                _logger.LogError("_matchResult is null!");
            }

            if (_gameMode == null)
            {
                _logger.LogError("_gameMode is null!");
            }

            if (_map == null)
            {
                _logger.LogError("_map is null!");
            }

            if (_score == null)
            {
                _logger.LogError("_score is null");
            }

            if (_kills == null)
            {
                _logger.LogError("_kills is null");
            }

            if (_killDeathRatio == null)
            {
                _logger.LogError("_killDeathRatio is null");
            }

            if (_streak == null)
            {
                _logger.LogError("_topStreak is null");
            }

            if (_medals == null)
            {
                _logger.LogError("_medals is null");
            }

            if (_gold == null)
            {
                _logger.LogError("_gold is null");
            }

            if (_deaths == null)
            {
                _logger.LogError("_deaths is null");
            }

            if (_assists == null)
            {
                _logger.LogError("_assists is null");
            }

            if (_accuracy == null)
            {
                _logger.LogError("_accuracy is null");
            }
        }

        public void Populate(LobbySummaryData data)
        {
            // The header is written only as a whole. If any of its four views or three strings is
            // null, all four stay unchanged, so a missing map name also leaves the result and mode
            // text as they were.
            if (_modeIcon != null
                && _matchResult != null
                && _gameMode != null
                && _map != null
                && data.MatchResult != null
                && data.GameMode != null
                && data.MapName != null)
            {
                // The strings are upper-cased for display; the icon sprite is assigned as given.
                _matchResult.text = data.MatchResult.ToUpper();
                _modeIcon.sprite = data.ModeIcon;
                _gameMode.text = data.GameMode.ToUpper();
                _map.text = data.MapName.ToUpper();
            }

            // The boxes are called without null checks, so each must be assigned in the inspector.
            _score.Populate(
                data.Score,
                _bestCircleColor,
                _improvementColor,
                _worseColor);

            _kills.Populate(
                data.Kills,
                _bestCircleColor,
                _improvementColor,
                _worseColor);

            _killDeathRatio.Populate(
                data.KillDeathRatio,
                _bestCircleColor,
                _improvementColor,
                _worseColor);

            _streak.Populate(
                data.Streak,
                _bestCircleColor,
                _improvementColor,
                _worseColor);

            _medals.Populate(
                data.Medals,
                _bestCircleColor,
                _improvementColor,
                _worseColor);

            // Like the header, the four texts are written only together.
            if (_gold != null
                && _deaths != null
                && _assists != null
                && _accuracy != null)
            {
                _gold.text = data.Gold.ToString();
                _deaths.text = data.Deaths.ToString();
                _assists.text = data.Assists.ToString();
                // The percent sign is appended to the value's own string, so 42 shows as "42%".
                _accuracy.text = data.Accuracy.ToString() + "%";
            }
        }
    }
}
