/*
 * Wraps a rigid body that is drawn as the sky and kept centred on the camera: each Animate call
 * moves it to the camera position. SetNonScaledTransform keeps only the translation of whatever
 * transform it is given, so the body is never rotated through it. Init turns off the body's
 * ZBuffer. Serialisation writes only the body's item name, and the reading constructor rebuilds
 * the body through Create as a RigidBody from that name. The Draw and DrawAll methods pass to the
 * body only when the sky box is enabled, visible and not disposed.
 */
using Microsoft.Xna.Framework;
using System.IO;

using Base3DWrappers;
using EvteLor.Definitions.MadShaders;
using Utilities;

using EvteLor.Definitions.MadMesh;


using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody;

namespace GameObjects.Entity.SkyBox
{
    public class GameSkyBox : GameObject
    {
        /// <summary>
        /// The body moves with the camera
        /// </summary>
        GameRigidBody Body;

        /// <summary>
        /// Holds the body's transform while DrawAll with an offset temporarily replaces it.
        /// </summary>
        MatrixClass holderM = MatrixClass.Create();

        protected MatrixClass PostitionTransform = MatrixClass.CreateFromIdentity();


        public GameSkyBox(GameInstance GameInstance, GameRigidBody Body):
            base(GameInstance)
        {
            this.Body = Body;
            Init();
        }

        /// <summary>
        /// Shares the same Body object as the original and does not call Init.
        /// </summary>
        protected GameSkyBox(GameSkyBox BaseBody)
            : base(BaseBody)
        {
            this.Body = BaseBody.Body;
        }

        public GameSkyBox(GameInstance MojiWorldInstance, BinaryReader breader,
            EntityNameStruct ItemName):
            base(MojiWorldInstance, breader, ItemName)
        {
            Body = (GameRigidBody)
                Create(this.GameInstance, GameItemTypes.RigidBody, new EntityNameStruct(breader));
            
            Init();
        }

        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            Body.ItemName.Write(bwriter);
        }

        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.SkyBox; }
        }

        protected void Init()
        {
            Body.ZBuffer = ZBuffer.None;
        }

        /// <summary>
        /// Adds nothing to the mesh levels; the sky is drawn only through Draw and DrawAll.
        /// </summary>
        public override void GetDrawableObjects(
            ExtendableArray<AlphaMeshClass>[] MeshLevels)
        {

        }

        public override void DrawExtras(bool DrawPhysics, bool DrawBones, 
            bool DrawWireFrame)
        {
        }

        public override void Draw(DrawOrder Level)
        {
            if (!Enabled) return;
            if (Disposed) return;
            if (!Visible) return;

            Body.Draw(false, true, Level);
        }

        public override void DrawAll(bool DrawWireFrame)
        {
            if (!Enabled) return;
            if (Disposed) return;
            if (!Visible) return;

            Body.DrawAll(DrawWireFrame, true);
        }

        /// <summary>
        /// Combines the body's transform with Offset, draws once, then restores the saved
        /// transform, so the offset does not persist. It sets the body directly, so any rotation in
        /// the offset is kept, unlike with SetNonScaledTransform.
        /// </summary>
        public void DrawAll(bool DrawWireFrame, MatrixClass Offset)
        {
            if (!Enabled) return;
            if (Disposed) return;
            if (!Visible) return;

            holderM.SetValue(Body.NonScaledTransform);

            tempM.SetAs_Multiply(Body.NonScaledTransform, Offset);            

            Body.SetNonScaledTransform(tempM);
            Body.DrawAll(DrawWireFrame);
            Body.SetNonScaledTransform(holderM);
            
        }


        /// <summary>
        /// Always true, so the sky is never culled.
        /// </summary>
        public override bool IsVisibleByCamera
        {
            get { return true; }
        }

        /// <summary>
        /// Elapsed time is ignored; only the camera position matters.
        /// </summary>
        public override void Animate(float ElapsedTimeInSeconds)
        {
            tempM.SetAs_Translation(GameInstance.RenderController.Camera.Position);
            
            SetNonScaledTransform(tempM);
        }

        public override void Dispose()
        {
            base.Dispose();
            Body.Dispose();
        }

        public override MatrixClass NonScaledTransform
        {
            get
            {
                return Body.NonScaledTransform;
            }
        }

        /// <summary>
        /// Rotation and scale are dropped: a transform with some rotation and translation (5, 0, 2)
        /// gives the body a pure translation to (5, 0, 2).
        /// </summary>
        public override void SetNonScaledTransform(MatrixClass Value)
        {
            Value.GetTranslation(tempV);

            tempM.SetAs_Translation(tempV);

            Body.SetNonScaledTransform(tempM); 
        }
    }
}
