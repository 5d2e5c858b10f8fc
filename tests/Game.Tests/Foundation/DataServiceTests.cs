using Newtonsoft.Json;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Xunit;

namespace Game.Tests.Foundation
{
    public sealed class DataServiceTests
    {
        /// <summary>
        /// Fixture: map 10 appears twice to trigger the duplicate error. Challenge levels 3 + 5 =
        /// 8, "10,11" parses to [10, 11], and the goal is keyed by weapon_level_id 2.
        /// </summary>
        private const string StaticDataJson = @"{
            ""avatars"": [ { ""id"": 1 } ],
            ""badges"": [ { ""id"": 2 } ],
            ""badgecategories"": [ { ""id"": 3 } ],
            ""challenges"": [ { ""id"": 4, ""levels"": 3 }, { ""id"": 5, ""levels"": 5 } ],
            ""challengecategories"": [ { ""id"": 6 } ],
            ""gamemodes"": [ { ""id"": 7, ""name"": ""Deathmatch"", ""map_list"": ""10,11"" } ],
            ""levels"": [ { ""id"": 8 } ],
            ""maps"": [ { ""id"": 10 }, { ""id"": 11 }, { ""id"": 10 } ],
            ""medals"": [ { ""id"": 12 } ],
            ""medalcategories"": [ { ""id"": 13 } ],
            ""perks"": [ { ""id"": 14 } ],
            ""perkcategories"": [ { ""id"": 15 } ],
            ""playlists"": [ { ""id"": 16 } ],
            ""rarities"": [ { ""id"": 17 } ],
            ""weapontypes"": [ { ""id"": 18, ""name"": ""Rifle"" } ],
            ""weaponcategories"": [ { ""id"": 19 } ],
            ""weapons"": [ { ""id"": 20, ""name"": ""Rifle Mk1"", ""weapon_type_id"": 18 } ],
            ""weapongoals"": [ { ""weapon_type_id"": 18, ""weapon_level_id"": 2, ""xp_required"": 500 } ],
            ""packs"": [ { ""id"": 21 } ],
            ""cdn_url"": ""http://127.0.0.1/cdn""
        }";

        [Fact]
        public void TheShippedStaticDataHasABaseWeaponForEveryWeaponType()
        {
            var data = new DataService(new RecordingLog());
            // Reads the real StaticData.json from the repository root, so moving that file fails
            // this test.
            data.Configure(JsonConvert.DeserializeObject<StaticData>(System.IO.File.ReadAllText(System.IO.Path.Combine(Client.MenusBadgesTests.Root(), "004_Source/src/Resources/StaticData.json"))));

            foreach (WeaponType type in data.WeaponTypes)
            {
                Weapon weapon = data.GetBaseWeapon(type.ID);
                Assert.True(weapon != null, "no base weapon for " + type.Name);
                // Every weapon type needs a base weapon whose WeaponTypeID points back to that
                // type.
                Assert.Equal(type.ID, weapon.WeaponTypeID);
            }
        }

        [Fact]
        public void ConfigureIndexesTheStaticDataForEachLookup()
        {
            var log = new RecordingLog();
            var data = new DataService(log);

            data.Configure(JsonConvert.DeserializeObject<StaticData>(StaticDataJson));

            Assert.Equal(1, data.GetAvatar(1).ID);
            Assert.Equal(2, data.GetBadge(2).ID);
            Assert.Equal(3, data.GetBadgeCategory(3).ID);
            Assert.Equal(4, data.GetChallenge(4).ID);
            Assert.Equal(6, data.GetChallengeCategory(6).ID);
            Assert.Equal("Deathmatch", data.GetGameMode(7).Name);
            Assert.Equal(8, data.GetLevel(8).ID);
            Assert.Equal(10, data.GetMap(10).ID);
            Assert.Equal(12, data.GetMedal(12).ID);
            Assert.Equal(13, data.GetMedalCategory(13).ID);
            Assert.Equal(14, data.GetPerk(14).ID);
            Assert.Equal(15, data.GetPerkCategory(15).ID);
            Assert.Equal(16, data.GetPlaylist(16).ID);
            Assert.Equal(17, data.GetRarity(17).ID);
            Assert.Equal(18, data.GetWeaponType(18).ID);
            Assert.Equal(19, data.GetWeaponCategory(19).ID);
            Assert.Equal(21, data.GetPack(21).ID);
            // An unknown ID returns null rather than throwing.
            Assert.Null(data.GetMap(99));
            Assert.Equal("http://127.0.0.1/cdn", data.CDNURL);
        }

        [Fact]
        public void ConfigureLinksWeaponsGoalsAndMapsAndSumsChallengeLevels()
        {
            var log = new RecordingLog();
            var data = new DataService(log);

            data.Configure(JsonConvert.DeserializeObject<StaticData>(StaticDataJson));

            Weapon rifle = data.GetWeapon(20);
            Assert.Same(data.GetWeaponType(18), rifle.WeaponType);
            Assert.Same(rifle, data.GetBaseWeapon(18));
            // Goals are indexed by weapon_level_id (2), not by list position.
            Assert.Equal(500, data.GetWeaponType(18).WeaponGoals[2].XPRequired);
            Assert.Equal(new[] { 10, 11 }, data.GetGameMode(7).ParsedMapIDs);
            Assert.Equal(8, data.TotalChallengeLevelCount);
            // The duplicate map ID is logged as an error rather than thrown, and configuration
            // carries on.
            Assert.Contains(log.Errors, e => e.StartsWith("Duplicate data found") && e.Contains("ID: 10"));
        }
    }
}
