/*
 * Adds to a physics entity a shadow flag, a mesh transform and one AlphaMeshClass entry for this
 * object. GetDrawableObjects adds that entry to the render-level list of each draw order the
 * subclass accepts through UseDrawOrder, so one object can land in several lists. It also goes
 * into the shadow list when CastsShadow holds. The stream carries the shadow flag and then the
 * mesh transform after the physics entity's data.
 */
using Base3DWrappers;
using EvteLor.Definitions.MadShaders;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity
{
    public abstract class GameVisiblePhysicsEntity : GamePhysicsEntity
    {
        protected bool castsShadow;
        protected bool isShadowed;
        protected MatrixClass MeshTransform;

        public abstract bool IsShadowed
        {
            get;
        }
        public abstract bool IsAlphaBlended
        {
            get;
        }

        public abstract void SetAlpha(float Alpha);
        public bool CastsShadow
        {
            // A disabled entity never casts a shadow, whatever castsShadow holds.
            get { return Enabled && castsShadow; }
            set { castsShadow = value; }
        }
        private AlphaMeshClass myAMC;

        public override void GetDrawableObjects(Utilities.ExtendableArray<AlphaMeshClass>[] MeshLevels)
        {
            if (UseDrawOrder(DrawOrder.AlwaysUpFront))
                MeshLevels[(int)SceneBase.RenderLevels.Initial_Lit_LinearDepth].Add(myAMC);

            if (UseDrawOrder(DrawOrder.Additive))
                MeshLevels[(int)SceneBase.RenderLevels.Initial_Lit_AlphaTest].Add(myAMC);

            if (UseDrawOrder(DrawOrder.Distortion))
                MeshLevels[(int)SceneBase.RenderLevels.Lighting].Add(myAMC);

            if (UseDrawOrder(DrawOrder.Stenciled))
                MeshLevels[(int)SceneBase.RenderLevels.AlphaBlend_Unsorted].Add(myAMC);

            if (UseDrawOrder(DrawOrder.Blend))
            {
                // Only the sorted alpha-blend list needs a distance, so dist is refreshed from
                // RenderMinDistanceToCameraSquared just before that add.
                myAMC.dist = RenderMinDistanceToCameraSquared;
                MeshLevels[(int)SceneBase.RenderLevels.AlphaBlend_Sorted].Add(myAMC);
            }

            if (CastsShadow)
                MeshLevels[(int)SceneBase.RenderLevels.Shadow].Add(myAMC);

            
        }


        public abstract bool UseDrawOrder(DrawOrder DrawOrder);
        protected GameVisiblePhysicsEntity(GameInstance GameInstance)
            : base(GameInstance)
        {
            MeshTransform = MatrixClass.CreateFromIdentity();
            myAMC = new AlphaMeshClass(this, float.MaxValue);
        }

        public static bool AlwaysUpdateShaderTest = false;

        protected virtual bool AlwaysUpdateShader 
        {
            get { return AlwaysUpdateShaderTest; }
        }

        protected virtual bool ShareEffects
        {
            get { return false; }
        }



        public GameVisiblePhysicsEntity(GameVisiblePhysicsEntity BaseEntity)
            : base(BaseEntity)
        {
            this.MeshTransform = BaseEntity.MeshTransform;
            castsShadow = BaseEntity.castsShadow;

            // A fresh entry is created because each AlphaMeshClass is constructed with its own
            // entity.
            myAMC = new AlphaMeshClass(this, float.MaxValue);
        }

        public GameVisiblePhysicsEntity(GameInstance LanlarixWorldInstance, System.IO.BinaryReader breader, EntityNameStruct ItemName)
            :base(LanlarixWorldInstance,  breader, ItemName)
        {
            castsShadow = breader.ReadBoolean();
            MeshTransform = Utilities.SerialUtilities.ReadMatrix(breader);
            myAMC = new AlphaMeshClass(this, float.MaxValue);
        }

        /// <summary>
        /// Must match the reading constructor: base data, then the shadow flag, then the matrix.
        /// </summary>
        public override void Write(System.IO.BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write(castsShadow);
            Utilities.SerialUtilities.Write(bwriter, MeshTransform);
        }




   
    }
}
