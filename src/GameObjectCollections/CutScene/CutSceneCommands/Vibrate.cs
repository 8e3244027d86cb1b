/*
 * Starts a scene vibration and holds the cut scene on this step until the vibration's duration has
 * run out. RunCommand passes the VibroClass settings to the scene and loads Timer from their
 * Duration. SubAnimate counts Timer down every frame, and Finished reports true once it reaches
 * zero or below. The serialized data is the base command's fields followed by the VibroClass
 * block.
 */
using System;
using GameObjects;
using EvteLor;
using EvteLor.Definitions;
using Base3DWrappers;
using GameObjectCollections.CharacterController;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;
using System.IO;
using MadPhysicsDefinitions.Bodies;

namespace GameObjectCollections.CutScene.CutSceneCommands
{
    public class Vibrate : GameCutSceneCommand
    {
        public VibroClass VibroClass;

        public Vibrate(GameInstance GameInstance, GameCutScene GameCutScene)
            : base(GameInstance, GameCutScene)
        {
            VibroClass = new VibroClass();
        }

        public override GameCutSceneCommandTypes Command
        {
            get { return GameCutSceneCommandTypes.Vibrate; }
        }

        protected override void  RunCommand(Guid CameraLock)
        {
            GameInstance.Scene.Vibrate(VibroClass);
            // A zero or negative Duration makes Finished true at its first check, so the step ends
            // at once.
            Timer = VibroClass.Duration;
        }
        protected override void SubAnimate(float SecondsElapsed)
        {
            base.SubAnimate(SecondsElapsed);
            Timer -= SecondsElapsed;
        }
        
        protected override bool Finished
        {
            get { return Timer <= 0; }
        }

        public override string GetString()
        {
 	        return string.Format("Vibrate");
        }

        protected override void  OnReset()
        {
        }

        float Timer;

        public Vibrate(GameInstance GameInstance, GameCutScene GameCutScene, BinaryReader breader)
            : base(GameInstance, GameCutScene, breader)
        {
            VibroClass = new VibroClass(breader);
        }

        public override void Write(BinaryWriter bwriter)
        {
 	        // The base fields must come first, because the reading constructor passes the reader
 	        // to the base before it reads VibroClass.
 	        base.Write(bwriter);
            VibroClass.Write(bwriter);
        }
    }
}
