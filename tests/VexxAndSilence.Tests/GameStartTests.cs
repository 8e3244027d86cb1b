using System.Diagnostics;
using System.Reflection;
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
            // Game.Run runs, after each frame, the graphics work that other threads hand to the window's thread
            // (the intro's load thread loads textures and meshes); RunOneFrame does not
            MethodInfo RunWindowThreadWork = typeof(Microsoft.Xna.Framework.Game).Assembly.GetType("Microsoft.Xna.Framework.Threading")
                .GetMethod("Run", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

            Stopwatch Clock = Stopwatch.StartNew();
            while ((GameMainLoop.MainLoopComponent.Running_Players == null) && (Clock.Elapsed.TotalSeconds < 10))
            {
                Fixture.Frame();
                RunWindowThreadWork.Invoke(null, null);
                Assert.Null(Fixture.GameException);
            }

            Assert.Equal(2, GameMainLoop.MainLoopComponent.Running_Players.Length);
            Fixture.Frame();
            Assert.Null(Fixture.GameException);
        }
    }
}
