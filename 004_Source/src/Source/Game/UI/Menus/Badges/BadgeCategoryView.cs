/*
 * Fills one badge category's list with pooled badge entries, one for each badge of the category
 * that is visible or owned, in the data service's badge order. Populate first grows or shrinks the
 * entry pool to that count through the factory, then fills the entries in place. It returns how
 * many were shown and how many are earned, and hides the category when none are shown. Awake must
 * run first since it creates the entry list, and Init supplies the parent view handed to each new
 * entry.
 */
using System.Collections.Generic;
using Source.Core.Caches;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using SYBEVAN;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.Menus.Badges
{
    public class BadgeCategoryView : SYBEVANBehaviour
	{
        private List<BadgeEntry> _badgeEntries;
        private BadgesView _badgesView;

        [SerializeField]
        private TextMeshProUGUI _nameText;

        [SerializeField]
        private Transform _entryListTransform;

		protected override void Awake()
        {
            base.Awake();

            _badgeEntries = new List<BadgeEntry>();
        }

        public void Init(BadgesView badgesView, string categoryName)
        {
            this._badgesView = badgesView;
            
            this._nameText.text = categoryName;
        }

        /// <summary>
        /// categoryIndex is zero-based while badge data uses CategoryID = index + 1, so index 0
        /// shows category 1. The object is deactivated when the index lies past the category list
        /// or when no badge is visible, and nothing here reactivates it.
        /// </summary>
        public void Populate(int categoryIndex, IBadgeAtlas badgeAtlas, IDataService dataService, UserBadgeData[] userBadges, BadgeEntryFactory factory, AlertService alertService, out int categoryVisibleBadgeCount, out int categoryEarnedBadgeCount, Color lockedTintColor)
        {
            if (dataService.BadgeCategtories.Count <= categoryIndex)
            {
                gameObject.SetActive(false);
            }
            int categoryID = categoryIndex + 1;

            // Sizing comes first because PopulateEntries writes into _badgeEntries by index and
            // needs GetVisibleBadgeCount to apply the same visibility rule.
            this.EnsureEntryCount(categoryID, dataService, factory, userBadges);
            this.PopulateEntries(categoryID, badgeAtlas, dataService, userBadges, alertService, out categoryVisibleBadgeCount, out categoryEarnedBadgeCount, lockedTintColor);

            if (categoryVisibleBadgeCount == 0)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns whether this category holds the badge, so a caller can tell which category
        /// matched.
        /// </summary>
        public bool UpdateBadgeAlert(int badgeID, bool isAlerted)
        {
            bool hasMatch = false;
            for (int entryIndex = 0; entryIndex < _badgeEntries.Count; entryIndex++)
            {
                if (_badgeEntries[entryIndex].BadgeID == badgeID)
                {
                    _badgeEntries[entryIndex].SetAlerted(isAlerted);
                    hasMatch = true;
                    break;
                }
            }

            return hasMatch;
        }

        /// <summary>
        /// Only changes the entries' display; the alert service is not called.
        /// </summary>
        public void HideBadgeAlerts()
        {
            for(int entryIndex = 0; entryIndex < _badgeEntries.Count; entryIndex++)
            {
                _badgeEntries[entryIndex].SetAlerted(false);
            }
        }

        /// <summary>
        /// Surplus entries are released from the end of the list, so the remaining entries keep
        /// their positions.
        /// </summary>
        private void EnsureEntryCount(int categoryID, IDataService dataService, BadgeEntryFactory factory, UserBadgeData[] userBadges)
        {
            int visibleBadgeCount = GetVisibleBadgeCount(categoryID, dataService, userBadges);
            if(_badgeEntries.Count < visibleBadgeCount)
            {
                int spawnCount = visibleBadgeCount - _badgeEntries.Count;
                for(int spawnIndex = 0; spawnIndex < spawnCount; spawnIndex++)
                {
                    BadgeEntry entry = factory.Spawn();
                    entry.Transform.SetParent(_entryListTransform, false);
                    entry.BadgesView = _badgesView;

                    _badgeEntries.Add(entry);
                }
            }
            else if(_badgeEntries.Count > visibleBadgeCount)
            {
                int releaseCount = _badgeEntries.Count - visibleBadgeCount;
                for(int releaseIndex = 0; releaseIndex < releaseCount; releaseIndex++)
                {
                    int entryIndex = _badgeEntries.Count - 1;
                    BadgeEntry entry = _badgeEntries[entryIndex];
                    entry.Release();

                    _badgeEntries.RemoveAt(entryIndex);
                }
            }
        }
        /// <summary>
        /// A badge counts when it is in this category and is either marked visible or owned. E.g.
        /// five badges, two hidden and one of those owned, give four entries and a visible count of
        /// 4.
        /// </summary>
        private void PopulateEntries(int categoryID, IBadgeAtlas badgeAtlas, IDataService dataService, UserBadgeData[] userBadges, AlertService alertService, out int categoryVisibleBadgeCount, out int categoryEarnedBadgeCount, Color lockedTintColor)
        {
            var badges = dataService.Badges;

            int visibleBadgeIndex = 0;
            categoryEarnedBadgeCount = 0;
            for (int badgeIndex = 0; badgeIndex < badges.Count; badgeIndex++)
            {
                var badge = badges[badgeIndex];
                if (badge.CategoryID == categoryID)
                {
                    var playerHasUnlocked = GetHasPlayerUnlockedBadge(userBadges, badge);
                    if (badge.IsVisible || playerHasUnlocked)
                    {
                        if (playerHasUnlocked)
                        {
                            categoryEarnedBadgeCount++;
                        }

                        bool isAlerted = alertService.HasAlert(AlertType.Badge, badge.ID);
                        _badgeEntries[visibleBadgeIndex].Populate(badgeAtlas, badge, playerHasUnlocked, lockedTintColor);
                        _badgeEntries[visibleBadgeIndex].SetAlerted(isAlerted);

                        visibleBadgeIndex++;
                    }
                }
            }

            categoryVisibleBadgeCount = visibleBadgeIndex;
        }

        private static int GetVisibleBadgeCount(int categoryID, IDataService dataService, UserBadgeData[] userBadges)
        {
            int visibleBadgeCount = 0;
            for (int badgeIndex = 0; badgeIndex < dataService.Badges.Count; badgeIndex++)
            {
                var badge = dataService.Badges[badgeIndex];
                var playerHasUnlocked = GetHasPlayerUnlockedBadge(userBadges, badge);

                if (badge.CategoryID == categoryID)
                {
                    if (badge.IsVisible || playerHasUnlocked)
                    {
                        visibleBadgeCount++;
                    }
                }
            }

            return visibleBadgeCount;
        }

        /// <summary>
        /// The first record with the badge's ID decides; a badge with no record counts as not
        /// owned.
        /// </summary>
        private static bool GetHasPlayerUnlockedBadge(UserBadgeData[] userBadges, Badge badge)
        {
            for (int entryIndex = 0; entryIndex < userBadges.Length; entryIndex++)
            {
                UserBadgeData userData = userBadges[entryIndex];
                if (badge.ID == userData.ID)
                {
                    return userData.IsOwned;
                }
            }

            return false;
        }

        /// <summary>
        /// Goes through the entry's own click handling, stopping at the first entry with that ID.
        /// </summary>
        public void Equip(int badgeID)
        {
            for (int badgeIndex = 0; badgeIndex < _badgeEntries.Count; badgeIndex++)
            {
                var entry = _badgeEntries[badgeIndex];
                if (entry.BadgeID == badgeID)
                {
                    entry.OnClicked();
                    break;
                }
            }
        }
    }
}
