using NorviRio.Core;
using Xunit;

namespace Game.Tests.NorviRio
{
    public class ModesTests
    {
        [Fact]
        public void FreeForAllRunsFromSkirmishToGameOver()
        {
            MatchHarness match = new MatchHarness(1);
            match.AddBot();
            match.AddBot();
            match.Game.EnableLoadTesting = true;

            Assert.True(match.RunUntil(() => match.Mode.State == GameState.Progress, 30f));
            Assert.True(match.RunUntil(() => match.Mode.State == GameState.GameOver, 120f));
        }
    }
}
