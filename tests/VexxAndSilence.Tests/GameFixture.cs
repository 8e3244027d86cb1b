using System;
using System.Reflection;
using Xunit;

namespace VexxAndSilence.Tests
{
    /// <summary>
    /// Starts the real Game1 for one frame under Xvfb, as Program.Main does, and hands its parts to the
    /// tests. One game runs at a time: the tests that need it share it through the "Game" collection.
    /// </summary>
    public class GameFixture : IDisposable
    {
        public readonly Game1 Game;

        public GameFixture()
        {
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            Game = new Game1();
            Game.RunOneFrame();
        }

        public T Field<T>(string Name)
        {
            return (T)typeof(Game1).GetField(Name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(Game);
        }

        public GameObjects.GameInstance GameInstance
        {
            get { return Field<GameObjects.GameInstance>("GameInstance"); }
        }

        public Exception GameException
        {
            get { return Field<Exception>("GameException"); }
        }

        // Game.Run runs, after each frame, the graphics work that other threads hand to the window's thread
        // (load threads load textures and meshes); RunOneFrame does not
        private static readonly MethodInfo RunWindowThreadWork = typeof(Microsoft.Xna.Framework.Game).Assembly.GetType("Microsoft.Xna.Framework.Threading")
            .GetMethod("Run", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

        public void Frame()
        {
            Game.RunOneFrame();
            WindowThreadWork();
        }

        public void WindowThreadWork()
        {
            RunWindowThreadWork.Invoke(null, null);
        }

        public void Dispose()
        {
            Game.Dispose();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
