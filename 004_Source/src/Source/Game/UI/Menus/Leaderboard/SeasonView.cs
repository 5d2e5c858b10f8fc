/*
 * Season header panel: shows the season name, description and up to one row per previous winner,
 * and passes clock updates to the countdown. Awake hides all winner rows and blanks the clock
 * until Populate supplies data. The info button toggles a description dialog.
 */
using SYBEVAN;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

using Source.Core.Util;
using Source.Core.WebServices.Responses.User;

namespace Source.Game.UI.Menus.Leaderboard
{
    public sealed class SeasonView : SYBEVANBehaviour
    {
        [SerializeField]
        private TMP_Text _seasonDate;
        [SerializeField]
        private SeasonCountdownClock _countdownClock;

        [SerializeField]
        private PressedButton _infoButton;
        [SerializeField]
        private GameObject _infoDialog;
        [SerializeField]
        private RectTransform _infoContent;
        [SerializeField]
        private TMP_Text _infoText;

        [SerializeField]
        private SeasonTopEntry[] _topEntries;

        /// <summary>
        /// Hides the winner rows and blanks the clock before any data exists, so an empty header is
        /// shown until Populate runs.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (_infoButton != null)
            {
                _infoButton.onClick.AddListener(OnInfoPressed);
            }

            for (int i = 0; i < _topEntries.Length; i++)
            {
                _topEntries[i].gameObject.SetActive(false);
            }

            // Zero makes SeasonCountdownClock clear its text.
            UpdateClock(0);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_infoButton != null)
            {
                _infoButton.onClick.RemoveListener(OnInfoPressed);
            }
        }

        /// <summary>
        /// Forwards the timestamp to the countdown clock; LeaderboardView calls this every tick
        /// once data exists.
        /// </summary>
        public void UpdateClock(long now)
        {
            if (_countdownClock != null)
            {
                _countdownClock.UpdateClock(now);
            }
        }

        /// <summary>
        /// seasonData must not be null; its fields are read without a check.
        /// </summary>
        public void Populate(SeasonData seasonData)
        {
            if (_seasonDate != null)
            {
                _seasonDate.text = seasonData.Name;
            }

            if (_topEntries != null)
            {
                // Fills as many rows as both arrays allow: with 3 rows and 2 winners, rows 0 and 1
                // are filled and row 2 is hidden by the next loop.
                int count = Mathf.Min(_topEntries.Length, seasonData.PreviousWinners.Length);

                for (int i = 0; i < count; i++)
                {
                    _topEntries[i].gameObject.SetActive(true);

                    _topEntries[i].Populate(seasonData.PreviousWinners[i]);
                }

                // Hides rows left over from a season that had more winners.
                for (int i = count; i < _topEntries.Length; i++)
                {
                    _topEntries[i].gameObject.SetActive(false);
                }
            }

            if (_infoText != null)
            {
                _infoText.text = seasonData.Description;
            }

            if (_countdownClock != null)
            {
                _countdownClock.Populate(seasonData);
            }
        }

        /// <summary>
        /// Toggles the info dialog and rebuilds its layout when it opens, so the newly set
        /// description is sized before it is shown.
        /// </summary>
        private void OnInfoPressed()
        {
            if (_infoDialog != null)
            {
                _infoDialog.gameObject.SetActive(!_infoDialog.gameObject.activeSelf);

                if (_infoDialog.gameObject.activeSelf)
                {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(_infoContent);
                }
            }
        }
    }
}
