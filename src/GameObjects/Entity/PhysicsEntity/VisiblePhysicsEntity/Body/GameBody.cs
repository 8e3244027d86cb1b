/*
 * Defines an abstract physics-backed visible entity that adds a facing direction, named damage
 * spheres and an optional visibility-culling body to its base. The facing direction is read from
 * and written back into the physics body's non-scaled transform, and Mass, AutoFreeze, UpVector
 * and PhysicsMaterial pass straight through to that same body. Damage spheres sit in an array kept
 * index-aligned with a name array; they are loaded as non-collidable bodies owned by this entity
 * that accept only Attack collisions. The reading constructor consumes fields in the same order
 * Write emits them, so the two must be changed together.
 */
namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body
{
    using System;
    using System.IO;
    using Base3DWrappers;
    using MadPhysicsDefinitions.Bodies;
    using Microsoft.Xna.Framework;
    using Utilities;

    public abstract class GameBody : GameVisiblePhysicsEntity
    {
        /// <summary>
        /// Cached result for FacingDirection: every read overwrites this same instance, so a caller
        /// holding an earlier result sees it change.
        /// </summary>
        private Vector3Class facingDirection = Vector3Class.Create();
        public Vector3Class FacingDirection
        {
            get
            {
                GetFacingDirection(facingDirection);
                return facingDirection;
            }
        }
        /// <summary>
        /// Takes the local +X axis and transforms it as a normal, so translation has no effect;
        /// with an identity transform the result stays (1,0,0).
        /// </summary>
        public void GetFacingDirection(Vector3Class Result)
        {
            Result.SetValue(1, 0, 0);
            Result.SetAs_TransformNormal(Result, PhysicsBody.NonScaledTransform);
        }
        /// <summary>
        /// Rebuilds the whole transform so the body faces Value around its centre of mass while
        /// keeping its position. It writes the animate thread's shared scratch vectors and
        /// matrices, so a concurrent call from another thread would overwrite them mid-use.
        /// </summary>
        public void SetFacingDirection_AniThread(Vector3Class Value)
        {
            tempV.SetValue(PhysicsBody.CentreOfMass);
            tempV.Negate();

            tempM.SetAs_Translation(tempV);



            // The vertical angle drives a Z rotation and the horizontal angle a Y rotation.
            float O = Utilities.Rotation.Vertical_Rotation(Value, GlobalTempValues.AnimateThread.TempVector3_1);

            GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_RotationZ(O);

            O = Utilities.Rotation.Horizantal_Rotation(Value);

            GlobalTempValues.AnimateThread.TempMatrix_2.SetAs_RotationY(O);
            GlobalTempValues.AnimateThread.TempMatrix_3.SetAs_Translation(PhysicsBody.Position);

            // The product runs centre-of-mass offset, Z rotation, Y rotation, then the position
            // translation; reordering it changes the pivot and the result.
            tempM.SetAs_Multiply(tempM, GlobalTempValues.AnimateThread.TempMatrix_1, GlobalTempValues.AnimateThread.TempMatrix_2, GlobalTempValues.AnimateThread.TempMatrix_3);
        
            PhysicsBody.NonScaledTransform = tempM;
        }
        /// <summary>
        /// Builds the same transform as SetFacingDirection_AniThread, but borrows its scratch
        /// vector and matrices from ThreadSafeResourceQueue and releases them at the end, so it
        /// never touches the animate thread's shared temporaries.
        /// </summary>
        public void SetFacingDirection_Loading(Vector3Class Value)
        {
            Vector3Class V1 = ThreadSafeResourceQueue.Instance.GetVector3();
            MatrixClass M1 = ThreadSafeResourceQueue.Instance.GetMatrix();
            MatrixClass M2 = ThreadSafeResourceQueue.Instance.GetMatrix();
            MatrixClass M3 = ThreadSafeResourceQueue.Instance.GetMatrix();

            tempV.SetValue(PhysicsBody.CentreOfMass);
            tempV.Negate();

            tempM.SetAs_Translation(tempV);


            float O = Utilities.Rotation.Vertical_Rotation(Value, V1);

            M1.SetAs_RotationZ(O);

            O = Utilities.Rotation.Horizantal_Rotation(Value);

            M2.SetAs_RotationY(O);
            M3.SetAs_Translation(PhysicsBody.Position);

            tempM.SetAs_Multiply(tempM, M1, M2, M3);

            PhysicsBody.NonScaledTransform = tempM;

            ThreadSafeResourceQueue.Instance.Release(V1);
            ThreadSafeResourceQueue.Instance.Release(M1);
            ThreadSafeResourceQueue.Instance.Release(M2);
            ThreadSafeResourceQueue.Instance.Release(M3);
        }

        /// <summary>
        /// Index-aligned with DamageSpheres; a slot whose sphere is null also has a null name.
        /// </summary>
        protected string[] DamageSphereNames;
        /// <summary>
        /// Starts empty rather than null so the loops in Enabled, MatchDamageSphere and Write run
        /// without a null check.
        /// </summary>
        protected PhysicsBody[] DamageSpheres = new PhysicsBody[0];
        /// <summary>
        /// Optional body used only by IsVisibleByCamera; when null the base visibility test is
        /// used.
        /// </summary>
        protected PhysicsBody VisibleArea;
    
        public bool Billboarded;

        protected GameBody(GameInstance MojiWorldInstance): base(MojiWorldInstance) { }
        /// <summary>
        /// The sphere arrays and VisibleArea are shared by reference, so the copy and its source
        /// use the same physics bodies, and disposing either one disposes spheres the other still
        /// holds.
        /// </summary>
        public GameBody(GameBody BaseEntity)
            : base(BaseEntity)
        {
            Billboarded = BaseEntity.Billboarded;

            // These assignments go through the forwarding properties below into PhysicsBody.
            Mass = BaseEntity.Mass;
            AutoFreeze = BaseEntity.AutoFreeze;
            UpVector = BaseEntity.UpVector;
            PhysicsMaterial = BaseEntity.PhysicsMaterial;

            DamageSpheres = BaseEntity.DamageSpheres;
            DamageSphereNames = BaseEntity.DamageSphereNames;

            VisibleArea = BaseEntity.VisibleArea;
        }
        /// <summary>
        /// Reads the sphere count, then for each slot a presence flag followed by the body and its
        /// name, then the billboard flag, mass, auto-freeze flag, up vector, material and an
        /// optional visible-area body.
        /// </summary>
        public GameBody(GameInstance MojiWorldInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(MojiWorldInstance, breader, ItemName)
        {
            DamageSpheres = new PhysicsBody[breader.ReadInt32()];
            DamageSphereNames = new string[DamageSpheres.Length];

            for (int a = 0; a < DamageSpheres.Length; a++)
            {
                // An absent slot stays null in both arrays.
                if (!breader.ReadBoolean()) continue;

                DamageSpheres[a] = MojiWorldInstance.PhysicsWorld.PhysicsBodyStorage.Read(breader, MojiWorldInstance.RenderController);
                DamageSpheres[a].CollisionMode = CollisionModes.NotCollidable;
                DamageSpheres[a].ParentObject = this;
                DamageSpheres[a].PhysicsType = (int)PhysicsTypes.DamageSphere;
                // Clearing first ensures Attack is the only type that can collide with a damage
                // sphere.
                DamageSpheres[a].ClearAllowedCollision();
                DamageSpheres[a].AddAllowedCollision((int)PhysicsTypes.Attack);
                DamageSphereNames[a] = breader.ReadString();
            }

            Billboarded = breader.ReadBoolean();
            Mass = breader.ReadSingle();
            // The stored auto-freeze flag is read only to keep the stream position; AutoFreeze is
            // always forced true on load.
            breader.ReadBoolean();
            AutoFreeze = true;
            UpVector = SerialUtilities.ReadVector3(breader);
            PhysicsMaterial = breader.ReadString();
            VisibleArea = null;
            if (breader.ReadBoolean())
            {
                VisibleArea = MojiWorldInstance.PhysicsWorld.PhysicsBodyStorage.Read(breader, MojiWorldInstance.RenderController);
                // The visible area must be an Orphan body; any other type aborts loading with an
                // exception.
                if (VisibleArea.PhysicsBodyType != MadPhysicsDefinitions.Bodies.PhysicsBodyTypes.Orphan) throw new Exception("Body Visible Area Logic Failure uisho8");
            }
        }
        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);

            bwriter.Write(DamageSpheres.Length);
            for (int a = 0; a < DamageSpheres.Length; a++)
            {
                if (DamageSpheres[a] == null) bwriter.Write(false);
                else
                {
                    bwriter.Write(true);
                    DamageSpheres[a].Write(bwriter);
                    // Writing also re-parents each sphere to this entity.
                    DamageSpheres[a].ParentObject = this;
                    bwriter.Write(DamageSphereNames[a]);
                }
            }

            bwriter.Write(Billboarded);
            bwriter.Write(Mass);
            bwriter.Write(AutoFreeze);
            SerialUtilities.Write(bwriter, UpVector);
            bwriter.Write(PhysicsMaterial);
            if (VisibleArea == null) { bwriter.Write(false); }
            else
            {
                bwriter.Write(true);
                VisibleArea.Write(bwriter);
            }
        }

        public float Mass
        {
            get { return PhysicsBody.Mass; }
            set { PhysicsBody.Mass = value; }
        }
        public bool AutoFreeze
        {
            get { return PhysicsBody.AutoFreeze; }
            set { PhysicsBody.AutoFreeze = value; }
        }
        public Vector3Class UpVector
        {
            get { return PhysicsBody.UpVector; }
            set { PhysicsBody.UpVector = value; }
        }
        public string PhysicsMaterial
        {
            get { return PhysicsBody.PhysicsMaterial; }
            set { PhysicsBody.PhysicsMaterial = value; }
        }

        /// <summary>
        /// Setting Enabled also switches every non-null damage sphere to the same value.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
                for (int a = 0; a < DamageSpheres.Length; a++)
                    if (DamageSpheres[a] != null)
                        DamageSpheres[a].Enabled = value;
            }
        }
        /// <summary>
        /// Matches by reference and returns the name at the same index, or null when PB is not one
        /// of these spheres.
        /// </summary>
        public string MatchDamageSphere(PhysicsBody PB)
        {
            for (int a = 0; a < DamageSpheres.Length; a++)
                if (DamageSpheres[a] == PB)
                    return DamageSphereNames[a];
            return null;
        }
        /// <summary>
        /// The counter advances only for non-null spheres, so SelectedSphere counts present spheres
        /// rather than array slots: with slots [S0, null, S2], a value of 1 highlights S2.
        /// </summary>
        public void DrawDamageSpheres(int SelectedSphere)
        {
            int a = 0;
            tempC.SetAs_Blue();
            foreach (PhysicsBody PB in DamageSpheres)
            {
                if (PB == null) continue;

                if (a == SelectedSphere)
                    PB.DrawPhysics(GameInstance.RenderController, tempC, true);
                else
                    PB.DrawPhysics(GameInstance.RenderController, tempC, false);

                a++;
            }
        }
        public override void Dispose()
        {
            base.Dispose();
            if (DamageSpheres != null)
                foreach (PhysicsBody D in DamageSpheres)
                    if (D != null)
                        D.Dispose();
        }
        /// <summary>
        /// Same reference match as MatchDamageSphere, reporting only whether one was found.
        /// </summary>
        public bool SphereCheck(PhysicsBody Body)
        {
            foreach (PhysicsBody B in DamageSpheres)
                if (B == Body) return true;
            return false;
        }

        /// <summary>
        /// With a visible area, the base check must pass first; the visible area is then moved onto
        /// this entity's transform and its axis-aligned box is tested against the camera.
        /// </summary>
        public override bool IsVisibleByCamera
        {
            get
            {
                if (VisibleArea == null) return base.IsVisibleByCamera;
                if (!IsVisibleByCamera_Base) return false;

                if (VisibleArea.NonScaledTransform != NonScaledTransform)
                    VisibleArea.NonScaledTransform = NonScaledTransform;

                if (GameInstance.RenderController.Camera.IsVisibleByCamera(VisibleArea.AxisAlignedBoundingBoxMin, VisibleArea.AxisAlignedBoundingBoxMax))
                {
                    // Any active clip plane makes a visible result throw instead of returning.
                    if (GameInstance.RenderController.ClipPlanes.Count > 0) throw new Exception("not thread safe");
                    return true;
                }
                return false;
            }
        }

        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);
        }
        public override void SetNonScaledTransform(MatrixClass Value)
        {
            base.SetNonScaledTransform(Value);
        }
    }
}
