using NorviRio.Core;
using Xunit;

namespace Game.Tests.NorviRio
{
    public class MatchWeaponTests
    {
        [Fact]
        public void ShotSpendsAmmoHitsAndDamagesAndTheWeaponReloads()
        {
            MatchHarness match = new MatchHarness(2);
            BasePlayerController human = match.AddHuman(GameTeam.Team1);
            BotPlayerController bot = match.AddBot(GameTeam.Team2);
            match.StartProgress();
            CharacterEntity shooter = match.SpawnHuman(human);
            CharacterEntity target = (CharacterEntity)bot.ControlledEntity;

            // The target stands still three units to the right of the shooter.
            target.DisableInputs = true;
            target.SetPosition(shooter.Position + new Vector2D(3f, 0f));
            target.StepDown();
            int ammoBefore = shooter.PrimaryWeaponContext.AmmoRemaining;
            ushort sequence = 1;
            for (int i = 0; i < 10; i++)
            {
                match.SendInput(human, sequence++, new PlayerInputState { Fire = true, Angle = 0f });
                match.Run(match.Game.Timestep);
            }
            match.SendInput(human, sequence++, new PlayerInputState { Angle = 0f });

            Assert.True(shooter.PrimaryWeaponContext.AmmoRemaining < ammoBefore);
            Assert.True(match.RunUntil(() => target.Health < 100, 1f));
            Assert.True(human.TotalHits > 0);

            Assert.True(match.RunUntil(() => shooter.PrimaryWeaponContext.AmmoRemaining == ammoBefore, 10f));
        }
    }
}
