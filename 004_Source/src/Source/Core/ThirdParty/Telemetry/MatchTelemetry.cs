/*
 * Collects per-match telemetry for the local player and serializes it to compact JSON with short
 * property keys, while JsonIgnore fields hold working state that never leaves the process. A match
 * is driven by calls in order: SetLoadouts supplies the three loadouts, SelectLoadout picks the
 * active one, and each Spawn, Kill and Die updates counters on that loadout and its weapons.
 * ToJson computes the average life time before serializing. TypeSummaries folds the six weapons
 * into per-type totals. Reset clears counters for the next match while keeping the loadout
 * objects.
 */
using System;
using NorviRio.Core;
using Newtonsoft.Json;

namespace Source.Core.ThirdParty.Telemetry
{
    public class ItemTelemetry
    {
        [JsonProperty(PropertyName = "t")] public int Type;
        [JsonProperty(PropertyName = "id")] public int Id;
        [JsonProperty(PropertyName = "amt")] public int ItemAmount;

        public string ToJson() => JsonConvert.SerializeObject(this);
    }
    
    public class MatchTelemetry
    {
        [JsonProperty(PropertyName = "f")] public int Finished;
        [JsonProperty(PropertyName = "m")] public string Map;
        [JsonProperty(PropertyName = "c")] public int IsCustom;
        /// <summary>
        /// Fields defaulting to -1 are serialized as-is, so -1 appears in the JSON for any value
        /// that was never set.
        /// </summary>
        [JsonProperty(PropertyName = "tLS")] public double TimeLeftStart = -1;
        [JsonProperty(PropertyName = "tLE")] public double TimeLeftEnd = -1;
        [JsonProperty(PropertyName = "t")] public int Team = -1;
        [JsonProperty(PropertyName = "t1S")] public int T1Score;
        [JsonProperty(PropertyName = "t2S")] public int T2Score;
        [JsonProperty(PropertyName = "pL")] public int PlayerLvl = -1;
        [JsonProperty(PropertyName = "pLD")] public int PlayerLvlDelta = -1;
        [JsonProperty(PropertyName = "v")] public int Valor = -1;
        [JsonProperty(PropertyName = "vD")] public int ValorDelta = -1;
        [JsonProperty(PropertyName = "j")] public int Joined;
        [JsonProperty(PropertyName = "hB")] public int HadBounty = -1;
        [JsonProperty(PropertyName = "kB")] public int KilledBounty = -1;
        [JsonProperty(PropertyName = "bP")] public int BountyPackId = -1;
        [JsonProperty(PropertyName = "l1")] public MatchLoadoutTelemetry LoadoutOne;
        [JsonProperty(PropertyName = "l2")] public MatchLoadoutTelemetry LoadoutTwo;
        [JsonProperty(PropertyName = "l3")] public MatchLoadoutTelemetry LoadoutThree;
        [JsonProperty(PropertyName = "pK")] public int PerkKills;
        [JsonProperty(PropertyName = "p")] public int PerkId = -1;
        [JsonProperty(PropertyName = "aKT")] public float AvgKillTime = -1;
        [JsonProperty(PropertyName = "md")] public int Mode = -1;
        
        /// <summary>
        /// These are excluded from the JSON; Spawns starts at -1 so the first Spawn call can tell
        /// it has never run.
        /// </summary>
        [JsonIgnore] public bool IsSpectating = true;
        [JsonIgnore] public GameState LastGameState;

        [JsonIgnore] public int LeftSec = -1;
        [JsonIgnore] public int Spawns = -1;
        
        /// <summary>
        /// Kill and Die return without recording anything while this is false.
        /// </summary>
        [JsonIgnore] public bool HasLocalPlayerLoadouts => LoadoutOne != null && LoadoutTwo != null && LoadoutThree != null;

        public MatchTelemetry()
        {
            _killTimes = new System.Collections.Generic.List<int>();
        }

        /// <summary>
        /// All three arguments are dereferenced, so none may be null. _weapons keeps references to
        /// the same weapon objects in the order one primary, one secondary, two primary, two
        /// secondary, three primary, three secondary, so counters raised through the loadouts are
        /// what TypeSummaries reads.
        /// </summary>
        public void SetLoadouts(MatchLoadoutTelemetry one, MatchLoadoutTelemetry two, MatchLoadoutTelemetry three)
        {
            LoadoutOne = one;
            LoadoutTwo = two;
            LoadoutThree = three;
            _weapons = new[] {LoadoutOne.Primary, LoadoutOne.Secondary, LoadoutTwo.Primary, LoadoutTwo.Secondary, LoadoutThree.Primary, LoadoutThree.Secondary};
        }

        /// <summary>
        /// Moves Spawns from -1 to 1 on the first call, then counts up. It stamps the spawn time
        /// that Die measures from and credits a pick to the active loadout and both its weapons.
        /// _loadoutIdx starts at 0, so before any SelectLoadout the first loadout is credited; an
        /// index outside 0 to 2 counts the spawn but credits no loadout.
        /// </summary>
        public void Spawn()
        {
            if (Spawns == -1)
            {
                Spawns = 1;
            }
            else
            {
                Spawns++;
            }
            
            _spawnTime = DateTime.Now;
            switch (_loadoutIdx)
            {
                case 0:
                    if (LoadoutOne != null)
                    {
                        LoadoutOne.Picks++;
                        LoadoutOne.Primary.Picks++;
                        LoadoutOne.Secondary.Picks++;
                    }
                    break;
                case 1:
                    if (LoadoutTwo != null)
                    {
                        LoadoutTwo.Picks++;
                        LoadoutTwo.Primary.Picks++;
                        LoadoutTwo.Secondary.Picks++;
                    }
                    break;
                case 2:
                    if (LoadoutThree != null)
                    {
                        LoadoutThree.Picks++;
                        LoadoutThree.Primary.Picks++;
                        LoadoutThree.Secondary.Picks++;
                    }
                    break;
            }
        }

        /// <summary>
        /// Compares id against the six weapon Ids in fixed order and credits only the first match.
        /// For example, if id 7 is both LoadoutTwo.Secondary and LoadoutThree.Primary, only
        /// LoadoutTwo.Secondary gains the kill. An id matching no weapon is counted as a perk kill.
        /// </summary>
        public void Kill(int id)
        {
            if (LoadoutOne == null || LoadoutTwo == null || LoadoutThree == null) return;
            
            if (LoadoutOne.Primary.Id == id)
            {
                LoadoutOne.Primary.Kills++;
            } 
            else if (LoadoutOne.Secondary.Id == id) 
            {
                LoadoutOne.Secondary.Kills++;
            }
            else if (LoadoutTwo.Primary.Id == id) 
            {
                LoadoutTwo.Primary.Kills++;
            }
            else if (LoadoutTwo.Secondary.Id == id)
            {
                LoadoutTwo.Secondary.Kills++;
            }
            else if (LoadoutThree.Primary.Id == id)
            {
                LoadoutThree.Primary.Kills++;
            }
            else if (LoadoutThree.Secondary.Id == id)
            {
                LoadoutThree.Secondary.Kills++;
            }
            else
            {
                PerkKills++;
            }
        }

        /// <summary>
        /// Stores the whole milliseconds since the last Spawn. The cast truncates, so a life of
        /// 2345.9 ms is kept as 2345. It then adds a death to the active loadout and both its
        /// weapons.
        /// </summary>
        public void Die()
        {
            if (LoadoutOne == null || LoadoutTwo == null || LoadoutThree == null) return;
            
            _killTimes.Add((int)(DateTime.Now - _spawnTime).TotalMilliseconds);
            switch (_loadoutIdx)
            {
                case 0:
                    LoadoutOne.Deaths++;
                    LoadoutOne.Primary.Deaths++;
                    LoadoutOne.Secondary.Deaths++;
                    break;
                case 1:
                    LoadoutTwo.Deaths++;
                    LoadoutTwo.Primary.Deaths++;
                    LoadoutTwo.Secondary.Deaths++;
                    break;
                case 2:
                    LoadoutThree.Deaths++;
                    LoadoutThree.Primary.Deaths++;
                    LoadoutThree.Secondary.Deaths++;
                    break;
            }
        }

        public void SelectLoadout(int loadoutIdx)
        {
            _loadoutIdx = loadoutIdx;
        }

        /// <summary>
        /// Writes the mean of the stored life times into AvgKillTime before serializing. For
        /// example, 2000, 3000 and 4500 give 9500 / 3 ≈ 3166.67. With no deaths, AvgKillTime keeps
        /// its current value, -1 after a Reset.
        /// </summary>
        public string ToJson()
        {
            if (_killTimes.Count > 0)
            {
                float time = 0;
                for (int i = 0; i < _killTimes.Count; i++)
                {
                    int kt = _killTimes[i];
                    time += kt;
                }
                AvgKillTime = time / _killTimes.Count;
            }

            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Only these counters are cleared; Map, Team, scores, levels, bounty fields and the
        /// selected loadout index keep their values, and the same loadout objects are reused.
        /// </summary>
        public void Reset()
        {
            TimeLeftStart = -1;
            TimeLeftEnd = -1;
            AvgKillTime = -1;
            Spawns = -1;
            LoadoutOne?.Reset();
            LoadoutTwo?.Reset();
            LoadoutThree?.Reset();
            _killTimes = new System.Collections.Generic.List<int>();
        }

        /// <summary>
        /// Groups the six weapons by TypeId, summing Picks into Spawns, Deaths and Kills; Lvl and
        /// LvlDelta come from the first weapon of each type in _weapons order. For example, two
        /// weapons of type 3 with picks 2 and 1 and kills 1 and 4 give one summary with ID 3,
        /// Spawns 3 and Kills 5. Before SetLoadouts this returns an empty array.
        /// </summary>
        public ItemSummary[] TypeSummaries()
        {
            var counts = new System.Collections.Generic.Dictionary<int, ItemSummary>();
            if (_weapons != null && _weapons.Length > 0)
            {
                for (int i = 0; i < _weapons.Length; i++)
                {
                    var weapon = _weapons[i];
                    int key = weapon.TypeId;
                    // ItemSummary is a class, so changing value updates the entry already held in
                    // the dictionary.
                    if (counts.TryGetValue(key, out var value))
                    {
                        value.Spawns += weapon.Picks;
                        value.Deaths += weapon.Deaths;
                        value.Kills += weapon.Kills;
                    }
                    else
                    {
                        counts.Add(key, new ItemSummary()
                        {
                            ID = weapon.TypeId,
                            Spawns = weapon.Picks,
                            Deaths = weapon.Deaths,
                            Kills = weapon.Kills,
                            Lvl = weapon.Lvl,
                            LvlDelta = weapon.LvlDelta,
                        });
                    }
                }
            }

            var keyValuePairs = new ItemSummary[counts.Count];
            counts.Values.CopyTo(keyValuePairs,  0);
            return keyValuePairs;
        }

        /// <summary>
        /// Equal scores give "T". Otherwise team 1 wins when T1Score is higher, and any other Team
        /// value wins when T2Score is higher. For example, Team 2 with a score of 5 to 3 gives "L",
        /// and the default Team of -1 with T2 ahead gives "W".
        /// </summary>
        public string WinLossTie()
        {
            if (T1Score == T2Score)
            {
                return "T";
            }

            bool isT1Higher = T1Score > T2Score;
            bool isWin = (Team == 1) ? isT1Higher : !isT1Higher;
            return isWin ? "W" : "L";
        }

        // Not exported
        private MatchWeaponTelemetry[] _weapons;
        /// <summary>
        /// Set by Spawn and read by Die to measure each life.
        /// </summary>
        private DateTime _spawnTime;
        /// <summary>
        /// Chooses which loadout Spawn and Die credit; set only through SelectLoadout.
        /// </summary>
        private int _loadoutIdx;
        /// <summary>
        /// Milliseconds of each recorded life, averaged by ToJson and replaced with a new list by
        /// Reset.
        /// </summary>
        private System.Collections.Generic.List<int> _killTimes;
        private bool _hadBounty;
    }

    /// <summary>
    /// Primary and Secondary are created with the loadout, so Spawn, Kill and Die can dereference
    /// them unless they are reassigned to null.
    /// </summary>
    public class MatchLoadoutTelemetry
    {
        [JsonProperty(PropertyName = "p")] public int Picks;
        [JsonProperty(PropertyName = "d")] public int Deaths;
        [JsonProperty(PropertyName = "pW")] public MatchWeaponTelemetry Primary = new MatchWeaponTelemetry();
        [JsonProperty(PropertyName = "sW")] public MatchWeaponTelemetry Secondary = new MatchWeaponTelemetry();

        public void Reset()
        {
            Picks = 0;
            Deaths = 0;
            Primary.Reset();
            Secondary.Reset();
        }
    }

    public class MatchWeaponTelemetry
    {
        [JsonProperty(PropertyName = "i")] public int Id;
        [JsonProperty(PropertyName = "tI")] public int TypeId;
        [JsonProperty(PropertyName = "k")] public int Kills;
        [JsonProperty(PropertyName = "l")] public int Lvl;
        [JsonProperty(PropertyName = "lD")] public int LvlDelta;
        /// <summary>
        /// Kept out of the JSON; these feed only the per-type totals built by TypeSummaries.
        /// </summary>
        [JsonIgnore]public int Picks;
        [JsonIgnore]public int Deaths;

        /// <summary>
        /// Clears only Kills; Id, TypeId, levels, Picks and Deaths keep their values.
        /// </summary>
        public void Reset()
        {
            Kills = 0;
        }
    }

    /// <summary>
    /// Per-type totals built by TypeSummaries, where Spawns holds the summed weapon Picks.
    /// </summary>
    public class ItemSummary
    {
        public int ID;
        public int Spawns;
        public int Deaths;
        public int Kills;
        public int Lvl;
        public int LvlDelta;
    }
}
