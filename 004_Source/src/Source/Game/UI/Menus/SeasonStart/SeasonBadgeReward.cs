/*
 * Shows one badge earned as a season reward. Populate hands the atlas and badge to the BadgeEntry
 * with glow on and a white tint, then writes the badge name into the label. If either argument is
 * null it logs an error and changes nothing, and child components that are not assigned are
 * skipped.
 */
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using Source.Game.UI.Menus.Badges;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.Menus.SeasonStart
{
    public sealed class SeasonBadgeReward : SYBEVAN.SYBEVANBehaviour
    {
        [SerializeField]
        private BadgeEntry _badgeEntry;

        [SerializeField]
        private TMP_Text _badgeText;

        public void Populate(IBadgeAtlas badgeAtlas, Badge badge)
        {
            if(badgeAtlas == null || badge == null)
            {
                LogError("No data to populate badge");
                return;
            }

            if(_badgeEntry != null)
            {
                _badgeEntry.Populate(badgeAtlas, badge, true, Color.white);
                _badgeEntry.SetGlow(true);
            }

            if(_badgeText != null)
            {
                _badgeText.text = badge.Name;
            }
        }
    }
}
