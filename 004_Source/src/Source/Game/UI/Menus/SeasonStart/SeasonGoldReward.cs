/*
 * Shows a gold reward as a label with a plus sign before the amount, so 250 reads "+250". Nothing
 * happens when no label is assigned.
 */
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using Source.Game.UI.Menus.Badges;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.Menus.SeasonStart
{
    public sealed class SeasonGoldReward : SYBEVAN.SYBEVANBehaviour
    {
        [SerializeField]
        private TMP_Text _goldText;

        public void Populate(int goldAmount)
        {
            if(_goldText != null)
            {
                _goldText.text = "+" + goldAmount;
            }
        }
    }
}
