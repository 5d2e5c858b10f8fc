using System.Collections.Generic;
using NorviRio.Core;
using Xunit;

namespace Game.Tests.NorviRio
{
    public class MatchWeaponTests
    {
        [Fact]
        public void ShotSpendsAmmoHitsAndDamagesAndTheWeaponReloads()
        {
            MatchHarness match = new MatchHarness(1);
            BasePlayerController human = match.AddHuman();
            BotPlayerController bot = match.AddBot();
            match.StartProgress();
            CharacterEntity shooter = match.SpawnHuman(human);
            CharacterEntity target = (CharacterEntity)bot.ControlledEntity;
            // A new character is a ghost, neither firing nor hit, for its first moments.
            Assert.True(match.RunUntil(() => !shooter.IsGhosted && !target.IsGhosted, 3f));

            // The target stands still three units to the right of the shooter.
            target.DisableInputs = true;
            target.SetPosition(shooter.Position + new Vector2D(3f, 0f));
            target.StepDown();
            int ammoBefore = shooter.PrimaryWeaponContext.AmmoRemaining;
            ushort sequence = 1;

            // The client sends an input every tick: ten with the trigger held, then idle ones.
            for (int i = 0; i < 10; i++)
            {
                match.SendInput(human, sequence++, new PlayerInputState { Fire = true, Angle = 0f });
                match.Run(match.Game.Timestep);
            }
            Assert.True(shooter.PrimaryWeaponContext.AmmoRemaining < ammoBefore);
            Assert.True(target.Health < 100);
            Assert.True(human.TotalHits > 0);

            bool reloaded = match.RunUntil(() =>
            {
                match.SendInput(human, sequence++, new PlayerInputState { Angle = 0f });
                return shooter.PrimaryWeaponContext.AmmoRemaining == ammoBefore;
            }, 5f);
            Assert.True(reloaded);
        }

        [Fact]
        public void ABotFiresAtAnEnemyAndItsShotsDamageIt()
        {
            MatchHarness match = new MatchHarness(2);
            BasePlayerController human = match.AddHuman(GameTeam.Team2);
            BotPlayerController bot = match.AddBot(GameTeam.Team1);
            match.StartProgress();
            Assert.NotEqual(bot.Team, human.Team);
            CharacterEntity target = match.SpawnHuman(human);
            CharacterEntity shooter = (CharacterEntity)bot.ControlledEntity;
            Assert.True(match.RunUntil(() => !shooter.IsGhosted && !target.IsGhosted, 3f));
            List<DamageMessage> hits = new List<DamageMessage>();
            target.OnTookDamage += hits.Add;

            // The enemy stands still on the left floor, eight units from the bot, which picks it
            // as its target, aims and fires on its own.
            shooter.SetPosition(new Vector2D(10f, 6f));
            shooter.StepDown();
            target.DisableInputs = true;
            target.SetPosition(new Vector2D(18f, 6f));
            Assert.True(match.RunUntil(() => hits.Count > 0, 30f));
            Assert.Same(bot, hits[0].Instigator);
            Assert.True(target.Health < 100);
            Assert.True(bot.TotalHits > 0);
        }
    }
}
