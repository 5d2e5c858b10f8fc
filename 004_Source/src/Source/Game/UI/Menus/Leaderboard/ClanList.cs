/*
 * Builds the clan leaderboard rows from an array of clans. Each row comes from the injected entry
 * factory, and all rows go back to it before every rebuild. Rank comes from the array position, so
 * the clan at index 0 is rank 1, and a null entry leaves a gap in the ranks. The local player's
 * clan is found by comparing ClanID with the player profile, which sets the highlight flag.
 */
using System.Collections.Generic;
using Source.Core.Caches;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses.User;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using UnityEngine;

namespace Source.Game.UI.Menus.Leaderboard
{
    /// <summary>
    /// The leaderboard's clan tab: one pooled row per clan, in the order given, which is rank
    /// order, so the first clan is rank 1. The local player's clan is highlighted.
    /// </summary>
    public sealed class ClanList : SYBEVANBehaviour
    {
        [SerializeField]
        private Transform _contentRoot;

        [Inject]
        private LeaderboardClanEntryFactory EntryFactory { get; set; }

        [Inject]
        private IPlayerCache PlayerCache { get; set; }

        private readonly List<LeaderboardClanEntry> _entries = new List<LeaderboardClanEntry>();

        public int Count => _entries.Count;

        public void Populate(ClanData[] clans)
        {
            Clear();

            if (clans == null || EntryFactory == null)
            {
                return;
            }

            // 0 means no clan, so a player without a clan highlights no row, even if some clan
            // carries ID 0.
            int localClanID = PlayerCache?.UserData?.Profile?.ClanID ?? 0;

            for (int i = 0; i < clans.Length; i++)
            {
                ClanData clan = clans[i];
                if (clan == null)
                {
                    continue;
                }

                LeaderboardClanEntry entry = EntryFactory.Spawn();
                // Falls back to this object when no content root is set. Passing false keeps the
                // row's local layout values rather than its world position.
                entry.transform.SetParent(_contentRoot != null ? _contentRoot : transform, false);
                // Appending each row keeps the sibling order the same as the rank order.
                entry.transform.SetAsLastSibling();
                entry.gameObject.SetActive(true);
                _entries.Add(entry);

                entry.Populate(new ClanProfile
                {
                    rank = i + 1,
                    ClanID = clan.ClanID,
                    Name = clan.Name,
                    MemberAmount = clan.MemberAmount,
                    Valor = clan.Valor,
                    Tag = clan.tag,
                    TagSymbol = clan.TagSymbol,
                    TagColor1 = clan.TagColor1,
                    TagColor2 = clan.TagColor2
                }, localClanID != 0 && clan.ClanID == localClanID);
            }
        }

        public void Clear()
        {
            for (int i = 0; i < _entries.Count; i++)
            {
                EntryFactory?.Despawn(_entries[i]);
            }

            _entries.Clear();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _entries.Clear();
        }
    }
}
