/*
 * Cut-scene command that carries only the base command data; it does nothing when run and reports
 * finished at once, so a scene passes straight over it.
 */
using System;
using System.IO;
using GameObjects;

using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;

using Base3DWrappers;

namespace GameObjectCollections.CutScene.CutSceneCommands
{
    public class ItemMove : GameCutSceneCommand
    {
        public ItemMove(GameInstance GameInstance, GameCutScene GameCutScene, BinaryReader breader)
            : base(GameInstance, GameCutScene, breader) 
        {
        }

        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
        }

        public ItemMove(GameInstance GameInstance, GameCutScene GameCutScene)
            : base(GameInstance, GameCutScene) { }

        public override GameCutSceneCommandTypes Command
        {
            get { return GameCutSceneCommandTypes.ItemMove; }
        }

        protected override void RunCommand(Guid CameraLock)
        {
        }

        protected override bool Finished
        {
            get { return true; }
        }

        public override string GetString()
        {
            // The argument is an empty string, so the label is "newby " with a trailing space.
            return string.Format("newby {0}", "");
        }

        protected override void OnReset()
        {
        }
    }
}
