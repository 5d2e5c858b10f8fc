/*
 * Fills the end-of-round loadout panel. For each loadout that has a matching serialized entry, it
 * passes a label, the loadout's primary and secondary weapon types, the previous and new player
 * weapon states, and the data service's weapon list to that entry. One set of weapon type IDs is
 * created per call and shared by every entry, so a weapon that appears in several loadouts is
 * treated as levelled only once. Initialize only logs when injection left the data service unset,
 * and OnDestroy drops the reference.
 */
using System.Collections.Generic;
using NorviRio.Core;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using UnityEngine;

namespace Source.Game.UI.Menus.Lobby.EndRound
{
    public sealed class LoadoutContentsView : SYBEVANBehaviour, IInitialize
    {
        private const string LoadoutPrefix = "LOADOUT ";

        [SerializeField]
        private LoadoutEntry[] _entries;

        private IDataService _dataService;

        [Inject]
        public IDataService DataService
        {
            set
            {
                _dataService = value;
            }
        }

        public void Initialize()
        {
            if (_dataService == null)
            {
                LogError(
                    "_dataService is null!");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _dataService = null;
        }

        public void Populate(
            LoadoutInfo[] loadouts,
            Dictionary<int, PlayerWeaponType> oldWeaponTypes,
            PlayerWeaponType[] newWeaponTypes,
            int newRank)
        {
            if (_entries != null && loadouts != null)
            {
                // Only as many loadouts are shown as there are both entries and loadouts. For
                // example, 3 entries and 5 loadouts fill entries 0 to 2, while 5 entries and 2
                // loadouts leave entries 2 to 4 as they were.
                int index = Mathf.Min(
                    _entries.Length,
                    loadouts.Length);

                // This set is created once, outside the loop, so LoadoutEntry can mark each weapon
                // type ID the first time it meets it. Later loadouts that carry the same weapon
                // find it already present and do not replay the level change.
                var leveledWeaponTypes = new HashSet<int>();

                for (int i = 0; i < index; ++i)
                {
                    // Labels are one-based, so index 0 becomes "LOADOUT 1".
                    string name = LoadoutPrefix + (i + 1);

                    var primaryWeaponType = loadouts[i]
                        .PrimaryWeapon.WeaponType;

                    var secondaryWeaponType = loadouts[i]
                        .SecondaryWeapon.WeaponType;

                    // A loadout missing either weapon type is skipped entirely. Its entry keeps
                    // whatever it showed before and adds nothing to the shared set.
                    if (primaryWeaponType != null
                        && secondaryWeaponType != null)
                    {
                        _entries[i].Populate(
                            _dataService.Weapons,
                            leveledWeaponTypes,
                            name,
                            primaryWeaponType,
                            secondaryWeaponType,
                            oldWeaponTypes,
                            newWeaponTypes);
                    }
                }
            }
        }
    }
}
