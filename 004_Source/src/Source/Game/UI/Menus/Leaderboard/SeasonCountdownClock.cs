/*
 * Shows the time left in a season as text, computed from the end date set by Populate and the
 * timestamp passed to UpdateClock. Repeated calls with the same timestamp are skipped; a timestamp
 * of 0, or an end date already passed, blanks the text.
 */
using System;

using SYBEVAN;

using UnityEngine;

using TMPro;

using Source.Core.Util;
using Source.Core.WebServices.Responses.User;
namespace Source.Game.UI.Menus.Leaderboard
{
    public sealed class SeasonCountdownClock : SYBEVANBehaviour
    {
        [SerializeField]
        private TMP_Text _timeText;

        private SeasonData _seasonData;

        /// <summary>
        /// Starts at -1, so the first UpdateClock call always runs.
        /// </summary>
        private long _lastTimestamp = -1;

        protected override void Awake()
        {
            base.Awake();

            if (_timeText != null)
            {
                _timeText.text = String.Empty;
            }
            else
            {
                LogError($"{nameof(_timeText)} is null!");
            }
        }

        public void Populate(SeasonData seasonData)
        {
            _seasonData = seasonData;
        }

        /// <summary>
        /// For example, EndDate 1000 and now 940 leave 60 seconds, which ToDisplayTime formats; a
        /// result of 0 or less shows nothing.
        /// </summary>
        public void UpdateClock(long now)
        {
            if (_timeText != null && _lastTimestamp != now)
            {
                _lastTimestamp = now;

                // A zero timestamp means no valid time, so the clock is blanked rather than
                // counting from zero.
                if (now == 0)
                {
                    _timeText.text = String.Empty;
                }
                else if (_seasonData != null)
                {
                    // The difference is cast to int, so it holds seconds as long as the gap fits
                    // that range.
                    int remainingSeconds = (int)(_seasonData.EndDate - now);
                    
                    if (remainingSeconds > 0)
                    {
                        _timeText.text = UIUtilities.ToDisplayTime(remainingSeconds);
                    }
                    else
                    {
                        _timeText.text = String.Empty;
                    }
                }
            }
        }
    }
}
