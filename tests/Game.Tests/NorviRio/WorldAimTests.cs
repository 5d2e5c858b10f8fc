using NorviRio.Core;
using Xunit;

namespace Game.Tests.NorviRio
{
    public sealed class WorldAimTests
    {
        [Fact]
        public void AimLimitsRejectTheBandBetweenThemAndTurnTheLongWayRound()
        {
            // A floor sentry that may not aim below -30 degrees on either side.
            var aim = new AnglePIDController(1f, 0f, 0f)
            {
                EnableLimits = true,
                LimitMin = MathUtils.WrapAngle(30f + 180f),
                LimitMax = MathUtils.WrapAngle(-30f)
            };

            Assert.False(aim.ValidAngle(270f));
            Assert.True(aim.ValidAngle(-20f));
            Assert.True(aim.ValidAngle(200f));

            // From 200 to 340 the short way passes straight down, so it turns up and over instead.
            Assert.Equal(-220f, aim.Compute(200f, 340f, 0.1f), 3);
            aim.EnableLimits = false;
            Assert.Equal(140f, aim.Compute(200f, 340f, 0.1f), 3);
        }
    }
}
