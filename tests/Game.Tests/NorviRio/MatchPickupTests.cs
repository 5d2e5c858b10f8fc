/*
 * Plays short matches through MatchHarness to check pickups. Each listed pickup type, dropped on a
 * human's character, must be taken, leave the room, be announced with one pickup message and apply
 * its effect. A bomb carried to a capture point must score for the carrier's team. A fuel cell
 * touched by a character must add to its team's score.
 */
using System;
using System.Collections.Generic;
using Neon.Core;
using NorviRio.Core;
using Xunit;

namespace Game.Tests.NorviRio
{
    public class MatchPickupTests
    {
        /// <summary>
        /// Instantiate looks up each name as an entity type, and the switch below maps it to its
        /// expected effect.
        /// </summary>
        [Theory]
        [InlineData("HealthPickup")]
        [InlineData("ShieldPickup")]
        [InlineData("PerkChargePickup")]
        [InlineData("DoubleDamagePickup")]
        [InlineData("InvisibilityPickup")]
        public void TouchingAPickupGivesItsEffect(string pickupName)
        {
            MatchHarness match = new MatchHarness(1);
            BasePlayerController human = match.AddHuman();
            match.StartProgress();
            CharacterEntity pawn = match.SpawnHuman(human);
            Assert.True(match.RunUntil(() => pawn.CanTakeDamage, 3f));
            // Health drops from 100 to 50 first, so the health pickup has something to restore and
            // must bring it back to 100.
            pawn.ReceiveMessage(new DamageMessage(50, 0f, false, null, null, match.Data.GetWeapon(MatchHarness.RifleID), Vector2D.Zero));
            Assert.Equal(50, pawn.Health);

            // Dropped like a pickup that a character leaves behind: it lasts 15 seconds.
            PickupBase pickup = match.Game.Instantiate<PickupBase>(pickupName);
            pickup.Position = pawn.Position;
            pickup.DespawnTime = match.Game.Engine.NetworkTime + 15.0;
            match.Game.Spawn(pickup);
            NetworkEntityID pickupID = pickup.NetworkID;
            // At the harness's 30 Hz step, 0.2 seconds is about six ticks, in which the overlap
            // must be handled.
            match.Run(0.2f);

            // A taken pickup goes back to the pool its type shares with every match in the
            // process and may already live in another one, so the room is asked, not the object.
            Assert.Null(match.Room.FindByNetworkID(pickupID));
            Assert.Equal(1, match.Room.SentCount((ushort)ArmajetNetworkMessages.MsgPickup));
            Func<bool> effect;
            switch (pickupName)
            {
                case "HealthPickup": effect = () => pawn.Health == 100; break;
                case "ShieldPickup": effect = () => pawn.Shield > 0; break;
                case "PerkChargePickup": effect = () => human.PerkCharge > 0f; break;
                case "DoubleDamagePickup": effect = () => pawn.DoubleDamageEnabled; break;
                // The default case covers InvisibilityPickup, the only name left.
                default: effect = () => pawn.IsInvisible; break;
            }
            Assert.True(effect());
        }

        [Fact]
        public void TheBombCarriedToACapturePointScoresForTheCarriersTeam()
        {
            MatchHarness match = new MatchHarness(4);
            BasePlayerController human = match.AddHuman();
            BotPlayerController bot = match.AddBot();
            match.StartProgress();
            human.Team = GameTeam.Team1;
            bot.Team = GameTeam.Team2;
            ((CharacterEntity)bot.ControlledEntity).DisableInputs = true;
            CharacterEntity carrier = match.SpawnHuman(human);

            List<BombPickup> bombs = new List<BombPickup>();
            Assert.True(match.RunUntil(() =>
            {
                bombs.Clear();
                match.Game.GetEntitiesOfType(bombs);
                // Keeps only the bombs the carrier may pick up now; the wait repeats this scan
                // every tick for up to 15 seconds.
                bombs.RemoveAll(b => !b.CanPickUp(carrier));
                return bombs.Count > 0;
            }, 15f));
            // SetPosition puts the carrier on the bomb directly instead of moving it there through
            // input.
            carrier.SetPosition(bombs[0].Position);
            Assert.True(match.RunUntil(() => carrier.IsCarryingBomb, 1f));

            List<BombCapturePointEntity> points = new List<BombCapturePointEntity>();
            match.Game.GetEntitiesOfType(points);
            carrier.SetPosition(points[0].Position);
            Assert.True(match.RunUntil(() => match.Mode.Team1Score == 1, 1f));
            // Scoring uses up the carried bomb, so the carrier no longer holds it.
            Assert.False(carrier.IsCarryingBomb);
            Assert.Equal(0, match.Mode.Team2Score);
        }

        [Fact]
        public void AFuelCellPickedUpScoresForTheTeam()
        {
            MatchHarness match = new MatchHarness(5);
            BasePlayerController human = match.AddHuman();
            match.StartProgress();
            human.Team = GameTeam.Team2;
            CharacterEntity pawn = match.SpawnHuman(human);

            List<FuelCellPickup> cells = new List<FuelCellPickup>();
            match.Game.GetEntitiesOfType(cells);
            Assert.NotEmpty(cells);
            match.Run(2f);
            pawn.SetPosition(cells[0].Position);
            Assert.True(match.RunUntil(() => pawn.FuelCells > 0, 1f));
            // The team's score must equal the character's FuelCells count, one point per cell.
            Assert.Equal(pawn.FuelCells, match.Mode.Team2Score);
            Assert.Equal(0, match.Mode.Team1Score);
        }
    }
}
