/*
 * Cut-scene step that switches on a named scene object, restarts it when it is a particle machine,
 * and finishes in the same run. Its data is the base command data followed by the item name.
 * Resetting the step switches the object off again, so a replay starts from the disabled state.
 */
using System;
using System.IO;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;

namespace GameObjectCollections.CutScene.CutSceneCommands
{
    public class EnableItem : GameCutSceneCommand
    {
        public String ItemName;

        public EnableItem(GameInstance GameInstance, GameCutScene GameCutScene, BinaryReader breader)
            : base(GameInstance, GameCutScene, breader)
        {
            ItemName = breader.ReadString();
        }

        public override void Write(System.IO.BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write(ItemName);
        }

        public EnableItem(GameInstance GameInstance, GameCutScene GameCutScene)
            : base(GameInstance, GameCutScene)
        {
        }

        public override GameCutSceneCommandTypes Command
        {
            get { return GameCutSceneCommandTypes.EnableItem; }
        }

        protected override void RunCommand(System.Guid CameraLock)
        {
            GameObject obj = FindNode(ItemName);
            obj.Enabled = true;
            // Only particle machines are reset here; other item types are only enabled.
            if (obj.ItemType == GameItemTypes.ParticleMachine)
                ((GameParticleMachine)obj).Reset();
        }

        protected override bool Finished
        {
            // Always true, so the step never waits for anything after RunCommand.
            get { return true; }
        }

        public override string GetString()
        {
            return string.Format("EnableItem {0}", ItemName);
        }

        protected override void OnReset()
        {
            // Undoes RunCommand by disabling the same node, which must still be findable by
            // ItemName.
            FindNode(ItemName).Enabled = false;
        }
    }
}
