/*
 * Fills a lobby summary box with the round score and career average, colouring them against the
 * previous career value. It also shows an upward arrow on improvement and a best-score layout on a
 * new best.
 */
using SYBEVAN;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Source.Game.UI.Menus.Lobby
{
	public class CareerSummaryBoxView : SYBEVANBehaviour
    {
        private const string CareerAverageText = "CAREER AVG: ";

        [SerializeField]
        private TMP_Text _round;
        [SerializeField]
        private TMP_Text _career;
        [SerializeField]
        private Image _arrow;
        [SerializeField]
        private Image _circle;
        [SerializeField]
        private GameObject _bestLayout;

        /// <summary>
        /// Does nothing unless all five references are set. Improvement compares the round with
        /// PreviousCareer, while the worse colour compares it with Career; for example, Round 5,
        /// PreviousCareer 4, Career 4.2 and no new best give an improved round with a white circle.
        /// </summary>
        public void Populate(LobbySummaryBoxData data, Color bestCircleColor, Color improvementColor, Color worseColor)
        {
            if (_round != null && _career != null && _arrow != null && _circle != null && _bestLayout != null)
            {
				// "0.##" keeps at most two decimals and drops trailing zeros: 3.456 shows as
				// "3.46" and 3 shows as "3".
				_round.text = data.Round.ToString("0.##");

                _career.text = CareerAverageText + data.Career.ToString("0.##");

                bool improved = data.Round > data.PreviousCareer;

				_round.color = improved ? improvementColor : Color.white;

				// A new best takes priority over the worse and neutral circle colours.
				if (data.NewBest)
                {
                    _circle.color = bestCircleColor;
                }
                else if (data.Round < data.Career)
                {
                    _circle.color = worseColor;
                }
                else
                {
                    _circle.color = Color.white;
                }

                SetArrowOrientation(_arrow, improved, improvementColor);

                _bestLayout.SetActive(data.NewBest);
            }
        }

        /// <summary>
        /// Shows the arrow upright in the improvement colour when improved, and hides it otherwise.
        /// </summary>
        private void SetArrowOrientation(Image arrow, bool improved, Color improvementColor)
        {
            if (arrow != null)
            {
                if (improved)
                {
                    arrow.enabled = true;
                    // The rotation is reset to identity, so the arrow always points the same way
                    // when it is shown.
                    arrow.transform.rotation = Quaternion.identity;
                    arrow.color = improvementColor;
                }
                else
                {
                    arrow.enabled = false;
                }
            }
        }
    }
}
