using System;


using Base3DWrappers;
using Utilities;

namespace LanbeDex
{
    /// <summary>
    /// Base collision object others can be derived from
    /// </summary>
    public abstract class CollisionGeometry
    {
        /// <summary>
        /// What to test for collisions in terms of geometry.
        /// </summary>
        public abstract CollisionTypes CollisionType { get; }
        public Body Body;
        /// <summary>
        /// Position (read/write)
        /// </summary>
        public Vector3Class Position = Base3DWrappers.Vector3Class.Create(0, 0, 0);
        /// <summary>
        /// Rotations (read/write)
        /// </summary>
        public MatrixClass Rotation = MatrixClass.CreateFromIdentity();
        /// <summary>
        /// World-space AABB min
        /// </summary>
        public Vector3Class World_AABB_Min = Vector3Class.Create();
        /// <summary>
        /// World-space AABB max
        /// </summary>
        public Vector3Class World_AABB_Max = Vector3Class.Create();
        /// <summary>
        /// Half-size of local-space OBB
        /// </summary>
        public Vector3Class OBB_HalfSize = Vector3Class.Create();
        /// <summary>
        /// Local-space OBB axes
        /// </summary>
        public MatrixClass OBB_Transform = MatrixClass.Create();

        /// <summary>
        /// Object used for temporatily storing geometry position
        /// while the geometry is moved into world space
        /// </summary>
        private Vector3Class tempPosition = Vector3Class.Create(0, 0, 0);
        /// <summary>
        /// This field is static, so every instance shares it as the save slot for the other
        /// object's position. Collision tests on different threads would overwrite each other's
        /// saved values.
        /// </summary>
        private static Vector3Class tempPositionB = Vector3Class.Create(0, 0, 0);
        /// <summary>
        /// Object used for temporatily storing geometry rotation
        /// while the geometry is moved into world space
        /// </summary>
        private MatrixClass tempRotation = MatrixClass.Create();
        /// <summary>
        /// This field is static and shared like tempPositionB, so the same threading limit applies
        /// to the saved rotation.
        /// </summary>
        private static MatrixClass tempRotationB = MatrixClass.Create();
        /// <summary>
        /// The pool is static and shared by every geometry, so all pair tests draw ContactInfo
        /// objects from the same pool.
        /// </summary>
        internal static ClassRecycler<ContactInfo> RecycledContactInfo = new ClassRecycler<ContactInfo>(ContactInfo.CreateBlank, 100, true);
        //constructor
        internal CollisionGeometry()
        {
        }

        /// <summary>
        /// Recalculate AABB and write to World_AABB_Min and World_AABB_Max
        /// </summary>
        public void GenerateAABB(Vector3Class WorldPosition, MatrixClass WorldRotation)
        {
            // The overload takes Max before Min, so the order of the two fields matters here.
            GenerateAABB(WorldPosition, WorldRotation, World_AABB_Max, World_AABB_Min);
        }
        /// <summary>
        /// Recalculate AABB and write to specified recipients
        /// </summary>
        public void GenerateAABB(Vector3Class WorldPosition, MatrixClass WorldRotation, Vector3Class ResultAABBMax, Vector3Class ResultAABBMin)
        {
            // Position and Rotation are briefly overwritten with world-space values so
            // CalculateAABB can read them, then restored. This makes the call non-reentrant, and
            // other code must not read these fields while it runs.
            tempPosition.SetValue(Position);
            tempRotation.SetValue(Rotation);
            Position.SetAs_TransformCoordinate(Position, WorldRotation);
            Position.SetAs_Add(Position, WorldPosition);
            Rotation.SetAs_Multiply(Rotation, WorldRotation);
            CalculateAABB(ResultAABBMax, ResultAABBMin);
            Position.SetValue(tempPosition);
            Rotation.SetValue(tempRotation);
        }
        /// <summary>
        /// Tests for collision between this and another object, writing results to 
        /// FinalContacts
        /// </summary>
        public void TestForCollisions(ExtendableArray<FinalContactInfo> FinalContacts, World PhysicsWorld, CollisionGeometry OtherObj, int MaxContacts, 
            Vector3Class WorldPosition, MatrixClass WorldRotation, Vector3Class OtherObjWorldPosition, MatrixClass OtherObjWorldRotation)
        {
            // The shared pool is released at the start of every pair test.
            RecycledContactInfo.Release();
            tempPosition.SetValue(Position);
            tempRotation.SetValue(Rotation);
            Vector3Class.TransformCoordinate(Position, WorldRotation, Position);
            Position.SetAs_Add(Position, WorldPosition);
            Rotation.SetAs_Multiply(Rotation, WorldRotation);
            // The other object's local values are saved only after this object has moved to world
            // space. The restores below run in matching order.
            tempPositionB.SetValue(OtherObj.Position);
            tempRotationB.SetValue(OtherObj.Rotation);
            Vector3Class.TransformCoordinate(OtherObj.Position, OtherObjWorldRotation, OtherObj.Position);
            OtherObj.Position.SetAs_Add(OtherObj.Position, OtherObjWorldPosition);
            OtherObj.Rotation.SetAs_Multiply(OtherObj.Rotation, OtherObjWorldRotation);
            this.TestForCollisions(FinalContacts, PhysicsWorld, OtherObj, MaxContacts);
            // The loop scans every entry in FinalContacts, not just those added by this call. Any
            // entry whose g2 is this geometry has its bodies switched.
            for (int i = 0; i < FinalContacts.Count; i++)
            {
                // The cast to object makes this a reference comparison, even if == is overloaded.
                if ((object)FinalContacts[i].g2 == (object)this)
                {
                    FinalContacts[i].SwitchBodies();
                }
            }
            Position.SetValue(tempPosition);
            Rotation.SetValue(tempRotation);
            OtherObj.Position.SetValue(tempPositionB);
            OtherObj.Rotation.SetValue(tempRotationB);
        }

        /// <summary>
        /// Overrides run while both geometries hold world-space Position and Rotation.
        /// </summary>
        protected abstract void TestForCollisions(ExtendableArray<FinalContactInfo> FinalContacts, World PhysicsWorld, CollisionGeometry obj, int MaxContacts);
        
        /// <summary>
        /// Calculates AABB for collider geometry (writes results to the specified parameters)
        /// </summary>
        public abstract void CalculateAABB(Vector3Class ResultMax, Vector3Class ResultMin);
        /// <summary>
        /// Calculates OBB for collider geometry (writes results to the local-space OBB_HalfSize and OBB_Transform
        /// parameters)
        /// </summary>
        public abstract void CalculateOBB();
    }

    /// <summary>
    /// Collision algorithm X that cannot move or rote (plane) that can be attached to a body
    /// </summary>
    public class Collision_Plane : CollisionGeometry
    {
        public PlaneClass Plane;

        /// <summary>
        /// Returns CollisionTypes.Plane
        /// </summary>
        public override CollisionTypes CollisionType
        {
            get { return CollisionTypes.Plane; }
        }

        /// <summary>
        /// Calculates AABB for plane
        /// </summary>
        public override void CalculateAABB(Vector3Class Max, Vector3Class Min)
        {
            // The box is unbounded on every axis unless the normal lies exactly along one axis.
            // The checks compare with zero exactly, so a slightly tilted normal leaves the box
            // infinite.
            float MaxBounds = float.MaxValue;
            
            Min.X = -MaxBounds;
            Max.X = MaxBounds;
            Min.Y = -MaxBounds;
            Max.Y = MaxBounds;
            Min.Z = -MaxBounds;
            Max.Z = MaxBounds;
            if (Plane.Normal.Y == 0 && Plane.Normal.Z == 0)
            {
                Min.X = (Plane.Normal.X > 0) ? (-MaxBounds) : (-Plane.D);
                // For a normal (0,1,0) with D = 2, the Y range becomes -MaxValue to 2. For
                // (0,-1,0) with D = 2, it becomes -2 to MaxValue.
                Max.X = (Plane.Normal.X > 0) ? (Plane.D) : (MaxBounds);
            }
            else if (Plane.Normal.X == 0 && Plane.Normal.Z == 0)
            {
                Min.Y = (Plane.Normal.Y > 0) ? (-MaxBounds) : (-Plane.D);
                Max.Y = (Plane.Normal.Y > 0) ? (Plane.D) : (MaxBounds);
            }
            else if (Plane.Normal.Y == 0 && Plane.Normal.X == 0)
            {
                Min.Z = (Plane.Normal.Z > 0) ? (-MaxBounds) : (-Plane.D);
                Max.Z = (Plane.Normal.Z > 0) ? (Plane.D) : (MaxBounds);
            }
        }

        /// <summary>
        /// (Not supported) Calcultes the OBB of a plane
        /// </summary>
        public override void CalculateOBB()
        {
            // Planes have no OBB, so calling this always throws.
            throw new NotImplementedException();
        }

        protected override void TestForCollisions(ExtendableArray<FinalContactInfo> FinalContacts, World PhysicsWorld, CollisionGeometry obj, int MaxContacts)
        {
            // The plane is always passed to the other shape's routine. Plane-plane and any other
            // unlisted pair throw, and the message names the other type.
            switch (obj.CollisionType)
            {
                case CollisionTypes.Sphere:
                    Collision_Sphere.CollideSpherePlane(FinalContacts, PhysicsWorld, (Collision_Sphere)obj, this);
                    break;
                case CollisionTypes.Box:
                    Collision_Box.CollideBoxPlane(FinalContacts, PhysicsWorld, (Collision_Box)obj, this, MaxContacts);
                    break;
                case CollisionTypes.Capsule:
                    Collision_Capsule.CollideCapsulePlane(FinalContacts, PhysicsWorld, (Collision_Capsule)obj, this, MaxContacts);
                    break;
                default:
                    throw new NotImplementedException("Plane - " + obj.CollisionType);

            }
        }
    }
}
