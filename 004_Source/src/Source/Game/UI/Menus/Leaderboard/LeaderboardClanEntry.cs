/*
 * Fills one poolable leaderboard row with a clan's rank, name, member count and valor, then tints
 * the row by rank. Populate writes each field only when its serialized reference is assigned,
 * hides the three place-change markers, colors the name for the local user's clan, and passes a
 * rank color to SetRankColor. SetRankColor takes the color's RGB but keeps each image's own alpha,
 * and shows the gradient images only for ranks one to three. The factory class at the end builds
 * these rows from a prefab.
 */
using SYBEVAN.DependencyInjection.Factories;
using TMPro;
using Source.Core.Util;
using Source.Core.WebServices.Responses.User;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Leaderboard
{
    public sealed class LeaderboardClanEntry : MonoPoolable
    {
        [SerializeField]
        private TMP_Text _leaderboardPlaceText;
        
        [SerializeField]
        private Transform _placeUp;

        [SerializeField]
        private Transform _placeDown;

        [SerializeField]
        private Transform _placeEqual;

        [SerializeField]
        private TMP_Text _placeUpText;

        [SerializeField]
        private TMP_Text _placeDownText;
        
        [SerializeField]
        private TMP_Text _nameText;
        
        [SerializeField]
        private TMP_Text _membersText;
        
        [SerializeField]
        private TMP_Text _valorText;
        
        [SerializeField]
        private PressedButton _viewClanButton;

        [SerializeField]
        private Image _backgroundImage;

        [SerializeField]
        private Image[] _gradients;

        [SerializeField]
        private CustomColors _customColors;
        
        private const int MaxClanMembers = 20;

        public void Populate(ClanProfile clanProfile, bool isLocalUser)
        {
            // A null profile changes nothing, so the row keeps whatever it showed before.
            if (clanProfile != null)
            {
                if (_leaderboardPlaceText != null)
                {
                    _leaderboardPlaceText.text = clanProfile.rank.ToString();
                }

                // All three place-change markers are hidden on every call, whatever the rank.
                if (_placeUp != null)
                {
                    _placeUp.gameObject.SetActive(false);
                }

                if (_placeDown != null)
                {
                    _placeDown.gameObject.SetActive(false);
                }

                if (_placeEqual != null)
                {
                    _placeEqual.gameObject.SetActive(false);
                }

                // The name is written only when the color asset is also assigned, because the same
                // block sets the highlight color.
                if (_nameText != null && _customColors != null)
                {
                    _nameText.text = clanProfile.Name;
                    _nameText.color = isLocalUser ? _customColors.LeaderboardHighlightColor : Color.white;
                }

                if (_membersText != null)
                {
                    // Shows the member count over the fixed cap of 20; for example, 7 members
                    // gives "7/20".
                    _membersText.text = clanProfile.MemberAmount + "/" + MaxClanMembers;
                }

                if (_valorText != null)
                {
                    _valorText.text = clanProfile.Valor.ToString();
                }

                // Ranks 1, 2 and 3 get gold, silver and bronze with gradients shown. Any other
                // rank, including 0 or a negative value, gets the unexpanded color with gradients
                // hidden.
                if (_customColors) 
                {
                    if (clanProfile.rank == 1)
                    {
                        SetRankColor(_customColors.LeaderboardGoldColor, true);                 
                    } 
                    else if (clanProfile.rank == 2)
                    {
                        SetRankColor(_customColors.LeaderboardSilverColor, true);  
                    }
                    else if (clanProfile.rank == 3)
                    {
                        SetRankColor(_customColors.LeaderboardBronzeColor, true);  
                    }
                    else
                    {
                        SetRankColor(_customColors.LeaderboardUnexpandedColor, false);  
                    }
                }
            }
        }

        private void SetRankColor(Color color, bool enableGradients) 
        {
            // RGB comes from the rank color and alpha from the background's current color. For
            // example, gold (1, 0.8, 0) over a background at alpha 0.5 gives (1, 0.8, 0, 0.5).
            Color setColor = new Color(color.r, color.g, color.b, _backgroundImage.color.a);

            if (_backgroundImage != null) 
            {
                _backgroundImage.color = setColor;
            }

            // Every gradient is shown or hidden. A gradient is recolored only when shown, and each
            // one keeps its own alpha, just as the background does.
            for(int i = 0; i < _gradients.Length; i++)
            {
                _gradients[i].gameObject.SetActive(enableGradients);

                if (enableGradients) 
                {
                    setColor = new Color(color.r, color.g, color.b, _gradients[i].color.a);
                    _gradients[i].color = setColor;
                }
            }
        }
    }
    
    public sealed class LeaderboardClanEntryFactory : MonoFactory<LeaderboardClanEntry>
    {
        /// <summary>
        /// Passes the prefab and the initial size to the base MonoFactory; the initial size is 10
        /// unless the caller gives another.
        /// </summary>
        public LeaderboardClanEntryFactory(LeaderboardClanEntry prefab, int initialSize = 10) : base(prefab, initialSize){}
    }
}
