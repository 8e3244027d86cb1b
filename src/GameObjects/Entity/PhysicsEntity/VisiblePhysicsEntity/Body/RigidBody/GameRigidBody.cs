/*
 * Renders a rigid body through a single ShaderInfo and adds shader, constant-spin and
 * sound-surface data to GameBody's serialized form. The world matrix for drawing is composed from
 * an optional billboard, the mesh offset, an accumulated spin, optional extra scaling and the
 * physics transform, and cached in RenderTempM. SetRenderWorld can precompute that matrix under a
 * lock on RenderTempM, and SubDrawMesh then reuses it instead of rebuilding it. Animate advances
 * the spin, while drawing filters by the shader's alpha-sort level and resets shader update flags
 * after each level-specific draw. A debug red tint saves and restores the material's green and
 * blue channels.
 */
namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody
{
    using System;
    using System.IO;
    using Base3DWrappers;
    using EvteLor.Definitions.MadShaders;
    using MadPhysicsDefinitions.Bodies;
    using Utilities;

    public class GameRigidBody : GameBody
    {
        /// <summary>
        /// While true, SubDrawMesh reuses the matrix built by SetRenderWorld instead of rebuilding
        /// it.
        /// </summary>
        private bool NewWorldUpdate;
        private Vector3Class RenderTempV = Vector3Class.Create();
        private MatrixClass RenderTempM = MatrixClass.Create();
        /// <summary>
        /// Accumulated spin, created lazily as identity by whichever of Animate or
        /// SetRenderWorld_Internal needs it first.
        /// </summary>
        protected MatrixClass ConstantRotationMatrix;

        #region Reddo Freddo
        /// <summary>
        /// Green and blue ambient and diffuse values saved while the red tint is on, restored when
        /// it is turned off.
        /// </summary>
        private byte ReddoFreddo_AG;
        private byte ReddoFreddo_AB;
        private byte ReddoFreddo_DG;
        private byte ReddoFreddo_DB;
        private bool ReddoFreddoOn;
        #endregion

        protected ShaderInfo Shader;
        protected bool UseConstantRotation;
        protected float ConstantRotationSpeed;
        protected Vector3Class ConstantRotationAxis;
        public SoundSurfaces SoundSurface;
        public bool AnimatedTexture_DisableOnFinish;

        protected GameRigidBody(GameInstance MojiWorldInstance): base(MojiWorldInstance) { }
        protected GameRigidBody(GameRigidBody BaseBody)
            : base(BaseBody)
        {
            Shader = BaseBody.Shader;
            UseConstantRotation = BaseBody.UseConstantRotation;
            ConstantRotationSpeed = BaseBody.ConstantRotationSpeed;
            ConstantRotationAxis = BaseBody.ConstantRotationAxis;
            SoundSurface = BaseBody.SoundSurface;
        }
        /// <summary>
        /// After GameBody's fields this reads the shader, the rotation flag, speed and axis only
        /// when that flag is true, and the sound surface as one byte.
        /// </summary>
        public GameRigidBody(GameInstance MojiWorldInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(MojiWorldInstance, breader, ItemName)
        {
            string SharedName = null;
            // With shared effects the shader is keyed by the item name; otherwise the name stays
            // null.
            if (ShareEffects)
                SharedName = ItemName.GetString();

            Shader = new ShaderInfo(MojiWorldInstance.RenderController, breader, true, SharedName);
            UseConstantRotation = breader.ReadBoolean();
            if (UseConstantRotation)
            {
                ConstantRotationSpeed = breader.ReadSingle();
                ConstantRotationAxis = SerialUtilities.ReadVector3(breader);
            }
            SoundSurface = (SoundSurfaces)breader.ReadByte();
        }
        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            Shader.Write(bwriter);
            bwriter.Write(UseConstantRotation);
            if (UseConstantRotation)
            {
                bwriter.Write(ConstantRotationSpeed);
                SerialUtilities.Write(bwriter, ConstantRotationAxis);
            }
            bwriter.Write((byte)SoundSurface);
        }

        public override GameItemTypes ItemType { get { return GameItemTypes.RigidBody; } }

        /// <summary>
        /// Builds the non-skybox world matrix under the RenderTempM lock and flags it as fresh for
        /// SubDrawMesh.
        /// </summary>
        public void SetRenderWorld()
        {
            lock (RenderTempM)
            {
                SetRenderWorld_Internal(false);
                NewWorldUpdate = true;
            }
        }

        /// <summary>
        /// Composes billboard or identity, then MeshTransform times that times the spin, then extra
        /// scaling, then the physics transform; a skybox skips the last step so its matrix carries
        /// no world placement.
        /// </summary>
        private void SetRenderWorld_Internal(bool SkyBox)
        {
            if (Billboarded)
                EvteLor.Definitions.Utilities3D.Render_BillboardLevel(GameInstance.RenderController.Camera, PhysicsBody.Position, RenderTempM);
            else
                RenderTempM.SetAs_Identity();

            if (UseConstantRotation)
            {
                if (ConstantRotationMatrix == null)
                    ConstantRotationMatrix = MatrixClass.CreateFromIdentity();
                RenderTempM.SetAs_Multiply(MeshTransform, RenderTempM, ConstantRotationMatrix);
            }
            else
                RenderTempM.SetAs_Multiply(MeshTransform, RenderTempM);

            if (ExtraScaling != null)
            {
                GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(ExtraScaling);
                RenderTempM.SetAs_Multiply(RenderTempM, GlobalTempValues.RenderThread.TempMatrix_1);
            }

            if (!SkyBox)
                RenderTempM.SetAs_Multiply(RenderTempM, PhysicsBody.NonScaledTransform);
        }

        public override void Draw(DrawOrder Level) { Draw(false, false, Level); }

        public override void DrawAll(bool DrawWireFrame) { DrawAll(DrawWireFrame, false); }
        /// <summary>
        /// Each call to Draw returns early unless its level matches the shader's AlphaSort, so at
        /// most one of these four passes renders.
        /// </summary>
        public void DrawAll(bool DrawWireFrame, bool SkyBox)
        {
            Draw(DrawWireFrame, SkyBox, DrawOrder.First);
            Draw(DrawWireFrame, SkyBox, DrawOrder.LessThanMinusOne);
            Draw(DrawWireFrame, SkyBox, DrawOrder.GreaterThanAlpha);
            Draw(DrawWireFrame, SkyBox, DrawOrder.LessThanAlpha);
        }

        public void Draw(bool DrawWireFrame, bool SkyBox, DrawOrder Level)
        {
            if (Level != Shader.AlphaSort && Level != DrawOrder.All) return;

            Shader.RenderWireFrame = DrawWireFrame;
            
            // Only single-pass shaders are drawn; anything with more passes throws.
            if (Shader.TotalPasses <= 1)
            {
                SubDrawMesh(SkyBox, Level);
                return;
            }

            throw new Exception("Rigid Body Draw Error so8d9");
        }

        /// <summary>
        /// When billboarded, rotation and scale are stripped by rebuilding Value as a pure
        /// translation, which changes the caller's matrix in place.
        /// </summary>
        public override void SetNonScaledTransform(MatrixClass Value)
        {
            if (Billboarded)
            {
                {
                    Value.GetTranslation(tempV);
                    Value.SetAs_Translation(tempV);
                }
            }

            base.SetNonScaledTransform(Value);
            // Marks the shader so the new world matrix is picked up on the next render.
            Shader.WorldUpdate = true;
        }

        /// <summary>
        /// The matrix is rebuilt under the lock unless SetRenderWorld already produced it, and
        /// rendering happens outside the lock.
        /// </summary>
        private void SubDrawMesh(bool SkyBox, DrawOrder Level)
        {
            lock (RenderTempM)
            {
                if (!NewWorldUpdate)
                    SetRenderWorld_Internal(SkyBox);
            }

            GameInstance.RenderController.Render(Shader, RenderTempM, SkyBox);

            // After a level-specific draw, world updates stay on for bodies with mass, skyboxes,
            // connected, shared or spinning bodies, and otherwise follow AlwaysUpdateShader like
            // every other update flag; drawing with DrawOrder.All leaves the flags untouched.
            if (Level != DrawOrder.All)
            {
                bool Override = AlwaysUpdateShader;
                Shader.WorldUpdate = (PhysicsBody.Mass > 0 || SkyBox || IsConnected || ShareEffects || UseConstantRotation) ? true : Override;
                Shader.TextureUpdate = Override;
                Shader.MaterialUpdate = Override;
                Shader.ExtrasUpdate = Override;
                Shader.AlphaUpdate = Override;
                Shader.InitialBoneUpdate = Override;
                Shader.DepthTextureUpdate = Override;
            }

            // A one-shot animated texture disables the whole entity once its time runs past its
            // duration.
            if (AnimatedTexture_DisableOnFinish && Shader.CurentTime > Shader.Duration)
                Enabled = false;
        }
        
        /// <summary>
        /// A disabled body skips even the base animation. The spin angle is speed times elapsed
        /// time, so a speed of 2 over 0.5 seconds adds 1, multiplied onto the accumulated matrix.
        /// </summary>
        public override void Animate(float SecondsElapsed)
        {
            if (!Enabled) return;

            base.Animate(SecondsElapsed);

            if (UseConstantRotation)
            {
                if (ConstantRotationMatrix == null)
                    ConstantRotationMatrix = MatrixClass.CreateFromIdentity();

                tempM.SetAs_RotationAxis(ConstantRotationAxis, ConstantRotationSpeed * SecondsElapsed);
                ConstantRotationMatrix.SetAs_Multiply(ConstantRotationMatrix, tempM);
            }
        }
        public override void Dispose() 
        {
            base.Dispose();
            Shader.Dispose(GameInstance.RenderController);
            Shader = null;
        }
        public override bool IsAlphaBlended { get { return Shader.AlphaTest >= 0; } }
        public override bool UseDrawOrder(DrawOrder DrawOrder) { return Shader.AlphaSort == DrawOrder; }
        public override bool IsShadowed { get { return Shader.ShadowIntensity > 0; } }
        /// <summary>
        /// AlphaTest 0 makes IsAlphaBlended report true.
        /// </summary>
        public override void SetAlpha(float Alpha) { Shader.Alpha = Alpha; Shader.AlphaTest = 0; }

        public string DebugMeshName() { return Shader.MeshName; }
        public string DebugPhysMeshName()
        {
            if (PhysicsBody.PhysicsBodyCreationInfo is CollisionTree_CreationInfo)
                return ((CollisionTree_CreationInfo)PhysicsBody.PhysicsBodyCreationInfo).MeshName;
            return null;
        }
        public MatrixClass DebugMeshOffset() { return MeshTransform; }

        /// <summary>
        /// Repeating the current state returns at once, so a second call with true cannot overwrite
        /// the saved channels with zeros.
        /// </summary>
        public override void ReddoFreddo(bool RedOn)
        {
            if (ReddoFreddoOn == RedOn) return;
            ReddoFreddoOn = RedOn;
            if (RedOn)
            {
                ReddoFreddo_AG = Shader.MaterialStruct.Ambient.G;
                ReddoFreddo_AB = Shader.MaterialStruct.Ambient.B;
                ReddoFreddo_DG = Shader.MaterialStruct.Diffuse.G;
                ReddoFreddo_DB = Shader.MaterialStruct.Diffuse.B;
                Shader.MaterialStruct.Ambient.SetValue(Shader.MaterialStruct.Ambient.R, (byte)0, (byte)0);
                Shader.MaterialStruct.Diffuse.SetValue(Shader.MaterialStruct.Diffuse.R, (byte)0, (byte)0);
            }
            else
            {
                Shader.MaterialStruct.Ambient.SetValue(Shader.MaterialStruct.Ambient.R, ReddoFreddo_AG, ReddoFreddo_AB);
                Shader.MaterialStruct.Diffuse.SetValue(Shader.MaterialStruct.Diffuse.R, ReddoFreddo_DG, ReddoFreddo_DB);
            }
            Shader.MaterialUpdate = true;
        }

        public ZBuffer ZBuffer { set { Shader.ZBuffer = value; } }

        public void AnimatedTexture_Reset()
        {
            Shader.CurentTime = 0;
        }
        /// <summary>
        /// A negative channel keeps its current value, so MaterialHack(255, -1, -1) sets red to 255
        /// and leaves green and blue as they were.
        /// </summary>
        public void MaterialHack(int Red, int Green, int Blue)
        {
            SubMaterialHack(Shader.MaterialStruct.Ambient, Red, Green, Blue);
            SubMaterialHack(Shader.MaterialStruct.Diffuse, Red, Green, Blue);
            Shader.MaterialUpdate = true;
        }
        public void SubMaterialHack(ColorClass Color, int Red, int Green, int Blue)
        {
            int R = Color.R;
            int B = Color.B;
            int G = Color.G;

            if (Red >= 0) R = Red;
            if (Green >= 0) G = Green;
            if (Blue >= 0) B = Blue;
            // Values above 255 wrap through the byte cast in an unchecked context.
            Color.SetValue((byte)R, (byte)G, (byte)B);
        }

        /// <summary>
        /// Stays null until SetExtraScaling is first called; values are copied in, so the caller
        /// may reuse its vector.
        /// </summary>
        private Vector3Class ExtraScaling;
        public void SetExtraScaling(Vector3Class tempV)
        {
            if (ExtraScaling == null)
                ExtraScaling = Vector3Class.Create();
            ExtraScaling.SetValue(tempV);
        }
    }
}
