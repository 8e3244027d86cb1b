/*
 * Cut-scene command that waits Duration seconds. RunCommand registers a callback with the game's
 * EventTimer, the callback sets finished, and Finished reports it. OnReset clears the flag so the
 * command can run again. Duration is the only value serialized after the base data.
 */
using System;
using System.IO;
using GameObjects;

using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using static GameObjects.EventTimer;

namespace GameObjectCollections.CutScene.CutSceneCommands
{
    public class Sleep : GameCutSceneCommand
    {
        public float Duration;

        /// <summary>
        /// One delegate per instance, created in both constructors and passed to the timer on each
        /// run.
        /// </summary>
        EventTimerElapsedDelegateF OnSleepFinishedDel;

        public Sleep(GameInstance GameInstance, GameCutScene GameCutScene) :
            base(GameInstance, GameCutScene) 
        {
            this.OnSleepFinishedDel = new EventTimerElapsedDelegateF(this.OnSleepFinished);
        }

        public override GameCutSceneCommandTypes Command
        {
            get { return GameCutSceneCommandTypes.Sleep; }
        }

        protected override void RunCommand(Guid CameraLock)
        {
            GameInstance.EventTimer.AddEvent(this.OnSleepFinishedDel, Duration);
        }

        void OnSleepFinished()
        {
            this.finished = true;
        }

        /// <summary>
        /// Stays true after the timer fires until OnReset clears it.
        /// </summary>
        bool finished;
        protected override bool Finished
        {
            get 
            {
                return finished;
            }
        }

        public override string GetString()
        {
            return string.Format("Sleep {0}", this.Duration);
        }

        protected override void OnReset()
        {
            this.finished = false;
        }

        public Sleep(GameInstance GameInstance, GameCutScene GameCutScene, BinaryReader breader)
            : base(GameInstance, GameCutScene, breader) 
        {
            // The read order must match Write below.
            this.Duration = breader.ReadSingle();
            this.OnSleepFinishedDel = new EventTimerElapsedDelegateF(this.OnSleepFinished);
        }

        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write(this.Duration);
        }
    }
}
