/*
 * Tests CharacterController2D on a small inline room: falling and landing, being stopped by a
 * wall, hitting a ceiling, steep ground, and snapping down onto ground. Each test steps the
 * character with Move and then checks the contact flags and the final position. From the asserted
 * rest heights, the character rests 0.5 above the surfaces it touches.
 */
using NorviRio.Core;
using Xunit;

namespace Game.Tests.NorviRio
{
    public sealed class WorldMovementTests
    {
        /// <summary>
        /// The floor top is y = 2 across x 0 to 40. The wall fills x 30 to 32. The platform's
        /// underside is y = 10 and its top y = 11 over x 5 to 15. The steep triangle rises from
        /// (24, 2) to (20, 12), which is 10 up for every 4 across.
        /// </summary>
        private const string Room = @"{ ""Colliders"": [
            { ""Name"": ""Floor"", ""Points"": [[0, 0], [40, 0], [40, 2], [0, 2]] },
            { ""Name"": ""Wall"", ""Points"": [[30, 2], [32, 2], [32, 20], [30, 20]] },
            { ""Name"": ""Platform"", ""Points"": [[5, 10], [15, 10], [15, 11], [5, 11]] },
            { ""Name"": ""Steep"", ""Points"": [[20, 2], [24, 2], [20, 12]] } ] }";

        [Fact]
        public void ACharacterFallsOntoAPlatformAndStopsOnTheGround()
        {
            var character = new CharacterController2D(WorldArenaTests.LoadMap(Room), 0.5f);
            character.Position = new Vector2D(10f, 20f);

            // The steps ask for 40 units of drop, far more than the 8.5 from y = 20 to the resting
            // height of 11.5, so the character lands and keeps pressing into the platform.
            for (int i = 0; i < 100; i++)
            {
                character.Move(new Vector2D(0f, -0.4f), true, false);
            }

            Assert.True(character.HitGround);
            Assert.False(character.HitCeiling);
            Assert.Equal(1f, character.GroundNormal.Y, 3);
            Assert.Equal(0f, character.Slope, 3);
            Assert.Equal(10f, character.Position.X, 3);
            // The platform top at 11 plus 0.5 gives 11.5; the small upper allowance leaves room
            // for a gap above the surface.
            Assert.InRange(character.Position.Y, 11.5f, 11.55f);
        }

        [Fact]
        public void ACharacterIsStoppedByAWallAndKeepsItsVerticalMotion()
        {
            var character = new CharacterController2D(WorldArenaTests.LoadMap(Room), 0.5f);
            character.Position = new Vector2D(27f, 8f);

            // The move of 5 to the right from x = 27 would pass the wall face at x = 30, so the
            // character stops at 30 - 0.5 = 29.5, while the drop of 1 takes y from 8 to 7.
            character.Move(new Vector2D(5f, -1f), true, false);

            Assert.True(character.Collided);
            Assert.False(character.HitGround);
            Assert.Equal(-1f, character.SurfaceNormal.X, 3);
            Assert.InRange(character.Position.X, 29.45f, 29.5f);
            // The move slides down the wall: the full drop is made.
            Assert.Equal(7f, character.Position.Y, 2);
        }

        [Fact]
        public void ARisingCharacterStopsUnderACeiling()
        {
            var character = new CharacterController2D(WorldArenaTests.LoadMap(Room), 0.5f);
            character.Position = new Vector2D(10f, 8f);

            // Rising 3 from y = 8 would reach 11, but the platform underside at 10 stops the
            // character at 10 - 0.5 = 9.5.
            character.Move(new Vector2D(0f, 3f), true, false);

            Assert.True(character.HitCeiling);
            Assert.InRange(character.Position.Y, 9.45f, 9.5f);
        }

        [Fact]
        public void SteepGroundBlocksLikeAWallUnlessWallsAreOff()
        {
            Arena arena = WorldArenaTests.LoadMap(Room);
            // At x = 22.5 the steep face is at y = 2 + (24 - 22.5) * 2.5 = 5.75, below both
            // characters starting at y = 9. The two differ only in the second Move argument: true
            // for the blocked one, false for the sliding one.
            var blocked = new CharacterController2D(arena, 0.5f) { Position = new Vector2D(22.5f, 9f) };
            var sliding = new CharacterController2D(arena, 0.5f) { Position = new Vector2D(22.5f, 9f) };

            for (int i = 0; i < 10; i++)
            {
                blocked.Move(new Vector2D(0f, -0.5f), true, false);
                sliding.Move(new Vector2D(0f, -0.5f), false, false);
            }

            // Both stand on the slope; only the one without walls slid down and away from it.
            Assert.True(blocked.HitGround);
            Assert.True(blocked.Slope > 0.9f);
            Assert.True(sliding.Position.X > blocked.Position.X + 0.5f);
            Assert.True(sliding.Position.Y < blocked.Position.Y - 1f);
        }

        [Fact]
        public void StepDownSnapsOnlyOntoGroundWithinReach()
        {
            Arena arena = WorldArenaTests.LoadMap(Room);
            var near = new CharacterController2D(arena, 0.5f) { Position = new Vector2D(10f, 12f) };
            var far = new CharacterController2D(arena, 0.5f) { Position = new Vector2D(10f, 14f) };

            // From y = 12 the rest height of 11.5 is only 0.5 below, within the reach of 1, so the
            // character snaps onto it.
            Assert.True(near.StepDown(1f));
            Assert.InRange(near.Position.Y, 11.5f, 11.55f);
            // From y = 14 the rest height is 2.5 below, out of reach, so StepDown fails and leaves
            // the position unchanged.
            Assert.False(far.StepDown(1f));
            Assert.Equal(14f, far.Position.Y);
        }
    }
}
