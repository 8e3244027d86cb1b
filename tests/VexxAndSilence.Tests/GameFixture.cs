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

        public void Frame()
        {
            Game.RunOneFrame();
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
