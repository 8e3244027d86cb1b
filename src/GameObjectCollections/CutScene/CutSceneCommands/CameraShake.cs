/*
 * Starts a camera shake in the scene and stays unfinished until the shake's duration has been
 * counted down. RunCommand passes the stored settings to the scene and loads the timer, SubAnimate
 * subtracts elapsed time, and Finished turns true once the timer reaches zero or below.
 */
using System;
using GameObjects;

namespace GameObjectCollections.CutScene.CutSceneCommands
{
    public class CameraShake : GameCutSceneCommand
    {
        public CameraShakeClass CameraShakeClass;
        float Timer;

        public CameraShake(GameInstance GameInstance, GameCutScene GameCutScene, System.IO.BinaryReader breader)
            : base(GameInstance, GameCutScene, breader)
        {
            // The shake settings come straight after the base fields, in the same order Write
            // emits them.
            CameraShakeClass = new CameraShakeClass(breader);
        }
        public override void Write(System.IO.BinaryWriter bwriter)
        {
            base.Write(bwriter);
            CameraShakeClass.Write(bwriter);
        }

        public CameraShake(GameInstance GameInstance, GameCutScene GameCutScene)
            : base(GameInstance, GameCutScene)
        {
            CameraShakeClass = new CameraShakeClass();
        }
        public override GameCutSceneCommandTypes Command
        {
            get { return GameCutSceneCommandTypes.CameraShake; }
        }
        protected override void RunCommand(Guid CameraLock)
        {
            GameInstance.Scene.CameraShake(CameraShakeClass);
            Timer = CameraShakeClass.Duration;
        }

        protected override void SubAnimate(float SecondsElapsed)
        {
            base.SubAnimate(SecondsElapsed);
            // Example: a 2-second shake with 0.5-second ticks reaches zero on the fourth tick.
            Timer -= SecondsElapsed;
        }

        protected override bool Finished
        {
            get { return Timer <= 0; }
        }

        public override string GetString()
        {
            return string.Format("CameraShake");
        }

        protected override void OnReset()
        {
        }
    }
}
