/*
 * Triangle-mesh collision geometry whose face data is built once per mesh name and shared through
 * a static, lock-guarded cache of parallel name and quadrant lists. Each collide routine composes
 * InitialMeshOffset with Rotation and asks the TrimeshQuadrant for faces touching the other shape.
 * It transforms each such triangle by that matrix and Position, then runs a per-triangle test.
 * PruneContacts keeps the deepest contact of every triangle and caps the total at MaxContacts. All
 * scratch buffers are static and shared by every instance, so collision calls must not overlap;
 * TestForCollisions itself accepts only rays.
 */
using System;
using System.Collections.Generic;
using Utilities;
using Base3DWrappers;
using EvteLor;

namespace LanbeDex
{
    public class Collision_Trimesh : CollisionGeometry
    {
        /// <summary>
        /// Passed to every per-triangle test as its contact limit.
        /// </summary>
        private const int MaxContactsPerTriangle = 3;

        private static Vector3Class SubMin = Vector3Class.Create();
        private static Vector3Class SubMax = Vector3Class.Create();
        private static MatrixClass tempM = MatrixClass.Create();

        /// <summary>
        /// Parallel lists in which a name and its quadrant share an index, so every change must
        /// touch both at the same index; LoadedMeshes also serves as the lock object.
        /// </summary>
        private static List<string> LoadedMeshNames = new List<string>();
        private static List<TrimeshQuadrant> LoadedMeshes = new List<TrimeshQuadrant>();

        /// <summary>
        /// optimization - this is an initial offset that is pre-applied. Saves us from having to calculate this each frame.
        /// </summary>
        private MatrixClass InitialMeshOffset = MatrixClass.Create();

        private static Vector3Class AABB_Max = Vector3Class.Create();
        private static Vector3Class AABB_Min = Vector3Class.Create();
        /// <summary>
        /// Shared by every instance built from the same mesh name.
        /// </summary>
        private TrimeshQuadrant MeshFaceQuadrant;
        private static ExtendableArray<NeoFaceData> Faces = new ExtendableArray<NeoFaceData>(100);
        private static ExtendableArray<FinalContactInfo> TriContacts = new ExtendableArray<FinalContactInfo>(10);

        private static CollisionGeometries.Trimesh.sTrimeshBoxColliderData TBCData = new CollisionGeometries.Trimesh.sTrimeshBoxColliderData();
        private static Vector3Class[] Triangle = new Vector3Class[]{ Vector3Class.Create(), Vector3Class.Create(), Vector3Class.Create() };
        private static Vector3Class Normal = Vector3Class.Create();
        private static CollisionGeometries.Trimesh.sTrimeshCapsuleColliderData TCCData = new CollisionGeometries.Trimesh.sTrimeshCapsuleColliderData();

        private Vector3Class[] LocalTriangle = new Vector3Class[] { Vector3Class.Create(), Vector3Class.Create(), Vector3Class.Create() };

        /// <summary>
        /// Reuses the cached quadrant for MeshName or builds a new one. C# locks are reentrant, so
        /// LoadMesh's inner lock on the same list does not block here; because the name was already
        /// checked, its null branch is not reached from this path.
        /// </summary>
        public Collision_Trimesh(string MeshName, MatrixClass InitialMeshOffset, EvteLor.Definitions.RenderControllerInterface RenderController)
        {
            this.InitialMeshOffset = InitialMeshOffset;
            lock (LoadedMeshes)
            {
                if (LoadedMeshNames.Contains(MeshName))
                {
                    MeshFaceQuadrant = LoadedMeshes[LoadedMeshNames.IndexOf(MeshName)];
                }
                else
                {
                    MeshFaceQuadrant = LoadMesh(MeshName, RenderController);
                }
            }
        }

        public int FaceCount
        {
            get
            {
                return MeshFaceQuadrant.FaceCount;
            }
        }

        /// <summary>
        /// Builds and caches the quadrant for a mesh, returning null when the name is already
        /// loaded.
        /// </summary>
        public static TrimeshQuadrant LoadMesh(string MeshName, EvteLor.Definitions.RenderControllerInterface RenderController)
        {
            // we need to build a trimesh quadrant
            lock (LoadedMeshes)
            {
                if (LoadedMeshNames.Contains(MeshName))
                {
                    // oops no double loadin' duh
                    return null;
                }
                else
                {
                    EvteLor.Definitions.MadMesh.MeshData Mesh = RenderController.GetMeshData(MeshName);
                    // Every three indices form one triangle; integer division ignores any indices
                    // after the last full triple.
                    NeoFaceData[] FaceData = new NeoFaceData[Mesh.Indices.Length / 3];
                    SubMin.SetValue(float.MaxValue, float.MaxValue, float.MaxValue);
                    SubMax.SetValue(float.MinValue, float.MinValue, float.MinValue);
                    for (int i = 0; i < Mesh.Indices.Length / 3; i++)
                    {
                        Vector3Class v1 = Vector3Class.Create(Mesh.Vertices[Mesh.Indices[i * 3]].position);
                        Vector3Class v2 = Vector3Class.Create(Mesh.Vertices[Mesh.Indices[1 + i * 3]].position);
                        Vector3Class v3 = Vector3Class.Create(Mesh.Vertices[Mesh.Indices[2 + i * 3]].position);
                        Vector3Class normal = Vector3Class.Create(0, 0, 0);

                        // The face normal is (v1 - v3) × (v1 - v2), normalized, so the index
                        // winding decides which side it faces.
                        tempV.SetAs_Subtract(v1, v2);
                        normal.SetAs_Subtract(v1, v3);
                        normal.SetAs_Cross(normal, tempV);
                        normal.Normalize();
                        NeoFaceData NewFace = new NeoFaceData(v1, v2, v3, normal);

                        FaceData[i] = NewFace;

                        // learn all the aabb for the mesh
                        SubMax.X = Math.Max(SubMax.X, NewFace.AABBMax.X);
                        // SubMin and SubMax start at the float extremes so the first face sets
                        // them; once the loop ends they bound every face and size the quadrant.
                        SubMax.Y = Math.Max(SubMax.Y, NewFace.AABBMax.Y);
                        SubMax.Z = Math.Max(SubMax.Z, NewFace.AABBMax.Z);
                        SubMin.X = Math.Min(SubMin.X, NewFace.AABBMin.X);
                        SubMin.Y = Math.Min(SubMin.Y, NewFace.AABBMin.Y);
                        SubMin.Z = Math.Min(SubMin.Z, NewFace.AABBMin.Z);
                    }
                    Mesh.Dispose();

                    TrimeshQuadrant Quad = new TrimeshQuadrant(SubMin, SubMax);

                    for (int i = 0; i < FaceData.Length; ++i)
                        Quad.AddItemCheck(FaceData[i]);

                    Quad.Trim();

                    // array to list
                    LoadedMeshNames.Add(MeshName);
                    LoadedMeshes.Add(Quad);

                    // The Init methods of the collider helpers run again after each new mesh load.
                    CollisionGeometries.Trimesh.sTrimeshBoxColliderData.Init();
                    CollisionGeometries.Trimesh.sTrimeshCapsuleColliderData.Init();
                    CollisionGeometries.Trimesh.TrimeshRay.Init();
                    CollisionGeometries.Trimesh.TrimeshSphere.Init();
                    return Quad;
                }
            }
        }

        /// <summary>
        /// Returns the cache's own list, so callers see changes to it and can alter it without
        /// taking the lock.
        /// </summary>
        public static List<string> GetLoadedMeshNames()
        {
            return LoadedMeshNames;
        }

        /// <summary>
        /// Empties the cache; instances already built keep their own reference in MeshFaceQuadrant.
        /// </summary>
        public static void ClearLoadedMeshNames()
        {
            lock (LoadedMeshes)
            {
                LoadedMeshes.Clear();
                LoadedMeshNames.Clear();
            }
        }

        /// <summary>
        /// Removes each named mesh at the same index in both lists. Each name must be loaded, since
        /// IndexOf gives -1 for an unknown name and RemoveAt(-1) throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static void ClearLoadedMeshNames(List<string> Removers)
        {
            int IndexToRemove;
            lock (LoadedMeshes)
            {
                foreach (string Mesh in Removers)
                {
                    IndexToRemove = LoadedMeshNames.IndexOf(Mesh);
                    LoadedMeshes.RemoveAt(IndexToRemove);
                    LoadedMeshNames.RemoveAt(IndexToRemove);
                }
            }
        }

        public override CollisionTypes CollisionType
        {
            get { return CollisionTypes.TriMesh; }
        }

        protected override void TestForCollisions(ExtendableArray<FinalContactInfo> FinalContacts, World PhysicsWorld, CollisionGeometry obj, int MaxContacts)
        {
            // Only Ray partners are dispatched here; any other type throws
            // NotImplementedException.
            CollisionTypes OtherCollisionType = obj.CollisionType;

            if (OtherCollisionType == CollisionTypes.Ray)
            {
                CollideTrimeshRay(FinalContacts, PhysicsWorld, this, (Collision_Ray)obj, MaxContacts);
            }
            else
            {
                throw new NotImplementedException("Ray - " + obj.CollisionType);
            }
        }

        /// <summary>
        /// tempM is InitialMeshOffset composed with Rotation, the same transform the collide
        /// routines use; the quadrant turns it and Position into world bounds.
        /// </summary>
        public override void CalculateAABB(Vector3Class Max, Vector3Class Min)
        {
            tempM.SetAs_Multiply(InitialMeshOffset, this.Rotation);
            MeshFaceQuadrant.CalculateAABB(tempM, this.Position, Max, Min);
        }

		public override void CalculateOBB()
		{
			CalculateAABB(AABB_Max, AABB_Min);
            // The OBB takes the AABB's half size and a pure translation to its centre, with no
            // rotation. For example, Min (0,0,0) and Max (4,2,2) give half size (2,1,1) and centre
            // (2,1,1).
            OBB_HalfSize.SetAs_Subtract(AABB_Max, AABB_Min);
            float half = 0.5f;
            OBB_HalfSize.SetAs_Multiply(OBB_HalfSize, ref half);
			tempV.SetAs_Add(OBB_HalfSize, AABB_Min);
			OBB_Transform.SetAs_Translation(tempV);
		}

        /// <summary>
        /// Box pairs: TBCData is set up once per call, before the face loop, and each triangle is
        /// then tested through it.
        /// </summary>
        public static void CollideTrimeshBox(ExtendableArray<FinalContactInfo> FinalContacts, World PhysicsWorld, Collision_Trimesh Trimesh, Collision_Box Box, int MaxContacts)
        {
            Faces.Clear();
            tempM.SetAs_Multiply(Trimesh.InitialMeshOffset, Trimesh.Rotation);
            Trimesh.MeshFaceQuadrant.FindIntersectingFaces(Faces, Trimesh.Position, tempM, Box);

            if ( Faces.Count == 0)
            {
                return;
            }
            TBCData.SetupInitialContext(Trimesh, Box, MaxContactsPerTriangle);

            for (int i = 0; i < Faces.Count; i++)
            {
                TriContacts.Clear();
                // Triangle and Normal are overwritten for every face; i is the face's position in
                // Faces.
                Faces[i].FetchTransformedTriangle(Triangle, Normal, tempM, Trimesh.Position);
                TBCData.TestCollisionForSingleTriangle( TriContacts, PhysicsWorld, i, Triangle);
                // Only the deepest contact of this triangle reaches FinalContacts.
                PruneContacts(TriContacts, FinalContacts, MaxContacts, Normal);
            }
        }

        /// <summary>
        /// Capsule pairs follow the same flow as the box routine, with every test flag enabled
        /// through kUseAll.
        /// </summary>
        public static void CollideTrimeshCapsule(ExtendableArray<FinalContactInfo> FinalContacts, World PhysicsWorld, Collision_Trimesh Trimesh, Collision_Capsule Capsule, int MaxContacts)
        {
            Faces.Clear();
            tempM.SetAs_Multiply(Trimesh.InitialMeshOffset, Trimesh.Rotation);
            Trimesh.MeshFaceQuadrant.FindIntersectingFaces(Faces, Trimesh.Position, tempM, Capsule);
            if (Faces.Count == 0)
            {
                return;
            }

            TCCData.SetupInitialContext(Trimesh, Capsule, MaxContactsPerTriangle);

			for (int i = 0; i < Faces.Count; i++)
			{
                TriContacts.Clear();
                Faces[i].FetchTransformedTriangle(Triangle, Normal, tempM, Trimesh.Position);
                TCCData.TestCollisionForSingleTriangle(TriContacts, PhysicsWorld, i, Triangle, CollisionGeometries.Trimesh.sTrimeshCapsuleColliderData.FLAGS.kUseAll);
                PruneContacts(TriContacts, FinalContacts, MaxContacts, Normal);
			}
        }

        public static void CollideTrimeshSphere(ExtendableArray<FinalContactInfo> FinalContacts, World PhysicsWorld, Collision_Trimesh Trimesh, Collision_Sphere Sphere, int MaxContacts)
        {
            Faces.Clear();
            tempM.SetAs_Multiply(Trimesh.InitialMeshOffset, Trimesh.Rotation);
            Trimesh.MeshFaceQuadrant.FindIntersectingFaces(Faces, Trimesh.Position, tempM, Sphere);
            if (Faces.Count == 0)
            {
                return;
            }

			// One ContactInfo, tagged trimesh then sphere, is passed to every triangle test in the
			// loop.
			ContactInfo TempContact = PhysicsWorld.GetContactInfo();
			TempContact.g1 = Trimesh;
			TempContact.g2 = Sphere;
			for (int i = 0; i < Faces.Count; i++)
			{
				TriContacts.Clear();
				Faces[i].FetchTransformedTriangle( Triangle, Normal, tempM, Trimesh.Position);
				CollisionGeometries.Trimesh.TrimeshSphere.TestCollisionForSingleTriangle(TriContacts, i, Triangle, Sphere.Position, Sphere.Radius, TempContact, MaxContactsPerTriangle);
                PruneContacts(TriContacts, FinalContacts, MaxContacts, Normal);
			}
        }

        /// <summary>
        /// Ray pairs, also reached from Collision_Ray; here g1 is the trimesh and g2 the ray.
        /// </summary>
        public static void CollideTrimeshRay(ExtendableArray<FinalContactInfo> FinalContacts, World PhysicsWorld, Collision_Trimesh Trimesh, Collision_Ray Ray, int MaxContacts)
        {
            Faces.Clear();
            tempM.SetAs_Multiply(Trimesh.InitialMeshOffset, Trimesh.Rotation);
            Trimesh.MeshFaceQuadrant.FindIntersectingFaces(Faces, Trimesh.Position, tempM, Ray);
            if (Faces.Count == 0)
            {
                return;
            }

            ContactInfo TempContact = PhysicsWorld.GetContactInfo();
            TempContact.g1 = Trimesh;
            TempContact.g2 = Ray;

            for (int i = 0; i < Faces.Count; i++)
            {
                TriContacts.Clear();
                Faces[i].FetchTransformedTriangle(Triangle, Normal, tempM, Trimesh.Position);
                CollisionGeometries.Trimesh.TrimeshRay.TestCollisionForSingleTriangle(TriContacts, i, Triangle, Ray, TempContact, MaxContactsPerTriangle);
                PruneContacts(TriContacts, FinalContacts, MaxContacts, Normal);
            }
        }

        /// <summary>
        /// False, so PruneContacts keeps each contact's own normal rather than the triangle normal.
        /// </summary>
        private static bool UseFaceNormal = false;
        private static Vector3Class tempV = Vector3Class.Create();
        /// <summary>
        /// Takes the deepest contact of a triangle into FinalContacts. Once more than MaxContacts
        /// are collected, the shallowest collected contact is dropped.
        /// </summary>
        private static void PruneContacts(ExtendableArray<FinalContactInfo> NewContacts, ExtendableArray<FinalContactInfo> FinalContacts, int MaxContacts, Vector3Class Normal)
        {
            
            // pick the deepest contact of this triangle
            if ( NewContacts.Count == 0)
            {
                return;
            }
            FinalContactInfo TempContact = NewContacts[0];
            int i;
            if (NewContacts.Count > 1)
            {
                for (i = 1; i < NewContacts.Count; i++)
                {
                    // Strict > keeps the first of several equally deep contacts.
                    if (NewContacts[i].Depth > TempContact.Depth)
                    {
                        TempContact = NewContacts[i];
                    }
                }
            }
            if (UseFaceNormal)
            {
				TempContact.Normal.SetValue(Normal);
            }
            
            FinalContacts.Add(TempContact);
            // Example: with MaxContacts 2 and stored depths 0.3 and 0.1, adding 0.5 makes three
            // contacts, so the shallowest (0.1) is removed and 0.3 and 0.5 remain.
            if (FinalContacts.Count <= MaxContacts)
            {
                // wait until we have maxcontacts
                return;
            }

            // cull out a point if there's more than MaxContacts
            i = 0;
            // Strict < removes the earliest of several equally shallow contacts. One removal per
            // call is enough because each call adds only one contact.
            for (int j = 1; j < FinalContacts.Count; j++)
            {
                if (FinalContacts[j].Depth < FinalContacts[i].Depth)
                {
                    i = j;
                }
            }
            FinalContacts.RemoveAt(i);
        }

        /// <summary>
        /// Adds each triangle's list whole while the total stays under MaxContacts. Otherwise each
        /// contact's Depth is reset to its squared distance from RayBase, and the contact is added
        /// if there is room. When full, it replaces the stored contact with the largest Depth above
        /// its own, so nearer hits win; a contact farther than all stored ones is dropped.
        /// </summary>
        private static void PruneRayContacts(ExtendableArray<FinalContactInfo> Contacts, List<List<FinalContactInfo>> TriContacts, Vector3Class RayBase, int MaxContacts)
        {
            FinalContactInfo contact;
            foreach (List<FinalContactInfo> Con in TriContacts)
            {
                // Lists added whole keep their existing Depth values.
                if (Contacts.Count + Con.Count < MaxContacts)
                {
                    Contacts.AddRange(Con);
                }
                else
                {
                    foreach (FinalContactInfo contactinfo in Con)
					{

						contact = contactinfo;
					
						// measure a quick depth
						tempV.SetAs_Subtract(contact.Pos, RayBase);
						Vector3Class.LengthSq(tempV, out contact.Depth);

						// add the contact, removing the deepest contact
						if (Contacts.Count < MaxContacts)
						{
							// under max contacts
							Contacts.Add(contact);
						}
						else
						{
							int DeepestIndex = -1;
							float Depth = contact.Depth;
							// over max contacts
							for (int i = 0; i < Contacts.Count; i++)
							{
								if (Contacts[i].Depth > Depth)
								{
									// found a deeper contact
									DeepestIndex = i;
									// Depth tracks the largest value seen so far, so the loop ends
									// on the farthest stored contact.
									Depth = Contacts[i].Depth; // Beware!
								}
							}
							if (DeepestIndex >= 0)
							{
								Contacts[DeepestIndex] = contact;
							}
						}
					}
}
            }
        }

        /// <summary>
        /// Delegates to the quadrant using this geometry's Rotation and Position.
        /// </summary>
        public void FetchTransformedTriangle(int index, Vector3Class[] ResultVertices, Vector3Class ResultNormal)
        {
            MeshFaceQuadrant.FetchTransformedTriangle(index, Rotation, Position, ResultVertices, ResultNormal);
        }
    }
}
