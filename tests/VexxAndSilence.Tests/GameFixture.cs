using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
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

        // every thread the game starts (Game1.InitializeThreads in the first frame, the load threads its update thread
        // starts) runs with this value set and loses it when it ends
        private readonly AsyncLocal<bool> StartedByTheGame;
        private readonly HashSet<Thread> GameThreads = new HashSet<Thread>();
        private readonly ExecutionContext GameContext;

        public GameFixture()
        {
            // Relative content paths then resolve against the folder the test assembly runs from.
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            // The handler runs on every thread whose execution context gains or loses the flag.
            StartedByTheGame = new AsyncLocal<bool>(GameThreadStartsOrEnds);
            ExecutionContext Context = null;
            Game1 Started = null;
            // Running on a captured copy keeps the flag inside the lambda. The test thread loses
            // it again when Run returns.
            ExecutionContext.Run(ExecutionContext.Capture(), State =>
            {
                StartedByTheGame.Value = true;
                // Later frames run under this context, so threads they start are tracked too.
                Context = ExecutionContext.Capture();
                Started = new Game1();
                Started.RunOneFrame();
            }, null);
            GameContext = Context;
            Game = Started;
        }

        private void GameThreadStartsOrEnds(AsyncLocalValueChangedArgs<bool> Change)
        {
            // Setting Value directly is no context change and is ignored. Background threads,
            // thread-pool ones among them, also inherit the flag, but Dispose does not wait for
            // them.
            if (!Change.ThreadContextChanged || Thread.CurrentThread.IsBackground)
                return;

            lock (GameThreads)
            {
                if (Change.CurrentValue)
                    GameThreads.Add(Thread.CurrentThread);
                else if (GameThreads.Remove(Thread.CurrentThread))
                    Monitor.PulseAll(GameThreads);
            }
        }

        public T Field<T>(string Name)
        {
            // A name Game1 lacks throws NullReferenceException, because GetField returns null.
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
            ExecutionContext.Run(GameContext, State => Game.RunOneFrame(), null);
            WindowThreadWork();
        }

        public void WindowThreadWork()
        {
            RunWindowThreadWork.Invoke(null, null);
        }

        // as the program leaves: Game.Exit, whose next frame runs Game1.OnExiting (it stops the game's threads), then,
        // once none of the game's threads runs any more, Dispose (the device goes)
        public void Dispose()
        {
            Game.Exit();
            Game.RunOneFrame();

            lock (GameThreads)
            {
                // Wait releases the lock, so ending threads can remove themselves and pulse. The
                // loop re-checks the count after each wake.
                while (GameThreads.Count > 0)
                    Monitor.Wait(GameThreads);
            }

            Game.Dispose();
        }
    }

    /// <summary>
    /// The name must match [Collection("Game")] on the test classes that share the game.
    /// </summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
