/*
 * Runs the shared game frame by frame, for at most about ten seconds, until the main loop has
 * built its players, failing as soon as Game1 records an exception; then expects two players and
 * one more clean frame.
 */
using System.Diagnostics;
using Xunit;

namespace VexxAndSilence.Tests
{
    [Collection("Game")]
    public class GameStartTests
    {
        private readonly GameFixture Fixture;

        public GameStartTests(GameFixture Fixture)
        {
            this.Fixture = Fixture;
        }

        [Fact]
        public void IntroRunsAndItsLoadThreadBuildsBothPlayersWithNothingThrown()
        {
            Stopwatch Clock = Stopwatch.StartNew();
            while ((GameMainLoop.MainLoopComponent.Running_Players == null) && (Clock.Elapsed.TotalSeconds < 10))
            {
                Fixture.Frame();
                Assert.Null(Fixture.GameException);
            }

            Assert.Equal(2, GameMainLoop.MainLoopComponent.Running_Players.Length);
            Fixture.Frame();
            Assert.Null(Fixture.GameException);
        }
    }
}
