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
    }
}
