/*
 * Simulates a rigid body in a physics world. Its mass and inertia come from its single collision
 * shape, and each step it integrates position and a quaternion orientation from its velocities,
 * damps those velocities and re-seeds the force accumulator with gravity. Construction runs from
 * the mesh or primitive overloads of Create into the geometry overload, which links the geometries
 * back to the body, sets the mass and builds the bounding box. Collision testing filters by the
 * whole-body AABB, then by each geometry's world AABB, before handing pairs to the geometry code.
 * NextPosition, dq, Contacts and ContinuousCollisionRay are static scratch objects shared by every
 * Body instance. NeoFaceData holds one triangle with precomputed bounds and can produce a
 * world-space copy of it.
 */
using System;
using Base3DWrappers;
using Utilities;
using EvteLor;
using MadPhysicsDefinitions.Primitives;
using MadPhysicsDefinitions.Bodies;

namespace LanbeDex
{
    public class Body : BaseBody
    {
        internal int tag;

        /// <summary>
        /// Inverse of the 3x3 inertia matrix, refilled by the Mass setter whenever a positive mass
        /// is assigned.
        /// </summary>
        internal MatrixClass invI = MatrixClass.Create();

        private MassInertia MassInertia;

        /// <summary>
        /// Corners of a unit cube centred on the origin, each coordinate ±0.5.
        /// </summary>
        private static Vector3Class[] BoxCorners = new Vector3Class[]
        {
            Vector3Class.Create( 0.5f,  0.5f,  0.5f),
            Vector3Class.Create( 0.5f,  0.5f, -0.5f),
            Vector3Class.Create( 0.5f, -0.5f,  0.5f),
            Vector3Class.Create( 0.5f, -0.5f, -0.5f),
            Vector3Class.Create(-0.5f,  0.5f,  0.5f),
            Vector3Class.Create(-0.5f,  0.5f, -0.5f),
            Vector3Class.Create(-0.5f, -0.5f,  0.5f),
            Vector3Class.Create(-0.5f, -0.5f, -0.5f)
        };

        /// <summary>
        /// Scratch for the integrated position, static and so shared by all bodies.
        /// </summary>
        private static Vector3Class NextPosition = Vector3Class.Create();

        /// <summary>
        /// Scratch holding the quaternion derivative in W, X, Y, Z order, filled by dWtoDQ in
        /// StepBody.
        /// </summary>
        private static float[] dq = new float[4];

        /// <summary>
        /// Shared contact buffer that ContinuousCollisionCheck clears before each test.
        /// </summary>
        private static Utilities.ExtendableArray<FinalContactInfo> Contacts = new Utilities.ExtendableArray<FinalContactInfo>(10);


        private MadPhysicsDefinitions.Bodies.ParentInterface parentObject;
        

        private bool onlyCollideWithVisible = false;
        public override MadPhysicsDefinitions.Bodies.ParentInterface ParentObject
        {
            get
            {
                return parentObject;
            }
            set
            {
                parentObject = value;
            }
        }

        private bool use_gravity = true;
        private Vector3Class gravityDirection = Vector3Class.Create(0, -1, 0);
        private bool enabled = true;
        private bool frozen = false;
        private bool autofreeze = true;
        internal string physics_material = "";
        private bool useLinearDamping = true;

        private bool continuouscollisionmode = false;



        /// <summary>
        /// Start point of a swept move, reset to the current position when continuous mode is
        /// switched on or the body is re-enabled.
        /// </summary>
        public Vector3Class LastPosition = Vector3Class.Create();



        public override bool ContinuousCollisionMode
        {
            get
            {
                return continuouscollisionmode;
            }
            set
            {
                continuouscollisionmode = value;
                // Turning the mode on records the current position, so the first sweep starts
                // where the body is now.
                if (continuouscollisionmode)
                {
                    LastPosition.SetValue(Position);
                }
            }
        }
        /// <summary>
        /// Speed at or below which StepBody takes the ordinary integration path even in continuous
        /// mode.
        /// </summary>
        private float continuousCollisionMode_MinSpeed = 0.01f;
        public override float ContinuousCollisionMode_MinSpeed
        {
            get
            {
                return continuousCollisionMode_MinSpeed;
            }
            set
            {
                continuousCollisionMode_MinSpeed = value;
            }
        }




        public override bool OnlyCollideWithVisible
        {
            get
            {
                return onlyCollideWithVisible;
            }
            set
            {
                onlyCollideWithVisible = value;
            }
        }
        public override bool UseGravity
        {
            get
            {
                return use_gravity;
            }
            set
            {
                use_gravity = value;
            }
        }
        public override Vector3Class GravityDirection
        {
            get
            {
                return gravityDirection;
            }
            set
            {
                gravityDirection.SetValue(value);
            }
        }
        public override bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                // Changes are ignored once disposed, which is why Dispose clears Enabled before
                // calling base.Dispose.
                if (!Disposed)
                {
                    if (enabled != value)
                    {
                        enabled = value;
                        // The world is told only on a real change, so setting the same value twice
                        // sends no second notification.
                        PhysicsWorld.UpdateEnabledBody(this, enabled);
                        if (this.ContinuousCollisionMode)
                        {
                            // Re-anchors the sweep so the time spent disabled is not treated as
                            // one long move.
                            LastPosition.SetValue(Position);
                        }
                    }
                }
            }
        }
        public override bool Frozen
        {
            get
            {
                return frozen;
            }
            set
            {
                // Static bodies (mass 0 or below) never change freeze state.
                if (Mass <= 0) return;
                if (frozen == value) return;
                frozen = value;
                // Step does nothing for frozen bodies, so on unfreeze the gravity force, mass
                // times Gravity along GravityDirection, is put back before the next step.
                if (!frozen)
                {
                    if (this.use_gravity)
                    {
                        temp = this.Mass * MadPhysicsDefinitions.Constants.Gravity;
                        tempV.SetAs_Multiply(GravityDirection, ref temp);
                        Force = tempV;
                    }
                }
            }
        }
        public override bool AutoFreeze
        {
            get
            {
                return autofreeze;
            }
            set
            {
                autofreeze = value;
            }
        }










        internal float invMass
        {
            get
            {
                return 1.0f / this.MassInertia.mass;
            }
        }

        /// <summary>
        /// Integrates one time step h. The new position is Position + Velocity*h with Z clamped to
        /// [MinZ, MaxZ]. Unless KillOmega is set, orientation advances by an explicit Euler step on
        /// the quaternion. Afterwards both velocities are damped. Force is not read here.
        /// </summary>
        private void StepBody(float h)
        {
            if (Frozen) return;
            this.AutoFreezeCheck();
            NextPosition.SetAs_Multiply(Velocity, ref h);
            NextPosition.SetAs_Add(Position, NextPosition);
            // Clamp example: Position Z 5, Velocity Z 10, h 0.1 gives 6; with MaxZ 5.5 the stored
            // Z is 5.5.
            NextPosition.Z = Math.Max(NextPosition.Z, MinZ);
            NextPosition.Z = Math.Min(NextPosition.Z, MaxZ);
            if (ContinuousCollisionMode && Speed > continuousCollisionMode_MinSpeed)
            {
                throw new NotImplementedException();
            }
            else
            {
                // With KillOmega only the position moves, and orientation is left unchanged.
                if (KillOmega)
                {
                    Position = NextPosition;
                }
                else
                {
                    dWtoDQ(AngularVelocity, q, dq);
                    // Euler step q += h*dq. For q identity (1,0,0,0), w (0,0,2) and h 0.1 this
                    // gives (1,0,0,0.1).
                    q.W = q.W + h * dq[0];
                    q.X = q.X + h * dq[1];
                    q.Y = q.Y + h * dq[2];
                    q.Z = q.Z + h * dq[3];
                    // Normalizing keeps q a unit quaternion, because the additive step lengthens
                    // it. The example becomes about (0.995,0,0,0.0995).
                    q.Normalize();

                    // tempM is cleared before RfromQ sets it to identity and writes the rotation
                    // part.
                    tempM.SetAs_Empty();
                    dQtoR(q, tempM);

                    Position.SetValue(NextPosition);
                    Rotation = tempM;
                }
            }
            float LinearDamp, LinearDampThreshold, Ls = 0;
            if (UseLinearDamping)
            {
                LinearDamp = 0.001f;
                LinearDampThreshold = 0.01f;
                Vector3Class.LengthSq(Velocity, out Ls);
                // Linear damping applies only above a squared speed of 0.01 (speed 0.1) and
                // multiplies velocity by 0.999, so a speed of 2 becomes 1.998.
                if (Ls > LinearDampThreshold)
                {
                    float oneMinusLinearDamp = 1 - LinearDamp;
                    tempV.SetAs_Multiply(Velocity, ref oneMinusLinearDamp);
                    Velocity = tempV;
                }
            }



            float AngularDamp, AngularDampThreshold, Ls2 = 0;
            if (!KillOmega)
            {
                AngularDamp = 0.005f;
                AngularDampThreshold = 0.0f;
                Vector3Class.LengthSq(AngularVelocity, out Ls2);
                // With the threshold at 0, any nonzero angular velocity is scaled by 0.995 each
                // step while KillOmega is off.
                if (Ls2 > AngularDampThreshold)
                {
                    float oneMinusAngularDamp = 1 - AngularDamp;
                    tempV.SetAs_Multiply(AngularVelocity, ref oneMinusAngularDamp);
                    AngularVelocity = tempV;
                }
            }
        }











        /// <summary>
        /// Computes dq = 0.5 * (0, w) * q, the time derivative of q under angular velocity w, with
        /// the scalar part in dq[0]. For q identity and w (0,0,2) the result is (0,0,0,1).
        /// </summary>
        public static void DQfromW(float[] dq, Vector3Class w, QuaternionClass q)
        {
            dq[0] = 0.5f * (-w.X * q.X - w.Y * q.Y - w.Z * q.Z);
            dq[1] = 0.5f * (w.X * q.W + w.Y * q.Z - w.Z * q.Y);
            dq[2] = 0.5f * (-w.X * q.Z + w.Y * q.W + w.Z * q.X);
            dq[3] = 0.5f * (w.X * q.Y - w.Y * q.X + w.Z * q.W);
        }
        /// <summary>
        /// Argument-order wrapper over DQfromW used by StepBody.
        /// </summary>
        public static void dWtoDQ(Vector3Class w, QuaternionClass q, float[] dq)
        {
            DQfromW(dq, w, q);
        }
        /// <summary>
        /// Fills R with the rotation matrix of unit quaternion q. Only elements 0-2, 4-6 and 8-10
        /// get rotation terms, 3, 7 and 11 are zeroed, and the rest keep the identity values set
        /// first. For q identity, elements 0, 5 and 10 are 1 and the other rotation terms are 0.
        /// </summary>
        public static void RfromQ(MatrixClass R, QuaternionClass q)
        {
            // Each q0, q1, q2 holds twice the square of the X, Y, Z component respectively, used
            // on the diagonal.
            float q0 = 2.0f * q.X * q.X;
            float q1 = 2.0f * q.Y * q.Y;
            float q2 = 2.0f * q.Z * q.Z;





            R.SetAs_Identity();

            R[0] = 1.0f - q1 - q2;
            R[1] = 2.0f * (q.X * q.Y - q.W * q.Z);
            R[2] = 2.0f * (q.X * q.Z + q.W * q.Y);
            R[3] = 0.0f;

            R[4] = 2.0f * (q.X * q.Y + q.W * q.Z);
            R[5] = 1.0f - q0 - q2;
            R[6] = 2.0f * (q.Y * q.Z - q.W * q.X);
            R[7] = 0.0f;

            R[8] = 2.0f * (q.X * q.Z - q.W * q.Y);
            R[9] = 2.0f * (q.Y * q.Z + q.W * q.X);
            R[10] = 1.0f - q0 - q1;
            R[11] = 0.0f;
        }
        /// <summary>
        /// Argument-order wrapper over RfromQ used by StepBody.
        /// </summary>
        public static void dQtoR(QuaternionClass q, MatrixClass R)
        {
            RfromQ(R, q);
        }











        /// <summary>
        /// Points the shared ray from LastPosition toward CurrentPosition, using the distance as
        /// its length and the normalized difference as its direction. The ray is then bounded with
        /// zero offset and identity rotation, because its data is already in world space.
        /// </summary>
        public void ContinuousCollision_PrepRay(Vector3Class LastPosition, Vector3Class CurrentPosition)
        {
            tempV.SetAs_Subtract(CurrentPosition, LastPosition);
            // The length is read before Normalize changes tempV.
            Vector3Class.Length(tempV, out temp);
            tempV.Normalize();
            ContinuousCollisionRay.SetInfo(LastPosition, temp, tempV);
            tempV.SetValue(0, 0, 0);
            tempM.SetAs_Identity();
            ContinuousCollisionRay.GenerateAABB(tempV, tempM);
            ContinuousCollisionRay.Body = this;
        }
        

        /// <summary>
        /// One ray shared by all bodies, so each PrepRay call replaces the previous body's sweep.
        /// </summary>
        public static Collision_Ray ContinuousCollisionRay = new Collision_Ray();

        /// <summary>
        /// First tests every body in this body's quadrant and in each ancestor up to the root, with
        /// no bounds check. It then descends into the sub-quadrants of its own quadrant, where the
        /// child pass prunes by AABB.
        /// </summary>
        private void QuadrantContinuousCollisionCheck()
        {
            PhysicsQuadrant Quadrant = this.MyQuadrant;
            while (Quadrant != null)
            {
                for (int i = 0; i < Quadrant.Bodies.Count; i++)
                {
                    ContinuousCollisionCheck(Quadrant.Bodies[i]);
                }
                Quadrant = (PhysicsQuadrant)Quadrant.ParentQuadrant;
            }
            for (int i = 0; i < MyQuadrant.SubQuads.Count; i++)
            {
                QuadrantContinuousCollisionCheck_Children((PhysicsQuadrant)this.MyQuadrant.SubQuads[i]);
            }
        }
        /// <summary>
        /// Skips a whole subtree when this body's AABB does not touch the quadrant, otherwise
        /// checks its bodies and recurses.
        /// </summary>
        private void QuadrantContinuousCollisionCheck_Children(PhysicsQuadrant Quadrant)
        {
            if (!Quadrant.ItemIntersectsQuadrant(this.AxisAlignedBoundingBoxMin, this.AxisAlignedBoundingBoxMax)) return;
            for (int i = 0; i < Quadrant.Bodies.Count; i++)
            {
                ContinuousCollisionCheck(Quadrant.Bodies[i]);
            }
            for (int i = 0; i < Quadrant.SubQuads.Count; i++)
            {
                QuadrantContinuousCollisionCheck_Children((PhysicsQuadrant)Quadrant.SubQuads[i]);
            }
        }
        private bool ContinuousCollisionCheck(Body OtherBody)
        {

            // The world's pair filter runs first, and a rejected pair yields false.
            if (!PhysicsWorld.PerformCollisionTest(this, OtherBody)) return false;

            bool JointCollideException = false;
            // A body is never swept against anything it shares a joint with. Either node of the
            // joint may refer to OtherBody, and the second node is checked only when it exists.
            for (int i = 0; i < Joints.Count; i++)
            {
                Joint Joint = Joints[i];
                if (Joint.JointNodes[0].OtherBody == OtherBody || Joint.JointNodes.Count > 1 && Joint.JointNodes[1].OtherBody == OtherBody)
                {
                    JointCollideException = true;
                }
            }
            if (JointCollideException) return false;

            Contacts.Clear();
            // The swept ray is tested against the other body first, and a miss means no hit along
            // the path.
            OtherBody.TestForCollisions(Contacts, ContinuousCollisionRay, 1);
            if (Contacts.Count == 0) return false;

            Contacts.Clear();
            TestForCollisions(Contacts, OtherBody, 1);
            if (Contacts.Count > 0)
            {
                return false;
            }

            #region setup
            FinalContactInfo CInfo = Contacts[0];
            #endregion
            #region handle
            // If this body stops on contact and the other is marked as a stopper, the body is
            // moved to the contact position. Otherwise, when neither body has CCollide set, the
            // contact is only reported as a begin, collision, end sequence with no position
            // change.
            if ((CollisionMode & CollisionModes.CCollideWithContinuousCollideObjectToStop) > 0 && (OtherBody.CollisionMode & CollisionModes.CCollideWithContinuousCollideObjectItStoppedOn) > 0)
            {
                NextPosition.SetValue(CInfo.Pos);
                Position = NextPosition;
                Contacts.Clear();
            }
            else
            {
                if ((CollisionMode & CollisionModes.CCollide) == 0 && (OtherBody.CollisionMode & CollisionModes.CCollide) == 0)
                {
                    if (PhysicsWorld.CollisionSynchronization != null)
                    {
                        PhysicsWorld.CollisionSynchronization.CollisionBegin(this, OtherBody);
                        PhysicsWorld.CollisionSynchronization.OnCollision(this, OtherBody, CInfo.ToCollision());
                        PhysicsWorld.CollisionSynchronization.CollisionEnd(this, OtherBody);
                    }
                }
            }
            #endregion
            return true;
        }



        private Vector3Class tempV = Vector3Class.Create();
        private MatrixClass tempM = MatrixClass.Create();

        /// <summary>
        /// Per-frame update. Disabled, static (mass 0 or below) and frozen bodies are skipped.
        /// After integration, torque and force are cleared and gravity is added back, so forces
        /// gathered before the next Step start from mass times Gravity along GravityDirection.
        /// </summary>
        internal void Step(float SecondsElapsed)
        {

            if (!enabled) return;
            if (Mass <= 0) return;
            if (frozen) return;
            StepBody(SecondsElapsed);
            Torque.SetValue(0, 0, 0);
            Force.SetValue(0, 0, 0);

            if (use_gravity)
            {
                temp = this.Mass * MadPhysicsDefinitions.Constants.Gravity;
                tempV.SetAs_Multiply(GravityDirection, ref temp);
                this.AddForce(tempV);
            }
        }







        private float temp;
        /// <summary>
        /// Appends to Contacts without clearing it, so callers clear it first. Whole-body AABBs are
        /// compared first, then each pair of geometries whose world AABBs overlap is tested with
        /// both bodies' poses, up to MaxContacts.
        /// </summary>
        public void TestForCollisions(ExtendableArray<FinalContactInfo> Contacts, Body Body, int MaxContacts)
        {
            if (!CollisionSpace.collideAABBs(AxisAlignedBoundingBoxMin, AxisAlignedBoundingBoxMax, Body.AxisAlignedBoundingBoxMin, Body.AxisAlignedBoundingBoxMax)) return;
            for (int i = 0; i < this.Collisions.Length; i++)
            {
                for (int j = 0; j < Body.Collisions.Length; j++)
                {
                    if (CollisionSpace.collideAABBs(Collisions[i].World_AABB_Min, Collisions[i].World_AABB_Max, Body.Collisions[j].World_AABB_Min, Body.Collisions[j].World_AABB_Max))
                    {






                        this.Collisions[i].TestForCollisions(Contacts, PhysicsWorld, Body.Collisions[j], MaxContacts, Position, Rotation, Body.Position, Body.Rotation);
                        World.debugcolltest2a++;
                    }
                }
            }
        }
        /// <summary>
        /// Tests a free-standing geometry whose data is already in world space. Because of that its
        /// pose is passed as zero position and identity rotation, while this body's own pose is
        /// still used.
        /// </summary>
        public void TestForCollisions(ExtendableArray<FinalContactInfo> Contacts, CollisionGeometry Collision, int MaxContacts)
        {
            if (!CollisionSpace.collideAABBs(AxisAlignedBoundingBoxMin, AxisAlignedBoundingBoxMax, Collision.World_AABB_Min, Collision.World_AABB_Max)) return;
            for (int i = 0; i < this.Collisions.Length; i++)
            {
                if (CollisionSpace.collideAABBs(Collisions[i].World_AABB_Min, Collisions[i].World_AABB_Max, Collision.World_AABB_Min, Collision.World_AABB_Max))
                {



                    tempV.SetValue(0, 0, 0);
                    tempM.SetAs_Identity();
                    this.Collisions[i].TestForCollisions(Contacts, PhysicsWorld, Collision, MaxContacts, Position, Rotation, tempV, tempM);
                    World.debugcolltest2b++;
                }
            }
        }








        /// <summary>
        /// Wraps a named mesh into one trimesh geometry with the given offset and builds the body
        /// from it.
        /// </summary>
        internal void Create(string MeshName, MatrixClass InitialOffset, float mass, World PhysicsWorld, PhysicsBodyCreationInfo CreationInfo, EvteLor.Definitions.RenderControllerInterface RenderController)
        {
            Create(new CollisionGeometry[] { new Collision_Trimesh(MeshName, InitialOffset, RenderController) }, mass, PhysicsWorld, CreationInfo);
        }
        /// <summary>
        /// Turns each primitive into a collision geometry positioned and oriented from its
        /// transform, then hands the array to the geometry overload. Any other primitive type
        /// throws before the body is touched.
        /// </summary>
        internal void Create(MadPhysicsDefinitions.Primitives.Primitive[] PS, float mass, World PhysicsWorld, PhysicsBodyCreationInfo CreationInfo)
        {
            CollisionGeometry[] Collisions = new CollisionGeometry[PS.Length];
            // Pooled vector reused for every primitive's yaw/pitch/roll and returned to the pool
            // after the loop.
            Vector3Class rotdecomp = Utilities.ThreadSafeResourceQueue.Instance.GetVector3();


            for (int i = 0; i < PS.Length; i++)
            {
                MadPhysicsDefinitions.Primitives.Primitive P = PS[i];
                CollisionGeometry Collision = null;
                switch (P.PrimitiveType)
                {
                    case MadPhysicsDefinitions.Primitives.PrimitiveTypes.Box:
                        Collision = new Collision_Box(P.Scaling);
                        break;
                    case MadPhysicsDefinitions.Primitives.PrimitiveTypes.Sphere:
                        // A sphere's radius is Scaling.X, and the other scale components are
                        // ignored.
                        Collision = new Collision_Sphere(P.Scaling.X);
                        break;
                    case MadPhysicsDefinitions.Primitives.PrimitiveTypes.Plane:
                        Collision = new Collision_Plane();



                        break;
                    case MadPhysicsDefinitions.Primitives.PrimitiveTypes.Cylinder:
                        Console.WriteLine("not using cylinders");
                        // A cylinder becomes a capsule, the same as the Capsule case. Scaling X 3
                        // and Y 0.5 give a length of 2 and a radius of 0.5.
                        Collision = new Collision_Capsule(P.Scaling.X - 2 * P.Scaling.Y, P.Scaling.Y);
                        break;
                    case MadPhysicsDefinitions.Primitives.PrimitiveTypes.Capsule:
                        Collision = new Collision_Capsule(P.Scaling.X - 2 * P.Scaling.Y, P.Scaling.Y);
                        break;
                    default:
                        throw new NotImplementedException();
                }
                P.Transform.GetTranslation(Collision.Position);

                Utilities.Rotation.DecomposeYawPitchRoll(P.Transform, rotdecomp);
                // For capsules and cylinders the transform is first turned a quarter turn about Y,
                // and that result's angles replace the plain decomposition.
                if (P.PrimitiveType == MadPhysicsDefinitions.Primitives.PrimitiveTypes.Capsule || P.PrimitiveType == MadPhysicsDefinitions.Primitives.PrimitiveTypes.Cylinder)
                {
                    MatrixClass RotY = Utilities.ThreadSafeResourceQueue.Instance.GetMatrix();
                    RotY.SetAs_RotationY(FloatMath.PI / 2);
                    RotY.SetAs_Multiply(RotY, P.Transform);
                    Utilities.Rotation.DecomposeYawPitchRoll(RotY, rotdecomp);
                    Utilities.ThreadSafeResourceQueue.Instance.Release(RotY);
                }


                // Rotation is rebuilt from yaw/pitch/roll rather than copied from the transform.
                Utilities.Rotation.GetYawPitchRollMatrix(rotdecomp, Collision.Rotation);
                Collisions[i] = Collision;
            }
            Utilities.ThreadSafeResourceQueue.Instance.Release(rotdecomp);
            Create(Collisions, mass, PhysicsWorld, CreationInfo);
        }



        /// <summary>
        /// Several geometries are allowed only for static bodies. Collisions is assigned before
        /// Mass because the Mass setter reads the geometry to compute inertia. Each geometry gets a
        /// back-reference to this body, and the AABB is generated last.
        /// </summary>
        internal void Create(CollisionGeometry[] Collisions, float mass, World PhysicsWorld, PhysicsBodyCreationInfo CreationInfo)
        {
            if (Collisions.Length > 1 && mass > 0) throw new Exception("nonstatic multi collision body not setup");
            this.CreationInfo = CreationInfo;
            this.PhysicsWorld = PhysicsWorld;
            for (int i = 0; i < Collisions.Length; i++)
            {
                Collisions[i].Body = this;
            }
            this.Collisions = Collisions;
            this.Mass = mass;

            this.NonScaledTransform.SetAs_Identity();

            this.GenerateAABB();
        }



        public override Vector3Class XZConstraint
        {
            get
            {
                return xzConstraint;
            }
            set
            {
                // The tangent is the cross product of world up (0,1,0) with the constraint, so it
                // lies in the XZ plane perpendicular to the constraint, and it changes only
                // through this setter.
                xzConstraint.SetValue(value);
                tempV.SetValue(0, 1, 0);
                xzConstraintTangent.SetAs_Cross(tempV, value);
            }
        }
        private Vector3Class xzConstraint = Vector3Class.Create(0, 0, 0);
        public override Vector3Class UpVector
        {
            get
            {
                return upVector;
            }
            set
            {
                upVector.SetValue(value);
            }
        }
        private Vector3Class upVector = Vector3Class.Create(0, 0, 0);
        public override Vector3Class XZConstraintTangent
        {
            get
            {
                return xzConstraintTangent;
            }
        }
        private Vector3Class xzConstraintTangent = Vector3Class.Create(0, 0, 0);

        public override void AddUpVector(Vector3Class PivotPoint)
        {

        }




        public override void AddBallJoint(Vector3Class PivotPoint, MadPhysicsDefinitions.Bodies.PhysicsBody Parent)
        {
            throw new NotImplementedException();
        }
        public override void AddBallJoint(Vector3Class PivotPoint, MadPhysicsDefinitions.Bodies.PhysicsBody Parent, Vector3Class Pin, float MaxConeAngle, float MaxTwistAngle, float Stiffness)
        {
            throw new NotImplementedException();
        }
        public override void AddHingeJoint(Vector3Class PivotPoint, Vector3Class PinDirection, MadPhysicsDefinitions.Bodies.PhysicsBody Parent)
        {
            throw new NotImplementedException();
        }
        public override void AddUniversalJoint(Vector3Class PivotPoint, Vector3Class PinDirection0, Vector3Class PinDirection1, MadPhysicsDefinitions.Bodies.PhysicsBody Parent)
        {
            throw new NotImplementedException();
        }
        public override void ClearJoints()
        {
            throw new NotImplementedException();
        }
        internal Utilities.ExtendableArray<Joint> Joints = new Utilities.ExtendableArray<Joint>(10);
        public override void Dispose()
        {
            // Disposing twice throws.
            if (Disposed) throw new Exception("attempt to dispose a disposed physics obj");
            // Disabling before base.Dispose matters because the Enabled setter does nothing once
            // Disposed is true, and disabling is what notifies the world.
            if (this.Enabled) this.Enabled = false;
            base.Dispose();


            for (int i = 0; i < this.Joints.Count; i++)
            {
                Joint J = Joints[i];
                J.Dispose(PhysicsWorld);
            }


            // The world is told last, after joints are disposed.
            this.PhysicsWorld.SetDisposed(this);
        }
        public override void DrawPhysics(EvteLor.Definitions.RenderControllerInterface RenderController, ColorClass Color, bool Wireframe)
        {
            // Only compound bodies draw, one primitive at a time with the body's unscaled
            // transform. Drawing is translucent when the colour's alpha is below 255.
            if (this.PhysicsBodyType == PhysicsBodyTypes.Compound)
            {
                Compound_CreationInfo CInfo = (Compound_CreationInfo)this.PhysicsBodyCreationInfo;
                foreach (MadPhysicsDefinitions.Primitives.Primitive P in CInfo.Primitives)
                {
                    P.DebugDraw(this.NonScaledTransform, Color, Wireframe, Color.A < 255, RenderController);
                }




            }
        }



        public override bool UseLinearDamping
        {
            get
            {
                return useLinearDamping;
            }
            set
            {
                useLinearDamping = value;
            }
        }
        public override PhysicsBodyCreationInfo PhysicsBodyCreationInfo
        {
            get
            {
                return CreationInfo;
            }
        }
        private PhysicsBodyCreationInfo CreationInfo;

        public override MadPhysicsDefinitions.Bodies.PhysicsBodyTypes PhysicsBodyType
        {
            get
            {
                // The body type is inferred from the creation info's runtime type, and any other
                // kind throws.
                if (this.PhysicsBodyCreationInfo is Compound_CreationInfo) return MadPhysicsDefinitions.Bodies.PhysicsBodyTypes.Compound;
                if (this.PhysicsBodyCreationInfo is CollisionTree_CreationInfo) return MadPhysicsDefinitions.Bodies.PhysicsBodyTypes.CollisionTree;
                if (this.PhysicsBodyCreationInfo is Liquid_CreationInfo) return MadPhysicsDefinitions.Bodies.PhysicsBodyTypes.LiquidBody;
                throw new Exception("phys logic err 0998r98");

            }
        }



        /// <summary>
        /// Rebuilds the body from a single primitive, keeping the current mass, world and creation
        /// info.
        /// </summary>
        public void DebugResetScaling(Primitive P)
        {
            this.Create(new Primitive[] { P }, Mass, this.PhysicsWorld, this.CreationInfo);
        }






        public MatrixClass NewInertia { get { return this.MassInertia.Inertia; } }
        public override float Mass
        {
            get
            {
                return this.MassInertia.mass;
            }
            // Each assignment starts from a fresh MassInertia. A mass of 0 or less makes the body
            // static, with mass 0, zero force, torque and velocities, and no inertia computed.
            set
            {
                this.MassInertia = new MassInertia();
                float mass = value;
                if (mass <= 0)
                {
                    this.MassInertia.mass = 0;
                    Torque.SetValue(0, 0, 0);
                    Force.SetValue(0, 0, 0);
                    Velocity.SetValue(0, 0, 0);
                    AngularVelocity.SetValue(0, 0, 0);
                    return;
                }
                // Positive mass requires exactly one geometry, and its type selects the inertia
                // formula.
                if (this.Collisions.Length > 1 && mass > 0) throw new Exception("nonstatic multi collision body not setup");

                switch (Collisions[0].CollisionType)
                {
                    case CollisionTypes.Sphere:
                        MassInertia.MassSetSphereTotal(this.MassInertia, mass, ((Collision_Sphere)Collisions[0]).Radius);
                        break;
                    case CollisionTypes.Box:
                        MassInertia.MassSetBoxTotal(this.MassInertia, mass, ((Collision_Box)Collisions[0]).Sides.X, ((Collision_Box)Collisions[0]).Sides.Y, ((Collision_Box)Collisions[0]).Sides.Z);
                        break;
                    case CollisionTypes.Capsule:

                        MassInertia.MassSetCapsuleTotal(this.MassInertia, mass, 3, ((Collision_Capsule)Collisions[0]).Radius, ((Collision_Capsule)Collisions[0]).Length);


                        break;
                    case CollisionTypes.TriMesh:
                        MassInertia.MassSetTrimeshTotal(this.MassInertia, mass, ((Collision_Trimesh)Collisions[0]));

                        break;
                    default:
                        throw new NotImplementedException();
                }
                // Inertia must pass its validity check before being inverted into invI.
                if (!this.MassInertia.Inertia.IsValid()) throw new Exception("phys logic error 4dre4");


                MatrixMath.dInvertPDMatrix(this.MassInertia.Inertia, 3, invI);


            }
        }

        public override Vector3Class Inertia
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }



        public override Vector3Class CentreOfMass
        {
            get
            {
                return centreOfMass;
            }
            set
            {
                throw new NotImplementedException();
            }
        }
        private Vector3Class centreOfMass = Vector3Class.Create(0, 0, 0);



        public override string PhysicsMaterial
        {
            get
            {
                return physics_material;
            }
            set
            {
                physics_material = value;
            }
        }




        public override Vector3Class GetNormal(Vector3Class Location)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }




    /// <summary>
    /// A triangle stored as three vertices and a normal, with axis-aligned bounds computed once in
    /// the constructor.
    /// </summary>
    public class NeoFaceData
    {
        internal Vector3Class Pos1, Pos2, Pos3, Normal;
        internal Vector3Class AABBMax, AABBMin;
        public NeoFaceData(Vector3Class Pos1, Vector3Class Pos2, Vector3Class Pos3, Vector3Class Normal)
        {
            this.Pos1 = Pos1;
            this.Pos2 = Pos2;
            this.Pos3 = Pos3;
            this.Normal = Normal;
            // Bounds start inverted at the float extremes so the first vertex sets both max and
            // min.
            this.AABBMax = Vector3Class.Create(float.MinValue, float.MinValue, float.MinValue);
            this.AABBMin = Vector3Class.Create(float.MaxValue, float.MaxValue, float.MaxValue);
            for (int i = 0; i < 3; i++)
            {
                AABBMax.X = Math.Max(AABBMax.X, this[i].X);
                AABBMax.Y = Math.Max(AABBMax.Y, this[i].Y);
                AABBMax.Z = Math.Max(AABBMax.Z, this[i].Z);
                AABBMin.X = Math.Min(AABBMin.X, this[i].X);
                AABBMin.Y = Math.Min(AABBMin.Y, this[i].Y);
                AABBMin.Z = Math.Min(AABBMin.Z, this[i].Z);
            }
        }
        /// <summary>
        /// Index 0, 1 or 2 returns Pos1, Pos2 or Pos3, and any other index throws.
        /// </summary>
        public Vector3Class this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return this.Pos1;
                    case 1: return this.Pos2;
                    case 2: return this.Pos3;
                    default:
                        throw new Exception("Bad Face Index : " + index);
                }
            }
        }
        /// <summary>
        /// Writes world-space copies into the caller's arrays. Each vertex is rotated and then
        /// offset by Position, while the normal is only rotated. Result_Vertices must hold three
        /// existing vectors.
        /// </summary>
        public void FetchTransformedTriangle(Vector3Class[] Result_Vertices, Vector3Class Result_Normal, MatrixClass Rotation, Vector3Class Position)
        {
            for (int i = 0; i < 3; i++)
            {
                Result_Vertices[i].SetValue(this[i]);
                Result_Vertices[i].TransformCoordinate(Rotation);
                Result_Vertices[i].SetAs_Add(Result_Vertices[i], Position);
            }
            Result_Normal.SetAs_TransformNormal(this.Normal, Rotation);
        }
    }
}
