/*
 * Fills one previous-winner row with "rank. alias" and the Valor score; a null profile leaves the
 * text as it was.
 */
using SYBEVAN;

using UnityEngine;

using TMPro;

using Source.Core.WebServices.Responses.User;

namespace Source.Game.UI.Menus.Leaderboard
{
    public sealed class SeasonTopEntry : SYBEVANBehaviour
    {
        [SerializeField]
        private TMP_Text _name;
        [SerializeField]
        private TMP_Text _score;

        public void Populate(UserProfile userProfile)
        {
            if (userProfile != null)
            {
                if (_name != null)
                {
                    // For example, rank 2 and alias Ace give "2. Ace".
                    _name.text = userProfile.rank + ". " + userProfile.Alias;
                }

                if (_score != null)
                {
                    _score.text = userProfile.Valor.ToString();
                }
            }
        }
    }
}
