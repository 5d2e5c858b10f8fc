/*
 * Shows the mode and map names and reads them back from the labels.
 */
using SYBEVAN;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.Scoreboard
{
    /// <summary>
    /// The scoreboard's header: the game mode and the map being played.
    /// </summary>
    public sealed class ScoreboardHeaderView : SYBEVANBehaviour
    {
        [SerializeField] private TMP_Text _modeText;
        [SerializeField] private TMP_Text _mapText;

        /// <summary>
        /// These return the label's current text, or empty when the label is unassigned.
        /// </summary>
        public string ModeName => _modeText != null ? _modeText.text : string.Empty;

        public string MapName => _mapText != null ? _mapText.text : string.Empty;

        /// <summary>
        /// Null names are written as empty text; an unassigned label is skipped.
        /// </summary>
        public void SetHeader(string modeName, string mapName)
        {
            if (_modeText != null)
            {
                _modeText.text = modeName ?? string.Empty;
            }

            if (_mapText != null)
            {
                _mapText.text = mapName ?? string.Empty;
            }
        }
    }
}
