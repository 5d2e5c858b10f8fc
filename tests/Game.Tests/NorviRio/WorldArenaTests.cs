/*
 * Tests how the Arena loads a scene and answers queries on it: anchors found by type or by tag,
 * the kill height, bounds, the navigation graph, box queries for jump pads, ray casts and circle
 * sweeps filtered by group masks, and reloading one scene over another. Two helpers build each
 * Arena, one from the shipped Temple asset and one from inline JSON text. The movement and
 * pathfinding tests reuse LoadMap for their own small maps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NorviRio.Core;
using Source.Core.StorageServices;
using Xunit;

namespace Game.Tests.NorviRio
{
    public sealed class WorldArenaTests
    {
        /// <summary>
        /// Reads the shipped map the way NorviRioCore.LoadMap does: "Arena/{asset}.dat" from the
        /// Content location of a storage rooted at the folder that ships it.
        /// </summary>
        internal static Arena LoadShippedMap(string asset)
        {
            // Walks up the parent folders from the test output directory until it reaches the one
            // holding Game.csproj, which is the root the Resources path below is built from. If no
            // parent holds it, GetDirectoryName reaches null and Path.Combine throws.
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Game.csproj")))
            {
                dir = Path.GetDirectoryName(dir);
            }

            var storage = new StorageService(Path.Combine(dir, "004_Source", "src", "NorviRio", "Resources"), Path.GetTempPath());
            StorageResponse response = storage.ReadBytes(out byte[] data, LocationDirectory.Content, string.Format("Arena/{0}.dat", asset));
            // Asserts success before parsing, with the storage message as the failure text, so a
            // missing asset fails here and not inside LoadScene.
            Assert.True(response.Code == StatusCode.Success, response.Message);

            var arena = new Arena();
            arena.LoadScene(data);
            return arena;
        }

        /// <summary>
        /// Inline maps go through the same byte-array LoadScene entry point, encoded as UTF-8.
        /// </summary>
        internal static Arena LoadMap(string json)
        {
            var arena = new Arena();
            arena.LoadScene(Encoding.UTF8.GetBytes(json));
            return arena;
        }

        [Fact]
        public void ShippedMapLoadsWithItsAnchorsFoundByTypeAndTag()
        {
            Arena arena = LoadShippedMap("Temple");

            var spawns = new List<PlayerSpawnAnchor>();
            arena.FindAnchorsOfType(spawns);
            var items = new List<ItemSpawnAnchor>();
            arena.FindAnchorsOfType(items);
            var bombSpawns = new List<SceneAnchor>();
            arena.FindAnchorsWithTag("BombSpawn", bombSpawns);
            var fuelSpawns = new List<SceneAnchor>();
            arena.FindAnchorsWithTag("FuelSpawn", fuelSpawns);
            var captures = new List<BombCaptureAnchor>();
            arena.FindAnchorsOfType(captures);

            Assert.Contains(spawns, s => s.Team == GameTeam.Team1);
            Assert.Contains(spawns, s => s.Team == GameTeam.Team2);
            Assert.Contains(items, i => i.ItemType == SpawnItemType.Health && i.RespawnTime > 0);
            Assert.Single(bombSpawns);
            Assert.Single(fuelSpawns);
            Assert.Equal(2, captures.Count);
            Assert.NotNull(arena.KillHeightAnchor);
            // The kill height anchor must sit below the lowest point of the map's bounds, so
            // anything falling off the map crosses it.
            Assert.True(arena.KillHeightAnchor.Position.Y < arena.Bounds.Min.Y);
            Assert.NotEmpty(arena.NavGraph.Graph);

            // Jump pads are found by the box around a character, not by distance.
            var jumpers = new List<JumpAnchor>();
            // The query box is centred at (4, 5) with extents of one unit on each axis, and
            // exactly one jump pad overlaps it.
            arena.QueryJumpers(jumpers, new AABB2D { Center = new Vector2D(4f, 5f), Extents = Vector2D.One });
            Assert.Single(jumpers);
        }

        [Fact]
        public void RayAndCircleSweepHitTheMapAtThePointAndNormalOfTheSurface()
        {
            Arena arena = LoadShippedMap("Temple");

            // Straight down onto the left floor, whose top is y = 4.
            Vector2D start = new Vector2D(10f, 10f);
            Vector2D end = new Vector2D(10f, -10f);
            // The ray runs from y = 10 to y = -10 and meets the floor top at y = 4, so the
            // reported Distance of 6 is in world units, not a fraction of the ray.
            Assert.True(arena.Raycast(ref start, ref end, CollisionUtils.ALL_COLLIDERS, out RayHit2D ray));
            Assert.Equal(10f, ray.Point.X, 3);
            Assert.Equal(4f, ray.Point.Y, 3);
            Assert.Equal(0f, ray.Normal.X, 3);
            Assert.Equal(1f, ray.Normal.Y, 3);
            Assert.Equal(6f, ray.Distance, 3);
            Assert.IsAssignableFrom<IStaticCollider>(ray.HitCollider);

            // A circle of radius 1 falling onto the left ramp, from (30, 4) up to (40, 8).
            start = new Vector2D(35f, 14f);
            end = new Vector2D(35f, 0f);
            Assert.True(arena.SweepCircle(ref start, ref end, 1f, CollisionUtils.ALL_COLLIDERS, out RayHit2D sweep));
            // The ramp rises 4 over a run of 10, so its upward normal is (-4, 10) over the square
            // root of 116, about (-0.371, 0.928).
            float length = (float)Math.Sqrt(10 * 10 + 4 * 4);
            Assert.Equal(-4f / length, sweep.Normal.X, 3);
            Assert.Equal(10f / length, sweep.Normal.Y, 3);
            // The contact lies on the ramp, one radius from the centre where the sweep stopped.
            Vector2D center = start + new Vector2D(0f, -sweep.Distance);
            Assert.Equal(1f, (center - sweep.Point).Magnitude, 3);
            // The ramp's top line is y = 4 + 0.4 (x - 30), so the contact point must satisfy it;
            // at x = 35 that would give y = 6.
            Assert.Equal(4f + (sweep.Point.X - 30f) * 0.4f, sweep.Point.Y, 3);
        }

        [Fact]
        public void ARayMissesTheGapAndIgnoresGroupsOutsideItsMask()
        {
            // Both boxes span x from 0 to 10; the glass sits above the floor and is in group 16.
            Arena arena = LoadMap(@"{ ""Colliders"": [
                { ""Name"": ""Floor"", ""Points"": [[0, 0], [10, 0], [10, 1], [0, 1]] },
                { ""Name"": ""Glass"", ""Group"": 16, ""Points"": [[0, 5], [10, 5], [10, 6], [0, 6]] } ] }");

            Vector2D start = new Vector2D(5f, 10f);
            Vector2D end = new Vector2D(5f, -10f);
            Assert.True(arena.Raycast(ref start, ref end, CollisionGroupMask.All, out RayHit2D all));
            // With every group enabled, the ray coming down from y = 10 meets the glass top at y =
            // 6 first.
            Assert.Equal(6f, all.Point.Y, 3);

            // Projectiles cast with group 16 masked out and pass the glass.
            Assert.True(arena.Raycast(ref start, ref end, CollisionGroupMask.All & ~CollisionGroupMask.Projectile, out RayHit2D shot));
            // With the glass's group masked out, the same ray passes it and stops on the floor top
            // at y = 1.
            Assert.Equal(1f, shot.Point.Y, 3);

            // At x = 20 the ray lies outside both boxes, so it hits nothing and Raycast returns
            // false.
            Vector2D outsideStart = new Vector2D(20f, 10f);
            Vector2D outsideEnd = new Vector2D(20f, -10f);
            Assert.False(arena.Raycast(ref outsideStart, ref outsideEnd, CollisionGroupMask.All, out _));
        }

        [Fact]
        public void ACircleTouchingASurfaceHitsOnlyWhileMovingIntoIt()
        {
            // The box top is at y = 1, so a circle of radius 1 centred at y = 1.5 already overlaps
            // it by 0.5.
            Arena arena = LoadMap(@"{ ""Colliders"": [ { ""Points"": [[0, 0], [10, 0], [10, 1], [0, 1]] } ] }");

            Vector2D start = new Vector2D(5f, 1.5f);
            Vector2D up = new Vector2D(5f, 5f);
            Vector2D down = new Vector2D(5f, -2f);

            // Moving up carries the circle away from the surface it overlaps, so no hit is
            // reported.
            Assert.False(arena.SweepCircle(ref start, ref up, 1f, CollisionUtils.ALL_COLLIDERS, out _));
            Assert.True(arena.SweepCircle(ref start, ref down, 1f, CollisionUtils.ALL_COLLIDERS, out RayHit2D hit));
            // Moving down into the surface it already touches gives a hit at distance 0.
            Assert.Equal(0f, hit.Distance, 3);
        }

        [Fact]
        public void LoadingASceneReplacesThePreviousOne()
        {
            Arena arena = LoadShippedMap("Temple");
            // The replacement scene is a single triangle with no anchors and no nav graph,
            // spanning x from 0 to 1.
            arena.LoadScene(Encoding.UTF8.GetBytes(@"{ ""Colliders"": [ { ""Points"": [[0, 0], [1, 0], [1, 1]] } ] }"));

            var spawns = new List<PlayerSpawnAnchor>();
            arena.FindAnchorsOfType(spawns);
            Assert.Empty(spawns);
            Assert.Null(arena.KillHeightAnchor);
            Assert.Empty(arena.NavGraph.Graph);
            // Every result from Temple is gone, and the bounds now end at the triangle's right
            // edge, x = 1.
            Assert.Equal(1f, arena.Bounds.Max.X, 3);
        }
    }
}
