using System;
using Base3DWrappers;
using System.IO;
using EvteLor.Definitions;
using Utilities;
using MadPhysicsDefinitions.Bodies;
using EvteLor.Definitions.MadShaders;

//Difference between a physics volume and a trigger volume:
//physics volumes count as solid but provide wind/current with a direction
//trigger volumes count as empty, they might have an attached script
//so both are PhysicsBodies
namespace GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume
{
    public class GameEmptyPhysicsVolume : GamePhysicsEntity
    {
        public GameEmptyPhysicsVolume(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            // PhysicsType is read after the base entity fields, so this must stay in step with the
            // order in Write.
            this.PhysicsBody.PhysicsType = breader.ReadInt32();
        }

        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write(this.PhysicsBody.PhysicsType);
        }

        /// <summary>
        /// Takes the given body as this entity's own and overwrites its PhysicsType with the volume
        /// type.
        /// </summary>
        public GameEmptyPhysicsVolume(GameInstance GameInstance, PhysicsTypes PhysicsVolumeType, PhysicsBody PhysicsBody)
            : base(GameInstance)
        {
            this.PhysicsBody = PhysicsBody;
            this.PhysicsBody.PhysicsType = (int)PhysicsVolumeType;
        }

        public override GameItemTypes ItemType
        {
            get
            {
                return GameItemTypes.PhysicsVolume;
            }
        }

        /// <summary>
        /// The flow direction is the body's local +X axis turned by NonScaledTransform. Result is
        /// overwritten and is also used as the input vector.
        /// </summary>
        public void GetDirection(Vector3Class Result)
        {
            Result.SetValue(1, 0, 0);
            Result.SetAs_TransformNormal(Result, PhysicsBody.NonScaledTransform);
        }

        public override void GetDrawableObjects(ExtendableArray<AlphaMeshClass>[] MeshLevels)
        {
            //nothing to see here folks
        }

        public override void Draw(EvteLor.Definitions.MadShaders.DrawOrder Level)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override void DrawAll(bool DrawWireFrame)
        {
            //we don't draw the main body inside the main loop
        }

        public override void DrawExtras(bool DrawPhysics, bool DrawBones, bool DrawWireFrame)
        {
            // Disabled volumes draw nothing, not even their physics outline.
            if (!Enabled)
            {
                return;
            }
            if (DrawPhysics)
            {
                // Physics volumes always draw in red when physics drawing is on.
                tempC.SetAs_Red();
                tempM.SetAs_Identity();
                PhysicsBody.DrawPhysics(GameInstance.RenderController, tempC, DrawWireFrame);
            }
        }
    }
}
