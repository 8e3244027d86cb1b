/*
 * A plane entity whose shader shows a texture that its own render target fills with the reflected
 * scene; the reflecting plane is derived from the entity's physics transform. The GameInstance and
 * BinaryReader constructors set the resolution and shader and then call Init, which asks the
 * render controller for a render-target texture and an RTS of that size. The copy constructor
 * shares the base entity's shader and resolution but does not call Init, so its ReflectionRTS
 * stays -1. Write stores the resolution and then the shader after the base data, matching the
 * reading constructor. Both draw paths throw.
 */
using System;
using Microsoft.Xna.Framework;
using System.IO;

using Base3DWrappers;
using EvteLor.Definitions.MadShaders;
using Utilities;

using EvteLor.Definitions.MadMesh;


namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ReflectionPlane
{
    public partial class GameReflectionPlane : GameVisiblePhysicsEntity
    {
        protected ShaderInfo Shader;
        protected SizeClass ReflectionResolution;
        /// <summary>
        /// -1 until Init obtains an RTS from the render controller.
        /// </summary>
        private int reflectionRTS = -1;

        Vector3Class tempReflectionNormal = Vector3Class.Create();

        /// <summary>
        /// The point is the local origin and the normal is local +Z, both taken through the
        /// unscaled transform, so the plane passes through the entity's position, perpendicular to
        /// its local Z axis.
        /// </summary>
        public void GetReflectionPlane(PlaneClass Result)
        {
            tempV.SetValue(0, 0, 0);
            tempV.TransformCoordinate(PhysicsBody.NonScaledTransform);

            tempReflectionNormal.SetValue(0, 0, 1);
            tempReflectionNormal.TransformNormal(PhysicsBody.NonScaledTransform);

            Result.SetFromPointNormal(tempV, tempReflectionNormal);
        }
        
        public int ReflectionTexture
        {
            get { return Shader.TextureID; }
        }

        public int ReflectionRTS
        {
            get { return reflectionRTS; }
        }

        public override void DrawAll(bool DrawWireFrame)
        {
            throw new Exception("Reflection Plane Drawing not ready for multi threading");
        }



        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.ReflectionPlane; }
        }

        /// <summary>
        /// Goes through DrawAll, so it throws the same exception.
        /// </summary>
        public override void Draw(DrawOrder Level)
        {
            DrawAll(false);
        }

        public override bool UseDrawOrder(DrawOrder DrawOrder)
        {
            return DrawOrder == Shader.AlphaSort;
        }

        /// <summary>
        /// Counts as blended whenever AlphaTest is not negative; SetAlpha sets it to 0, which makes
        /// the plane blended.
        /// </summary>
        public override bool IsAlphaBlended
        {
            get { return Shader.AlphaTest >= 0; }
        }

        public override bool IsShadowed
        {
            get { return Shader.ShadowIntensity > 0; }
        }

        public override void SetAlpha(float Alpha)
        {
            Shader.Alpha = Alpha;
            Shader.AlphaTest = 0;
        }


        private static Random Random = new Random();

        /// <summary>
        /// The plane draws the texture that its own render target fills with the reflected scene.
        /// </summary>
        private void Init()
        {
            // A random suffix gives each plane its own render-target texture name.
            string UniqueName = "ReflectionPlane" + Random.Next();
            Shader.TextureID = GameInstance.RenderController.LoadRenderTargetTexture(ref UniqueName,
                ReflectionResolution.Width, ReflectionResolution.Height);
            reflectionRTS = GameInstance.RenderController.LoadRTS(ReflectionResolution.Width, ReflectionResolution.Height);
        }

        public GameReflectionPlane(GameInstance GameInstance):
            base(GameInstance)
        {
            // Planes created this way reflect at 500 by 500.
            ReflectionResolution = new SizeClass(500, 500);

            Shader = new ShaderInfo();
            Shader.Effect = StandardShaders.PlaneReflection;
            Shader.LightingOn = false;
            Shader.MaterialStruct.Ambient.SetAs_White();
            Shader.MeshPrimitive = MadPrimitives.NormPlane;
            Shader.Pass = 0;
            Shader.TotalPasses = 1;
            Shader.Initialize(GameInstance.RenderController);
            
            Init();
        }

        public GameReflectionPlane(GameReflectionPlane BaseEntity)
            : base(BaseEntity)
        {
            this.Shader = BaseEntity.Shader;
            this.ReflectionResolution = BaseEntity.ReflectionResolution;
        }

        public GameReflectionPlane(GameInstance MojiWorldInstance,
            BinaryReader breader, EntityNameStruct ItemName):
            base(MojiWorldInstance, breader, ItemName)
        {
            // Width is read before height, the order Write uses.
            ReflectionResolution = new SizeClass(breader.ReadInt32(),
                breader.ReadInt32());

            Shader = new ShaderInfo(MojiWorldInstance.RenderController, breader);
            
            Init();
        }

        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write(ReflectionResolution.Width);
            bwriter.Write(ReflectionResolution.Height);
            Shader.Write(bwriter);
        }
    }
}
