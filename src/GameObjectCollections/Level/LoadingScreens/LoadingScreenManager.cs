/*
 * Runs a serialized sequence of loading-screen commands, activating them in order and keeping the
 * ones still on screen in ActiveCommands. On its first call Animate starts the first command.
 * After that it animates every active command, drops those layered under a finished command that
 * clears other layers, and sets the global load lock from the commands still active. It then keeps
 * activating the following commands until one is blocking, and each activation starts or stops the
 * main loop sound. PreRenderSleep and Render pace drawing at 60 frames per second using
 * RenderElapsedTime, which Animate advances.
 */
using System.IO;

using Base3DWrappers;

using GameObjects;

using GameObjectCollections.Level;

using Utilities;

namespace GameObjectCollections.Level.LoadingScreens
{
    public class LoadingScreenManager
    {
        public LoadingScreenCommand[] Commands = new LoadingScreenCommand[0];

        /// <summary>
        /// -1 means nothing has started yet; both Reset overloads can set it back.
        /// </summary>
        private int CurrentCommand = -1;
        private GameInstance GameInstance;

        /// <summary>
        /// Commands being animated and rendered, in activation order, so earlier entries render
        /// first.
        /// </summary>
        private ExtendableArray<LoadingScreenCommand> ActiveCommands;

        public SoundWrapper MainLoopSound;

        private const float LoadingRenderFPS = 60;
        /// <summary>
        /// 1/60, about 0.0167 seconds per rendered frame.
        /// </summary>
        public static float LoadingRenderFrameRate = 1.0f / LoadingRenderFPS;

        private float RenderElapsedTime;

        /// <summary>
        /// Set when an active command holds the global load lock; PreRenderSleep then returns -1.
        /// </summary>
        private bool DontSleep;
        /// <summary>
        /// Set through IsFinished; while true, Animate stops writing the global load lock and the
        /// manager reports finished.
        /// </summary>
        private bool FinishOverride;

        public LoadingScreenManager(GameInstance GameInstance)
        {
            this.GameInstance = GameInstance;
            this.MainLoopSound = new SoundWrapper(GameInstance, new EntityNameStruct());
            this.ActiveCommands = new ExtendableArray<LoadingScreenCommand>();
        }

        public LoadingScreenManager(GameInstance GameInstance, BinaryReader breader)
        {
            this.GameInstance = GameInstance;
            this.Commands = new LoadingScreenCommand[breader.ReadInt32()];
            for (int i = 0; i < Commands.Length; i++)
                this.Commands[i] = new LoadingScreenCommand(GameInstance, breader);

            this.ActiveCommands = new ExtendableArray<LoadingScreenCommand>(this.Commands.Length);
            
            this.MainLoopSound = new SoundWrapper(breader, GameInstance);
            this.MainLoopSound.DebugLoopTest();
        }

        public void Write(BinaryWriter bwriter)
        {
            bwriter.Write(this.Commands.Length);
            for (int i = 0; i < Commands.Length; i++)
                this.Commands[i].Write(bwriter);

            this.MainLoopSound.Write(bwriter);
        }

        public void Animate(float SecondsElapsed)
        {
            this.RenderElapsedTime += SecondsElapsed;

            //first command run startup
            if (this.CurrentCommand < 0)
            {
                //skip first if no commands
                this.CurrentCommand++;
                // With no commands, CurrentCommand becomes 0 and nothing is activated; IsFinished
                // is already true through its length check.
                if (this.Commands.Length > 0)
                {
                    this.Commands[this.CurrentCommand].Activate();
                    this.ActiveCommands.Add(this.Commands[this.CurrentCommand]);
                    this.SoundCheck();
                }
            }
            else
            {
                bool GlobalLoadLock = false;
                int ClearToHere = -1;
                for (int i = 0; i < ActiveCommands.Count; i++)
                {
                    ActiveCommands[i].Animate(SecondsElapsed);

                    // Example: with active [A, B, C] where C clears other layers and is done,
                    // ClearToHere becomes 1, so A and B are removed and C stays; a later done
                    // clearer overwrites an earlier one. A done clearer adds nothing to the lock.
                    if (ActiveCommands[i].ClearOtherLayers && ActiveCommands[i].IsDone)
                        ClearToHere = i - 1;
                    else if (ActiveCommands[i].IsActive)
                        GlobalLoadLock = GlobalLoadLock || ActiveCommands[i].GlobalLoadLock;
                }

                // Removing from the top index down keeps the remaining indices valid.
                for (int i = ClearToHere; i >= 0; i--)
                    this.ActiveCommands.RemoveAt(i);

                //cuz we're rendering on main thread
                if (!this.FinishOverride)
                {
                    GlobalTempValues.GlobalLoadLock = GlobalLoadLock;
                    this.DontSleep = GlobalLoadLock;
                }
            }

            // Non-blocking commands do not hold the sequence: if command 0 is not blocking and
            // command 1 is, both are active after one call, and the loop then waits until command
            // 1 stops blocking.
            while (this.CurrentCommand < this.Commands.Length - 1 &&
                !this.Commands[this.CurrentCommand].IsBlocking)
            {
                this.CurrentCommand++;
                this.Commands[this.CurrentCommand].Activate();
                this.ActiveCommands.Add(this.Commands[this.CurrentCommand]);
                this.SoundCheck();
            }
        }

        private void SoundCheck()
        {
            if (this.Commands[this.CurrentCommand].MainSoundOn && !this.MainLoopSound.IsPlaying)
                this.MainLoopSound.Play(true);
            else if (!this.Commands[this.CurrentCommand].MainSoundOn && this.MainLoopSound.IsPlaying)
                this.MainLoopSound.Stop();

        }

        /// <summary>
        /// Seconds until the next frame is due, negative if it is already late, or -1 when loading
        /// must not sleep; for example, 0.01 s elapsed leaves about 0.0067 s.
        /// </summary>
        public float PreRenderSleep()
        {
            if (this.DontSleep)
                return -1;
            else
                return LoadingScreenManager.LoadingRenderFrameRate - this.RenderElapsedTime;
        }
                
        public void Render()
        {
            // Subtracting whole frames keeps the remainder so pacing does not drift, while several
            // missed frames collapse into a single render.
            while (this.RenderElapsedTime >= LoadingScreenManager.LoadingRenderFrameRate)
                this.RenderElapsedTime -= LoadingScreenManager.LoadingRenderFrameRate;

            for (int i = 0; i < ActiveCommands.Count; i++)
                ActiveCommands[i].Render();
        }

        public bool IsFinished
        {
            get 
            {
                // Finished when overridden, when there are no commands, or when the last command
                // is current and done.
                return this.FinishOverride ||
                    this.Commands.Length == 0 ||
                    this.CurrentCommand == this.Commands.Length - 1 && this.Commands[this.CurrentCommand].IsDone;
            }
            set
            {
                // Setting either value also clears the global load lock.
                GlobalTempValues.GlobalLoadLock = false;
                this.FinishOverride = value;
            }
        }

        public void Stop()
        {
            this.MainLoopSound.Stop();
        }

        public void Reset()
        {
            this.CurrentCommand = -1;
            this.FinishOverride = false;
            GlobalTempValues.GlobalLoadLock = false;
            this.ActiveCommands.Clear();
            this.MainLoopSound.Reset();
        }

        public void Reset(int StartCommand)
        {
            GlobalTempValues.GlobalLoadLock = false;
            this.CurrentCommand = StartCommand;
            this.FinishOverride = false;

            this.ActiveCommands.Clear();
            // A start index outside the array leaves no active command, and the main sound is not
            // checked here.
            if (StartCommand >= 0 && StartCommand < this.Commands.Length)
            {
                this.Commands[this.CurrentCommand].Activate();
                this.ActiveCommands.Add(this.Commands[this.CurrentCommand]);
            }

            this.MainLoopSound.Reset();
        }

        public void Dispose()
        {
            for (int i = 0; i < this.Commands.Length; i++)
                this.Commands[i].Dispose();

            this.MainLoopSound.Dispose();
        }
    }
}
