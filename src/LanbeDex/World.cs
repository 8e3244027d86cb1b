/*
 * Runs a rigid-body physics world: enabled bodies sit in Bodies and disabled ones in
 * DisabledBodies, and each step finds contacts and then solves the bodies in islands. WorldStep
 * calls CollisionCheck, which releases the object pools and disposes last step's contact joints.
 * It then takes each live body and finds nearby bodies through the quadrant tree or by scanning
 * every body. Candidates are filtered by PerformCollisionTest, their contacts are merged into one,
 * and AddContact turns that contact into a pooled ContactJoint attached to the bodies.
 * Island.GenerateIslands then groups Bodies and steps each island. A Loading flag brackets setup:
 * world bounds may only be set while it is true, and steps are skipped until EndLoading clears it.
 */
namespace LanbeDex
{
    using System;
    using System.Threading;
    using EvteLor;
    using Base3DWrappers;
    using Utilities;
    using System.Collections.Generic;
    using EvteLor.Definitions;
    using MadPhysicsDefinitions.Bodies;
    using MadPhysicsDefinitions;
    using MadPhysicsDefinitions.Materials;
    using MadPhysicsDefinitions.Primitives;

    public class World : MadPhysicsDefinitions.PhysicsWorld
    {
        /// <summary>
        /// Created in Initialize, so this is null until Initialize has run, and PhysicsBodyStorage
        /// returns null until then.
        /// </summary>
        private BodyCreator BodyCreator;
        /// <summary>
        /// Created in Initialize and read by AddContact to build each contact's surface, so
        /// Initialize must run before the first step that finds a contact.
        /// </summary>
        private MaterialManager MaterialManager;

        #region Attributes

        private Vector3Class worldCenter = Vector3Class.Create();
        private Vector3Class worldDimensions = Vector3Class.Create();
        /// <summary>
        /// worldAABBMin and worldAABBMax are derived from worldCenter and worldDimensions in
        /// OnSetWorldDimensions. CollisionCheck uses them to detect bodies that have left the
        /// world.
        /// </summary>
        private Vector3Class worldAABBMin = Vector3Class.Create();
        private Vector3Class worldAABBMax = Vector3Class.Create();
        private CollisionSynchronization collisionSynchronization = new CollisionSynchronization();

        /// <summary>
        /// The enabled bodies. Collision passes, ray casts and island generation read only this
        /// list. Access to it is locked in OnAddBody and, during loading, in UpdateEnabledBody.
        /// </summary>
        internal ExtendableArray<Body> Bodies = new ExtendableArray<Body>(600);
        /// <summary>
        /// Bodies moved out of Bodies by SubUpdateEnabledBody. They still count in BodyCount and
        /// are still scanned for mesh names.
        /// </summary>
        private ExtendableArray<Body> DisabledBodies = new ExtendableArray<Body>(2000);
        /// <summary>
        /// Contact joints created during the current collision pass. The next CollisionCheck
        /// disposes them and empties this list before new ones are added.
        /// </summary>
        private ExtendableArray<Joint> ContactJoints = new ExtendableArray<Joint>(20);
        /// <summary>
        /// Primary bodies already handled in the current pass. SubCollisionCheck reads it so that a
        /// pair of live bodies is tested only once.
        /// </summary>
        private ExtendableArray<Body> CheckedLiveBodies = new ExtendableArray<Body>(30);
        /// <summary>
        /// Shared scratch buffer used by WorldRayCast, SubCollisionCheck and AddContact. It is
        /// cleared before each use, so it holds meaningful data only within the call that just
        /// filled it.
        /// </summary>
        private ExtendableArray<FinalContactInfo> Contacts = new ExtendableArray<FinalContactInfo>(15);

        /// <summary>
        /// Root of the spatial tree. It stays null when Constants.UseQuadrants is off, and it is
        /// null between BeginLoading(false) and EndLoading.
        /// </summary>
        internal PhysicsQuadrant Quadrant;
        private bool Loading;

        #endregion

        #region Collision Recycling

        private ClassRecycler<FinalContactInfo> RecycledFinalContactInfo;
        private ClassRecycler<CollisionInfoClass> RecycledCollisionInfo;
        private ClassRecycler<ContactJoint> RecycledContactJointInfo;
        private ClassRecycler<Island> RecycledIslands;
        /// <summary>
        /// Joint nodes are kept in a plain array instead of a ClassRecycler. They are not released
        /// in bulk and come back only through RecycleJointNode.
        /// </summary>
        private ExtendableArray<JointNodeClass> RecycledJointNodes;

        /// <summary>
        /// Pre-fills every pool with as many fresh objects as its base array holds, for example 400
        /// FinalContactInfo objects. Two of these pools are static fields on CollisionGeometry and
        /// Island, so constructing another World replaces those shared pools.
        /// </summary>
        private void InitContactManagement()
        {
            ExtendableArray<ContactInfo> RecycledContactInfoArray = new ExtendableArray<ContactInfo>(100);
            for (int i = 0; i < RecycledContactInfoArray.BaseArray.Length; i++)
                RecycledContactInfoArray.Add(new ContactInfo(this));
            CollisionGeometry.RecycledContactInfo = new ClassRecycler<ContactInfo>(RecycledContactInfoArray);

            ExtendableArray<FinalContactInfo> RecycledFinalContactInfoArray = new ExtendableArray<FinalContactInfo>(400);
            for (int i = 0; i < RecycledFinalContactInfoArray.BaseArray.Length; i++)
                RecycledFinalContactInfoArray.Add(new FinalContactInfo(this));
            RecycledFinalContactInfo = new ClassRecycler<FinalContactInfo>(RecycledFinalContactInfoArray);

            ExtendableArray<CollisionInfoClass> RecycledCollisionInfoArray = new ExtendableArray<CollisionInfoClass>(100);
            for (int i = 0; i < RecycledCollisionInfoArray.BaseArray.Length; i++)
                RecycledCollisionInfoArray.Add(new CollisionInfoClass());
            RecycledCollisionInfo = new ClassRecycler<CollisionInfoClass>(RecycledCollisionInfoArray);

            ExtendableArray<JointInfo1Class> RecycledJoint1InfoArray = new ExtendableArray<JointInfo1Class>(10);
            for (int i = 0; i < RecycledJoint1InfoArray.BaseArray.Length; i++)
                RecycledJoint1InfoArray.Add(new JointInfo1Class());
            Island.RecycledJoint1Info = new ClassRecycler<JointInfo1Class>(RecycledJoint1InfoArray);

            ExtendableArray<ContactJoint> RecycledContactJointsArray = new ExtendableArray<ContactJoint>(100);
            for (int i = 0; i < RecycledContactJointsArray.BaseArray.Length; i++)
                RecycledContactJointsArray.Add(new ContactJoint());
            RecycledContactJointInfo = new ClassRecycler<ContactJoint>(RecycledContactJointsArray);

            ExtendableArray<Island> RecycledIslandArray = new ExtendableArray<Island>(20);
            for (int i = 0; i < RecycledIslandArray.BaseArray.Length; i++)
                RecycledIslandArray.Add(new Island());
            RecycledIslands = new ClassRecycler<Island>(RecycledIslandArray);

            RecycledJointNodes = new ExtendableArray<JointNodeClass>(20);
            for (int i = 0; i < RecycledJointNodes.BaseArray.Length; i++)
                RecycledJointNodes.Add(new JointNodeClass());
        }

        /// <summary>
        /// Each getter follows the same pattern: when NeedT reports that the pool needs another
        /// object, one new object is added, and GetT then hands out the next object. Pooled objects
        /// come back as they were left, so callers must overwrite every field they read.
        /// </summary>
        internal ContactInfo GetContactInfo()
        {
            if (CollisionGeometry.RecycledContactInfo.NeedT())
                CollisionGeometry.RecycledContactInfo.AddT(new ContactInfo(this));
            return CollisionGeometry.RecycledContactInfo.GetT();
        }

        internal FinalContactInfo GetFinalContactInfo()
        {
            if (RecycledFinalContactInfo.NeedT())
                RecycledFinalContactInfo.AddT(new FinalContactInfo(this));
            return RecycledFinalContactInfo.GetT();
        }

        internal CollisionInfoClass GetCollisionInfo()
        {
            if (RecycledCollisionInfo.NeedT())
                RecycledCollisionInfo.AddT(new CollisionInfoClass());
            return RecycledCollisionInfo.GetT();
        }

        internal JointInfo1Class GetJointInfo1()
        {
            if (Island.RecycledJoint1Info.NeedT())
                Island.RecycledJoint1Info.AddT(new JointInfo1Class());
            return Island.RecycledJoint1Info.GetT();
        }

        /// <summary>
        /// Unlike the plain getters, this one calls Recycle on the ContactJoint before returning
        /// it, resetting state left over from its previous use.
        /// </summary>
        internal ContactJoint GetContactJointInfo()
        {
            if (RecycledContactJointInfo.NeedT())
                RecycledContactJointInfo.AddT(new ContactJoint());
            ContactJoint Val = RecycledContactJointInfo.GetT();
            Val.Recycle();
            return Val;
        }

        /// <summary>
        /// Islands are also reset with Recycle before being handed out. GenerateIslands can
        /// therefore reuse them each step without stale bodies or joints.
        /// </summary>
        internal Island GetIsland()
        {
            if (RecycledIslands.NeedT())
                RecycledIslands.AddT(new Island());
            Island Val = RecycledIslands.GetT();
            Val.Recycle();
            return Val;
        }

        /// <summary>
        /// Called first in CollisionCheck, so every pool is released once per step before the new
        /// pass takes objects from it.
        /// </summary>
        private void ReleaseRecycledContacts()
        {
            CollisionGeometry.RecycledContactInfo.Release();
            RecycledFinalContactInfo.Release();
            RecycledCollisionInfo.Release();
            Island.RecycledJoint1Info.Release();
            RecycledContactJointInfo.Release();
            RecycledIslands.Release();
        }

        /// <summary>
        /// Pops the most recently returned node from the tail, and allocates a new node only when
        /// none are left.
        /// </summary>
        public JointNodeClass GetJointNode()
        {
            JointNodeClass Val;
            if (RecycledJointNodes.Count == 0)
                Val = new JointNodeClass();
            else
                Val = RecycledJointNodes.RemoveFromTail();
            return Val;
        }

        public void RecycleJointNode(JointNodeClass Val)
        {
            RecycledJointNodes.Add(Val);
        }

        #endregion

        #region Constructation
        /// <summary>
        /// Clamps the update rate to the range 60–100 before passing it to the base class. For
        /// example, 30 becomes 60, 75 stays 75 and 144 becomes 100. The pools are filled here, so
        /// they exist before Initialize runs.
        /// </summary>
        public World(int UpdatesPerSecond, bool UseUpdateThread)
            : base(Math.Min(100, Math.Max(UpdatesPerSecond, 60)), UseUpdateThread)
        {
            InitContactManagement();
        }

        /// <summary>
        /// Binds the body creator to this world and its render controller, and registers every
        /// named material. Loading is raised only around the two bound setters, because they throw
        /// when it is false.
        /// </summary>
        public override void Initialize(Vector3Class Center, Vector3Class Dimensions, Dictionary<string, PhysicsMaterialPropertiesClass> PhysicsMaterials, EvteLor.Definitions.RenderControllerInterface RenderController)
        {
            BodyCreator = new BodyCreator(this, RenderController);

            MaterialManager = new MaterialManager();
            foreach (string NewMaterial in PhysicsMaterials.Keys)
                MaterialManager.AddMaterial(NewMaterial, PhysicsMaterials[NewMaterial]);

            Loading = true;
            WorldCenter = Center;
            WorldDimensions = Dimensions;
            Loading = false;
        }

        /// <summary>
        /// Builds the quadrant tree over the world box, from center minus half the dimensions to
        /// center plus half. It then inserts every currently enabled body; disabled bodies are not
        /// inserted. The Min and Max vectors are borrowed from ThreadSafeResourceQueue and released
        /// at the end. tempV is the shared static scratch vector.
        /// </summary>
        private void InitializeQuadrants()
        {
            if (Constants.UseQuadrants)
            {
                Vector3Class Min = ThreadSafeResourceQueue.Instance.GetVector3();
                Vector3Class Max = ThreadSafeResourceQueue.Instance.GetVector3();
                float constant = 0.5F;
                tempV.SetAs_Multiply(worldDimensions, ref constant);
                Min.SetAs_Subtract(worldCenter, tempV);
                Max.SetAs_Add(worldCenter, tempV);
                Quadrant = new PhysicsQuadrant(Min, Max, true);
                Quadrant.UseYZPartitioning = true;
                for (int i = 0; i < Bodies.Count; i++)
                    Quadrant.AddItemCheck(Bodies[i], false);
                ThreadSafeResourceQueue.Instance.Release(Min);
                ThreadSafeResourceQueue.Instance.Release(Max);
            }
        }

        /// <summary>
        /// Trims and locks the tree once loading has finished. This is only reached from
        /// EndLoading, after InitializeQuadrants has created Quadrant.
        /// </summary>
        private void FinalizeQuadrants()
        {
            if (Constants.UseQuadrants)
            {
                Quadrant.Trim();
                Quadrant.Lock();
            }
        }

        /// <summary>
        /// With SimulLoadIntoScene set, the tree is built now, and OnAddBody inserts each body as
        /// it is created. Otherwise the old tree is discarded, bodies only go into Bodies, and
        /// EndLoading builds the tree from the full list.
        /// </summary>
        public override void BeginLoading(bool SimulLoadIntoScene)
        {
            Loading = true;
            if (SimulLoadIntoScene)
            {
                InitializeQuadrants();
            }
            else
            {
                if (Quadrant != null)
                {
                    Quadrant.Clear();
                    Quadrant = null;
                }
            }
        }

        /// <summary>
        /// Builds the tree here only for the deferred case, finalizes it in both cases, and only
        /// then clears Loading so that WorldStep resumes.
        /// </summary>
        public override void EndLoading(bool SimulLoadIntoScene)
        {
            if (!SimulLoadIntoScene)
                InitializeQuadrants();
            FinalizeQuadrants();
            Loading = false;
        }

        /// <summary>
        /// Reuses the min and max vectors as scratch: each first holds half the dimensions, which
        /// is then subtracted from or added to the center. For example, center (0,0,0) with
        /// dimensions (100,50,100) gives a min of (-50,-25,-50) and a max of (50,25,50).
        /// </summary>
        private void OnSetWorldDimensions()
        {
            float constant = 0.5F;
            worldAABBMin.SetAs_Multiply(worldDimensions, ref constant);
            worldAABBMin.SetAs_Subtract(worldCenter, worldAABBMin);
            worldAABBMax.SetAs_Multiply(worldDimensions, ref constant);
            worldAABBMax.SetAs_Add(worldCenter, worldAABBMax);
        }

        /// <summary>
        /// Both setters refuse to run outside loading. They write into the existing field vectors
        /// with SetValue and then recompute the world box.
        /// </summary>
        public override Vector3Class WorldCenter
        {
            get { return worldCenter; }
            set
            {
                if (!Loading)
                    throw new Exception("Phys loading error");
                worldCenter.SetValue(value);
                OnSetWorldDimensions();
            }
        }
        public override Vector3Class WorldDimensions
        {
            get { return worldDimensions; }
            set
            {
                if (!Loading)
                    throw new Exception("Phys loading error");
                worldDimensions.SetValue(value);
                OnSetWorldDimensions();
            }
        }

        #endregion

        #region RayCasts

        /// <summary>
        /// Static scratch objects shared by every World and by several methods, including
        /// InitializeQuadrants and CondenseToSingleContact. Their contents are meaningful only
        /// right after the line that set them.
        /// </summary>
        static Vector3Class tempV = Vector3Class.Create();
        static MatrixClass tempM = MatrixClass.Create();
        float temp;
        /// <summary>
        /// Tests the segment against every enabled, ray-castable body in turn; the quadrant tree is
        /// not used. IntersectionValue is the squared hit distance divided by the squared segment
        /// length. For a segment from (0,0,0) to (10,0,0) with a hit at (5,0,0), that is 25/100 =
        /// 0.25, not 0.5. With no hit it stays float.MaxValue and Body is left unset.
        /// </summary>
        public override RaytracingInfoClass WorldRayCast(Vector3Class fromV, Vector3Class toV)
        {
            RaytracingInfoClass ret = new RaytracingInfoClass();
            ret.IntersectionValue = float.MaxValue;

            tempV.SetAs_Subtract(toV, fromV);
            Vector3Class.Length(tempV, out temp);
            tempV.Normalize();
            Collision_Ray CollisionRay = new Collision_Ray(fromV, temp, tempV);
            // The ray already holds world coordinates, so its AABB is generated with a zero offset
            // and an identity matrix.
            tempV.SetValue(0, 0, 0);
            tempM.SetAs_Identity();
            CollisionRay.GenerateAABB(tempV, tempM);
            for (int i = 0; i < Bodies.Count; i++)
            {
                Body B = Bodies[i];
                if (B.Enabled && B.RayCastEnabled)
                {
                    Contacts.Clear();
                    B.TestForCollisions(Contacts, CollisionRay, 1);
                    if (Contacts.Count > 0)
                    {
                        for (int j = 0; j < Contacts.Count; j++)
                        {
                            FinalContactInfo Contact = Contacts[j];
                            float Dist = 0;
                            Vector3Class.DistanceSq(Contact.Pos, fromV, out Dist);
                            Vector3Class.DistanceSq(toV, fromV, out temp);
                            Dist /= temp;
                            if (Dist < ret.IntersectionValue)
                            {
                                ret.IntersectionValue = Dist;
                                ret.Body = B;
                                ret.GlobalAttatchmentPoint.SetValue(Contact.Pos);
                                // The local attachment point is found by inverting the body's
                                // unscaled transform. It is therefore expressed in the body's
                                // frame without scale.
                                tempM.SetAs_Inverse(B.NonScaledTransform);
                                ret.LocalAttatchmentPoint.SetAs_TransformCoordinate(Contact.Pos, tempM);
                                ret.Normal.SetValue(Contact.Normal);
                            }
                        }
                    }
                }
            }
            return ret;
        }

        #endregion

        #region Update Methods

        protected override void PhysicsUpdate(float SecondsElapsed)
        {
            // One fixed physics step is just one WorldStep.
            WorldStep(SecondsElapsed);
        } 

        #endregion

        public override PhysicsBodyLoading PhysicsBodyStorage { get { return BodyCreator; } }

        /// <summary>
        /// Freezing the body makes later collision passes skip it, unless it has
        /// ForceCollideContinuous. The parent object is told that it crossed the world boundary.
        /// </summary>
        private void OnPhysicsBodyLeaveWorld(Body Body)
        {
            Body.Frozen = true;
            Body.ParentObject.HitPhysicsBoundary();
        } 

        public override CollisionSynchronization CollisionSynchronization { get { return collisionSynchronization; } }

        /// <summary>
        /// Reads the total number of enabled and disabled bodies. The setter resizes the base
        /// arrays of both lists to the same value.
        /// </summary>
        public override int BodyCount
        {
            get
            {
                return Bodies.Count + DisabledBodies.Count;
            }
            set
            {
                Bodies.SetBaseSize(value);
                DisabledBodies.SetBaseSize(value);
            }
        }

        public override void PreLoadMesh(string MeshName, RenderControllerInterface RenderController)
        {
            Collision_Trimesh.LoadMesh(MeshName, RenderController);
        }

        /// <summary>
        /// Collects the distinct mesh names used by trimesh bodies, scanning disabled bodies first
        /// and then enabled ones. The lookups use List.Contains, so the cost grows with the square
        /// of the number of distinct names.
        /// </summary>
        public override List<string> GetLoadedMeshNames()
        {
            List<string> MeshNames = new List<string>();
            for (int i = 0; i < DisabledBodies.Count; i++)
                if (DisabledBodies[i].PhysicsBodyCreationInfo is CollisionTree_CreationInfo)
                {
                    string MeshName = ((CollisionTree_CreationInfo)DisabledBodies[i].PhysicsBodyCreationInfo).MeshName;
                    if (!MeshNames.Contains(MeshName))
                        MeshNames.Add(MeshName);
                }
            for (int i = 0; i < Bodies.Count; i++)
                if (Bodies[i].PhysicsBodyCreationInfo is CollisionTree_CreationInfo)
                {
                    string MeshName = ((CollisionTree_CreationInfo)Bodies[i].PhysicsBodyCreationInfo).MeshName;
                    if (!MeshNames.Contains(MeshName))
                        MeshNames.Add(MeshName);
                }
            return MeshNames;
        }

        /// <summary>
        /// Starts from every loaded mesh name and strikes out the keepers and every mesh still used
        /// by a body, enabled or disabled. Only the remaining names are passed to
        /// ClearLoadedMeshNames. Keepers that are not loaded are ignored.
        /// </summary>
        public override void ClearUnusedMeshes(string[] Keepers)
        {
            List<string> MeshNames = new List<string>(Collision_Trimesh.GetLoadedMeshNames());
            foreach (string Keeper in Keepers)
                if (MeshNames.Contains(Keeper))
                    MeshNames.Remove(Keeper);
            for (int i = 0; i < DisabledBodies.Count; i++)
                if (DisabledBodies[i].PhysicsBodyCreationInfo is CollisionTree_CreationInfo)
                {
                    string MeshName = ((CollisionTree_CreationInfo)DisabledBodies[i].PhysicsBodyCreationInfo).MeshName;
                    if (MeshNames.Contains(MeshName))
                        MeshNames.Remove(MeshName);
                }
            for (int i = 0; i < Bodies.Count; i++)
                if (Bodies[i].PhysicsBodyCreationInfo is CollisionTree_CreationInfo)
                {
                    string MeshName = ((CollisionTree_CreationInfo)Bodies[i].PhysicsBodyCreationInfo).MeshName;
                    if (MeshNames.Contains(MeshName))
                        MeshNames.Remove(MeshName);
                }
            Collision_Trimesh.ClearLoadedMeshNames(MeshNames);
        }

        /// <summary>
        /// Compacts both lists. Bodies that are non-null, not disposed and within Count are kept.
        /// Every base-array slot, including those past Count, is set to null, and then the kept
        /// bodies are re-added. The tree is cleared but not set to null, and the kept bodies are
        /// not reinserted into it.
        /// </summary>
        public override void Clear()
        {
            List<Body> TempList = new List<Body>();
            for (int i = 0; i < Bodies.BaseArray.Length; i++)
            {
                if (i < Bodies.Count && Bodies.BaseArray[i] != null && !Bodies.BaseArray[i].Disposed)
                    TempList.Add(Bodies.BaseArray[i]);
                Bodies.BaseArray[i] = null;
            }
            Bodies.Clear();
            Bodies.AddRange(TempList);
            TempList.Clear();
            for (int i = 0; i < DisabledBodies.BaseArray.Length; i++)
            {
                if (i < DisabledBodies.Count && DisabledBodies.BaseArray[i] != null && !DisabledBodies.BaseArray[i].Disposed)
                    TempList.Add(DisabledBodies.BaseArray[i]);
                DisabledBodies.BaseArray[i] = null;
            }
            DisabledBodies.Clear();
            DisabledBodies.AddRange(TempList);
            if (Quadrant != null)
                Quadrant.Clear();
        }

        /// <summary>
        /// Returns a new list holding the contact joints from the latest collision pass. Changing
        /// that list does not change ContactJoints.
        /// </summary>
        public List<Joint> DebugContactJoints
        {
            get
            {
                List<Joint> Joints = new List<Joint>();
                for (int i = 0; i < ContactJoints.Count; i++)
                    Joints.Add(ContactJoints[i]);
                return Joints;
            }
        }

        /// <summary>
        /// Takes the same lock as UpdateEnabledBody does during loading. The base size is set to
        /// the total body count so that capacity covers every body, and the body is inserted into
        /// the tree only if one exists.
        /// </summary>
        private void OnAddBody(Body Body)
        {
            lock (Bodies)
            {
                Bodies.Add(Body);
                Bodies.SetBaseSize(DisabledBodies.Count + Bodies.Count);
                if (Quadrant != null)
                    Quadrant.AddItemCheck(Body, false);
            }
        }

        /// <summary>
        /// Builds a body from primitives and registers it as enabled straight away.
        /// </summary>
        public Body CreateBody(Primitive[] P, PhysicsBodyCreationInfo CreationInfo)
        {
            Body b = new Body();
            b.Create(P, 0, this, CreationInfo);
            OnAddBody(b);
            return b;
        }

        /// <summary>
        /// Merges all contacts into the first one, changing it in place and weighting each contact
        /// by 1 + its depth. The result takes the largest depth. For example, depths 0 and 1 at
        /// (0,0,0) and (3,0,0) give weights 1 and 2, so the position is 6/3 = 2 on x. Normals
        /// (0,1,0) and (1,0,0) give (2,1,0)/3, normalized to about (0.894, 0.447, 0). At least one
        /// contact is expected.
        /// </summary>
        public FinalContactInfo CondenseToSingleContact(ExtendableArray<FinalContactInfo> Contacts)
        {
            FinalContactInfo Ret = Contacts[0];
            float Depth = 1 + Ret.Depth;
            Ret.Normal.SetAs_Multiply(Ret.Normal, ref Depth);
            Ret.Pos.SetAs_Multiply(Ret.Pos, ref Depth);
            float Sum = Depth;
            for (int i = 1; i < Contacts.Count; i++)
            {
                Ret.Depth = Math.Max(Ret.Depth, Contacts[i].Depth);
                Depth = 1 + Contacts[i].Depth;
                tempV.SetAs_Multiply(Contacts[i].Normal, ref Depth);
                Ret.Normal.SetAs_Add(Ret.Normal, tempV);
                tempV.SetAs_Multiply(Contacts[i].Pos, ref Depth);
                Ret.Pos.SetAs_Add(Ret.Pos, tempV);
                Sum += Depth;
            }

            Ret.Pos.SetAs_Divide(Ret.Pos, ref Sum);
            Ret.Normal.SetAs_Divide(Ret.Normal, ref Sum);
            Ret.Normal.Normalize();
            Ret.DebugCheck();
            return Ret;
        }

        /// <summary>
        /// Keeps the deepest contact. On a tie the earlier contact wins, because the comparison is
        /// strict.
        /// </summary>
        public FinalContactInfo PruneToSingleContact(List<FinalContactInfo> Contacts)
        {
            FinalContactInfo Ret = Contacts[0];
            for (int i = 1; i < Contacts.Count; i++)
                if (Contacts[i].Depth > Ret.Depth)
                    Ret = Contacts[i];
            return Ret;
        }

        /// <summary>
        /// Removes the body only from the disabled list; Bodies and the tree are left untouched.
        /// </summary>
        internal void SetDisposed(Body DisposedBody)
        {
            DisabledBodies.RemoveObj(DisposedBody);
        }

        #region Collision detection and Resolution


        /// <summary>
        /// Builds a trimesh body from a named mesh with the given offset, and registers it as
        /// enabled straight away.
        /// </summary>
        public Body CreateBody(string MeshName, MatrixClass Offset, PhysicsBodyCreationInfo CreationInfo, RenderControllerInterface RenderController)
        {

            Body b = new Body();
            b.Create(MeshName, Offset, 0, this, CreationInfo, RenderController);
            OnAddBody(b);
            return b;
        }

        /// <summary>
        /// Does nothing while loading. Contacts must exist before islands are generated, because
        /// the contact joints link bodies into islands.
        /// </summary>
        public void WorldStep(float SecondsElapsed)
        {
            if (Loading)
                return;

            CollisionCheck();
            ExtendableArray<Island> Islands = Island.GenerateIslands(this, Bodies);
            for (int i = 0; i < Islands.Count; i++)
                Islands[i].IslandStep(this, SecondsElapsed);
        }

        /// <summary>
        /// Decides whether two bodies may collide. A body never collides with itself, and disabled
        /// bodies never collide. When either body's mode, masked with IgnoreAllOwned, compares
        /// greater than Active, the pair is refused if both share a top-level parent or if both
        /// top-level parents are users. An OnlyCollideWithVisible body ignores partners that are
        /// not physics-visible. An empty AllowedCollisions list accepts any type. A non-empty list
        /// must contain the partner's PhysicsType, and both bodies must accept each other.
        /// </summary>
        public bool PerformCollisionTest(Body b1, Body b2)
        {
            if (b1 == b2)
                return false;
            if (!b1.Enabled || !b2.Enabled)
                return false;
            if ((b1.CollisionMode & CollisionModes.IgnoreAllOwned) > CollisionModes.Active || (b2.CollisionMode & CollisionModes.IgnoreAllOwned) > CollisionModes.Active)
            {
                if (b1.ParentObject.PhysTopLevelParent == b2.ParentObject.PhysTopLevelParent)
                    return false;
                if (b1.ParentObject.PhysTopLevelParent.IsUser && b2.ParentObject.PhysTopLevelParent.IsUser)
                    return false;
            }
            if (b1.OnlyCollideWithVisible && !b2.ParentObject.IsVisible_Physics)
                return false;
            if (b2.OnlyCollideWithVisible && !b1.ParentObject.IsVisible_Physics)
                return false;
            bool TempCollide = true;
            if (b1.AllowedCollisions.Count > 0)
            {
                TempCollide = false;
                for (int i = 0; i < b1.AllowedCollisions.Count; i++)
                    if (b1.AllowedCollisions[i] == b2.PhysicsType)
                    {
                        TempCollide = true;
                        break;
                    }
                if (!TempCollide)
                    return false;
            }
            if (b2.AllowedCollisions.Count > 0)
            {
                TempCollide = false;
                for (int i = 0; i < b2.AllowedCollisions.Count; i++)
                    if (b2.AllowedCollisions[i] == b1.PhysicsType)
                    {
                        TempCollide = true;
                        break;
                    }
                if (!TempCollide)
                    return false;
            }
            if (!TempCollide)
                return false;
            return true;
        }

        /// <summary>
        /// Debug counters, reset at the start of every CollisionCheck. Being static, they are
        /// shared by all worlds.
        /// </summary>
        public static int debugcolltest = 0;
        public static int debugcolltest2a = 0;
        public static int debugcolltest2b = 0;
        public static int debugcolltest3 = 0;

        public static List<string> DebugStrings = new List<string>();
        public static int debugprecolltest = 0;
        /// <summary>
        /// Each average moves halfway toward the latest pass count. For example, a previous value
        /// of 10 and a current count of 20 give 15.
        /// </summary>
        private float avecoll = 0;
        private float avecoll2a = 0;
        private float avecoll2b = 0;
        private float avecoll3 = 0;

        /// <summary>
        /// Only enabled bodies act as primary bodies, and they must have positive mass and not be
        /// frozen, unless ForceCollideContinuous is set. A massless continuous body that moved more
        /// than 0.01 units, a squared distance above 0.0001, prepares its sweep ray first. A body
        /// whose box no longer overlaps the world box is frozen and skips its pair tests, but it is
        /// still recorded as checked.
        /// </summary>
        public void CollisionCheck()
        {
            ReleaseRecycledContacts();

            // Last step's joints are disposed before the pools are reused. Otherwise they would
            // stay attached to bodies with stale contacts.
            for (int i = 0; i < ContactJoints.Count; i++)
                if (!ContactJoints[i].Disposed)
                    ContactJoints[i].Dispose(this);
            ContactJoints.Clear();

            DebugStrings.Clear();

            CheckedLiveBodies.Clear();

            debugprecolltest = debugcolltest = debugcolltest2a = debugcolltest2b = debugcolltest3 = 0;
            for (int i = 0; i < Bodies.Count; i++)
            {
                Body PrimaryBody = Bodies[i];
                if (!PrimaryBody.Enabled)
                    continue;
                if ((((PrimaryBody.CollisionMode & CollisionModes.ForceCollideContinuous) == 0) && (PrimaryBody.Frozen || PrimaryBody.Mass <= 0)))
                    continue;
                Vector3Class.DistanceSq(PrimaryBody.LastPosition, PrimaryBody.Position, out temp);
                if (PrimaryBody.Mass <= 0 && PrimaryBody.ContinuousCollisionMode && temp > 0.0001f)
                    PrimaryBody.ContinuousCollision_PrepRay(PrimaryBody.LastPosition, PrimaryBody.Position);
                CheckedLiveBodies.Add(PrimaryBody);
                if (!CollisionSpace.collideAABBs(worldAABBMin, worldAABBMax, PrimaryBody.AxisAlignedBoundingBoxMin, PrimaryBody.AxisAlignedBoundingBoxMax))
                {
                    OnPhysicsBodyLeaveWorld(PrimaryBody);
                    continue;
                }
                if (Quadrant == null)
                {
                    for (int j = 0; j < Bodies.Count; j++)
                        SubCollisionCheck(PrimaryBody, Bodies[j]);
                }
                else
                    QuadrantSubCollisionCheck(PrimaryBody);
                // LastPosition is updated only after all pair tests, so the sweep ray built this
                // step still covers this step's movement.
                if (PrimaryBody.Mass <= 0 && PrimaryBody.ContinuousCollisionMode)
                    PrimaryBody.LastPosition.SetValue(PrimaryBody.Position);
            }
            avecoll = (avecoll + debugcolltest) / 2;
            avecoll2a = (avecoll2a + debugcolltest2a) / 2;
            avecoll2b = (avecoll2b + debugcolltest2b) / 2;
            avecoll3 = (avecoll3 + debugcolltest3) / 2;
        }

        /// <summary>
        /// Linear search, so pair deduplication costs O(n) per candidate.
        /// </summary>
        private bool CheckedLiveBodiesContains(Body Body)
        {
            for (int i = 0; i < CheckedLiveBodies.Count; i++)
                if (CheckedLiveBodies[i] == Body)
                    return true;
            return false;
        }

        /// <summary>
        /// Tests the body against its own node and every ancestor node, because ancestors hold
        /// bodies that overlap it. It then descends only into the children of its own node. This
        /// assumes Body.MyQuadrant is set whenever a tree exists.
        /// </summary>
        private void QuadrantSubCollisionCheck(Body Body)
        {
            PhysicsQuadrant q = Body.MyQuadrant;
            while (q != null)
            {
                for (int j = 0; j < q.Bodies.Count; j++)
                    SubCollisionCheck(Body, q.Bodies[j]);
                q = (PhysicsQuadrant)q.ParentQuadrant;
            }
            for (int j = 0; j < Body.MyQuadrant.SubQuads.Count; j++)
                QuadrantSubCollisionCheck_Children(Body, (PhysicsQuadrant)Body.MyQuadrant.SubQuads[j]);
        }

        /// <summary>
        /// Prunes a whole subtree as soon as the node's box misses the body's box.
        /// </summary>
        private void QuadrantSubCollisionCheck_Children(Body Body, PhysicsQuadrant Quadrant)
        {
            if (!Quadrant.ItemIntersectsQuadrant(Body.AxisAlignedBoundingBoxMin, Body.AxisAlignedBoundingBoxMax))
                return;
            for (int j = 0; j < Quadrant.Bodies.Count; j++)
                SubCollisionCheck(Body, Quadrant.Bodies[j]);
            for (int j = 0; j < Quadrant.SubQuads.Count; j++)
                QuadrantSubCollisionCheck_Children(Body, (PhysicsQuadrant)Quadrant.SubQuads[j]);
        }

        /// <summary>
        /// When the other body could itself be primary, because it has positive mass or
        /// ForceCollideContinuous, and it has already been processed, the pair was already tested
        /// from its side. For example, if A and B both have mass, the pair is tested when A is
        /// primary and skipped when B is. Massless bodies without that flag are never primary, so
        /// they are always tested here.
        /// </summary>
        private void SubCollisionCheck(Body Body, Body OtherBody)
        {
            if (OtherBody.Mass > 0 || ((OtherBody.CollisionMode & CollisionModes.ForceCollideContinuous) > 0))
            {
                if (CheckedLiveBodiesContains(OtherBody))
                    return;
            }
            debugprecolltest++;
            if (!PerformCollisionTest(Body, OtherBody))
                return;

            Contacts.Clear();
            debugcolltest++;
            Body.TestForCollisions(Contacts, OtherBody, 10);

            // When no contact is found, a massless continuous body tries its sweep ray against the
            // other body. This catches fast movement that jumped past the other body within one
            // step.
            if (Contacts.Count == 0)
            {
                if (Body.Mass <= 0 && Body.ContinuousCollisionMode)
                    ContinuousCollisionCheck(Contacts, Body, OtherBody);
                if (Contacts.Count == 0)
                    return;
            }
            debugcolltest3++;
            // All contacts from the pair are merged into one, and the shared buffer is reused as a
            // one-element list for AddContact.
            FinalContactInfo ContactToUse = CondenseToSingleContact(Contacts);
            Contacts.Clear();
            Contacts.Add(ContactToUse);
            AddContact(Body, OtherBody, Contacts);
        }

        /// <summary>
        /// The test is reversed: the other body is tested against the moving body's prepared ray,
        /// with the argument 1.
        /// </summary>
        private void ContinuousCollisionCheck(ExtendableArray<FinalContactInfo> Contacts, Body Body, Body OtherBody)
        {
            if (Body.LastPosition == Body.Position)
                return;

            Contacts.Clear();
            OtherBody.TestForCollisions(Contacts, Body.ContinuousCollisionRay, 1);
        }

        /// <summary>
        /// Synchronization callbacks (begin, one per contact, end) fire only when neither body has
        /// the Active bit. A joint node is created only for a body with positive mass, and only
        /// when one side has ForceCollideOnce and the other has Collidable, so a massless side acts
        /// as fixed. If only OtherBody gets a node, the contact geometry is switched to that body's
        /// side. Joints with no node are never listed in ContactJoints.
        /// </summary>
        private void AddContact(Body Body, Body OtherBody, ExtendableArray<FinalContactInfo> Contacts)
        {
            if ((Body.CollisionMode & CollisionModes.Active) == 0
                && (OtherBody.CollisionMode & CollisionModes.Active) == 0
                && CollisionSynchronization != null)
                CollisionSynchronization.CollisionBegin(Body, OtherBody);
            for (int i = 0; i < Contacts.Count; i++)
            {
                if ((Body.CollisionMode & CollisionModes.Active) == 0
                    && (OtherBody.CollisionMode & CollisionModes.Active) == 0
                    && CollisionSynchronization != null)
                    CollisionSynchronization.OnCollision(Body, OtherBody, Contacts[i].ToCollision());

                ContactJoint c = GetContactJointInfo();
                c.JointNodes.Clear();
                c.contact.geom = Contacts[i];
                c.contact.surface = MaterialManager.GetSurface(ref Body.physics_material, ref OtherBody.physics_material);

                bool Added = false;

                bool Colliding = (((Body.CollisionMode & CollisionModes.ForceCollideOnce) > 0 && (OtherBody.CollisionMode & CollisionModes.Collidable) > 0) ||
                          ((OtherBody.CollisionMode & CollisionModes.ForceCollideOnce) > 0 && (Body.CollisionMode & CollisionModes.Collidable) > 0));
                
                if (Body.Mass > 0)
                {
                    if (Colliding)
                    {
                        JointNodeClass Joint1 = GetJointNode();
                        Joint1.Joint = c;
                        Joint1.OtherBody = Body;
                        c.JointNodes.Add(Joint1);

                        Body.Joints.Add(c);
                        Added = true;
                    }
                }
                if (OtherBody.Mass > 0)
                {
                    if (Colliding)
                    {
                        JointNodeClass Joint2 = GetJointNode();
                        Joint2.Joint = c;
                        Joint2.OtherBody = OtherBody;
                        c.JointNodes.Add(Joint2);

                        if (c.JointNodes.Count == 1)
                            c.contact.geom.SwitchBodies();

                        OtherBody.Joints.Add(c);
                        Added = true;
                    }
                }
                if (Added)
                    ContactJoints.Add(c);
            }
            if ((Body.CollisionMode & CollisionModes.Active) == 0 &&
                (OtherBody.CollisionMode & CollisionModes.Active) == 0 &&
                CollisionSynchronization != null)
                CollisionSynchronization.CollisionEnd(Body, OtherBody);
        }

        #endregion

        #region Enabled Bodies

        /// <summary>
        /// While loading, takes the same lock on Bodies as OnAddBody before moving the body between
        /// lists.
        /// </summary>
        internal void UpdateEnabledBody(Body B, bool enabled)
        {
            if (Loading)
                lock (Bodies)
                    SubUpdateEnabledBody(B, enabled);
            else
                SubUpdateEnabledBody(B, enabled);
        }

        /// <summary>
        /// Moves the body between the enabled and disabled lists. Enabling inserts the body into
        /// the tree if one exists, and disabling removes it from its own node, so disabled bodies
        /// never take part in quadrant searches.
        /// </summary>
        private void SubUpdateEnabledBody(Body B, bool enabled)
        {
            if (enabled)
            {
                DisabledBodies.RemoveObj(B);
                Bodies.Add(B);
                if (Quadrant != null)
                    Quadrant.AddItemCheck(B, false);
            }
            else
            {
                Bodies.RemoveObj(B);
                DisabledBodies.Add(B);
                if (B.MyQuadrant != null)
                    B.MyQuadrant.Remove(B);
            }
        } 
        #endregion
    }
}
