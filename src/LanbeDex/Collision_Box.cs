/*
 * A box geometry that reports its world bounds and oriented bounds, sends each pair test to the
 * routine for the other geometry's type, and holds the box-box and box-plane tests. CollideBoxBox
 * first runs a separating axis test that leaves its chosen normal in the static BestAxis. Only
 * then does it build contacts through AddContact, which reads that field and gives every contact
 * the same depth. Corners come from GetCorner, and inside tests from Contains, which relies on
 * ClosestBoxPoint.
 */
using System;
using Base3DWrappers;
using Utilities;

namespace LanbeDex
{
    /// <summary>
    /// A box collision geometry; Sides holds the lengths of its sides along its local axes.
    /// </summary>
    public class Collision_Box : CollisionGeometry
    {
        public Vector3Class Sides = Vector3Class.Create();

        public Collision_Box(Vector3Class Sides)
        {
            this.Sides.SetValue(Sides);
        }

        public override CollisionTypes CollisionType
        {
            get { return CollisionTypes.Box; }
        }

        public override void CalculateAABB(Vector3Class Max, Vector3Class Min)
        {
            // Rotation is read as a 4-wide matrix, R[4*row + col]. Each world half extent sums the
            // absolute row entries times the sides; e.g. with no rotation dx is half of Sides.X,
            // and a quarter turn about Z swaps the X and Y extents.
            MatrixClass R = Rotation;
            float dx = 0.5f * (Math.Abs(R[0] * Sides.X) + Math.Abs(R[1] * Sides.Y) + Math.Abs(R[2] * Sides.Z));
            float dy = 0.5f * (Math.Abs(R[4] * Sides.X) + Math.Abs(R[5] * Sides.Y) + Math.Abs(R[6] * Sides.Z));
            float dz = 0.5f * (Math.Abs(R[8] * Sides.X) + Math.Abs(R[9] * Sides.Y) + Math.Abs(R[10] * Sides.Z));
            Min.SetValue(Position.X - dx, Position.Y - dy, Position.Z - dz);
            Max.SetValue(Position.X + dx, Position.Y + dy, Position.Z + dz);
        }

        public override void CalculateOBB()
        {
            float half = 0.5f;
            OBB_HalfSize.SetAs_Multiply(Sides, ref half);
            OBB_Transform.SetAs_Translation(Position);
            OBB_Transform.SetAs_Multiply(Rotation, OBB_Transform);
        }

        protected override void TestForCollisions(ExtendableArray<FinalContactInfo> FinalContacts, World PhysicsWorld, CollisionGeometry obj, int MaxContacts)
        {
            // The sphere, capsule, trimesh and ray handlers take the other geometry as their first
            // argument, while box-box and box-plane put this box first. Any other type throws
            // NotImplementedException.
            switch (obj.CollisionType)
            {
                case CollisionTypes.Sphere:
                    Collision_Sphere.CollideSphereBox(FinalContacts, PhysicsWorld, (Collision_Sphere)obj, this);
                    break;
                case CollisionTypes.Box:
                    CollideBoxBox(FinalContacts, PhysicsWorld, this, (Collision_Box)obj, MaxContacts);
                    break;
                case CollisionTypes.Capsule:
                    Collision_Capsule.CollideCapsuleBox(FinalContacts, PhysicsWorld, (Collision_Capsule)obj, this);
                    break;
                case CollisionTypes.Plane:
                    CollideBoxPlane(FinalContacts, PhysicsWorld, this, (Collision_Plane)obj, MaxContacts);
                    break;
                case CollisionTypes.TriMesh:
                    Collision_Trimesh.CollideTrimeshBox(FinalContacts, PhysicsWorld, (Collision_Trimesh)obj, this, MaxContacts);
                    break;
                case CollisionTypes.Ray:
                    Collision_Ray.CollideRayBox(FinalContacts, PhysicsWorld, (Collision_Ray)obj, this);
                    break;
                default:
                    throw new NotImplementedException("Box - " + obj.CollisionType);
            }
        }

        #region Collision Code

        /// <summary>
        /// Scratch vectors shared by every box and every call. BestAxis carries the normal from
        /// CollideBoxBox's axis loop to AddContact, and Inside is overwritten by each Contains
        /// call.
        /// </summary>
        private static Vector3Class Corner = Vector3Class.Create();
        private static Vector3Class Inside = Vector3Class.Create();
        private static Vector3Class Axis = Vector3Class.Create();
        private static Vector3Class BestAxis = Vector3Class.Create();
        private static Vector3Class Delta = Vector3Class.Create();
        private static Vector3Class AxisA = Vector3Class.Create();
        private static Vector3Class AxisB = Vector3Class.Create();

        /// <summary>
        /// Corner i (0-7) of the box in world space.
        /// </summary>
        public void GetCorner(int i, Vector3Class Result)
        {
            // Bit 0 of i picks the X sign, bit 1 the Y sign and bit 2 the Z sign, with a clear bit
            // meaning plus; e.g. i 5 gives (-X, +Y, -Z). The local offset is turned by the
            // rotation columns and added to Position.
            float sx = ((i & 1) == 0 ? 0.5f : -0.5f) * Sides.X;
            float sy = ((i & 2) == 0 ? 0.5f : -0.5f) * Sides.Y;
            float sz = ((i & 4) == 0 ? 0.5f : -0.5f) * Sides.Z;
            Result.SetValue(
                Position.X + Rotation[0] * sx + Rotation[1] * sy + Rotation[2] * sz,
                Position.Y + Rotation[4] * sx + Rotation[5] * sy + Rotation[6] * sz,
                Position.Z + Rotation[8] * sx + Rotation[9] * sy + Rotation[10] * sz);
        }

        /// <summary>
        /// Half the extent of the box along a unit axis.
        /// </summary>
        private float Projection(Vector3Class Axis)
        {
            float Sum = 0;
            for (int i = 0; i < 3; i++)
                Sum += 0.5f * Sides[i] * Math.Abs(Axis.X * Rotation[i] + Axis.Y * Rotation[4 + i] + Axis.Z * Rotation[8 + i]);
            return Sum;
        }

        /// <summary>
        /// Separating axis test over the 15 axes of two boxes. The axis of least overlap gives the normal (out of
        /// box2, into box1) and the depth; the contacts are the corners of each box inside the other, or, when
        /// edges cross, the point between the nearest points of the boxes.
        /// </summary>
        public static void CollideBoxBox(ExtendableArray<FinalContactInfo> Contacts, World PhysicsWorld, Collision_Box box1, Collision_Box box2, int MaxContacts)
        {
            Delta.SetAs_Subtract(box1.Position, box2.Position);
            float Least = float.MaxValue;
            // Axes 0-2 are box1's columns, 3-5 are box2's, and 6-14 are the cross products of box1
            // column (a - 6) / 3 with box2 column (a - 6) % 3; e.g. a 10 crosses column 1 with
            // column 1. A cross of parallel columns can't be normalized, so that axis is skipped.
            for (int a = 0; a < 15; a++)
            {
                if (a < 6)
                    GetAxisColumn(a < 3 ? box1.Rotation : box2.Rotation, a % 3, Axis);
                else
                {
                    GetAxisColumn(box1.Rotation, (a - 6) / 3, AxisA);
                    GetAxisColumn(box2.Rotation, (a - 6) % 3, AxisB);
                    Axis.SetAs_Cross(AxisA, AxisB);
                    if (!CrazyMath.SafeNormalize(Axis))
                        continue;
                }
                float Dist;
                Vector3Class.Dot(Delta, Axis, out Dist);
                float Overlap = box1.Projection(Axis) + box2.Projection(Axis) - Math.Abs(Dist);
                // A negative overlap on any axis means the boxes are apart and no contact is made;
                // boxes that just touch, with overlap 0, go on.
                if (Overlap < 0)
                    return;
                // prefer face axes over nearly equal edge axes
                if (Overlap < Least - (a < 6 ? 0 : 1e-4f))
                {
                    Least = Overlap;
                    // Dist is measured along Delta, which runs from box2 to box1, so this sign
                    // turns the axis to point from box2 toward box1.
                    float Sign = Dist < 0 ? -1 : 1;
                    BestAxis.SetAs_Multiply(Axis, ref Sign);
                }
            }

            int Found = 0;
            // Corners of box2 inside box1 are taken first, then box1's corners inside box2.
            // MaxContacts caps the total over both loops, and every contact carries the normal
            // BestAxis and the depth Least.
            for (int i = 0; i < 8 && Found < MaxContacts; i++)
            {
                box2.GetCorner(i, Corner);
                // Contains counts a corner lying on the surface as inside.
                if (box1.Contains(Corner))
                {
                    AddContact(Contacts, PhysicsWorld, box1, box2, Corner, Least);
                    Found++;
                }
            }
            for (int i = 0; i < 8 && Found < MaxContacts; i++)
            {
                box1.GetCorner(i, Corner);
                if (box2.Contains(Corner))
                {
                    AddContact(Contacts, PhysicsWorld, box1, box2, Corner, Least);
                    Found++;
                }
            }
            // With no corner inside, as when edges cross, the contact is the midpoint between
            // box2's point nearest box1's centre and box1's point nearest that point.
            if (Found == 0)
            {
                CollisionUtilities.ClosestBoxPoint(box1.Position, box2.Position, box2.Rotation, box2.Sides, Inside);
                CollisionUtilities.ClosestBoxPoint(Inside, box1.Position, box1.Rotation, box1.Sides, Corner);
                Vector3Class.Lerp(Inside, Corner, 0.5f, Corner);
                AddContact(Contacts, PhysicsWorld, box1, box2, Corner, Least);
            }
        }

        private static void AddContact(ExtendableArray<FinalContactInfo> Contacts, World PhysicsWorld, Collision_Box box1, Collision_Box box2, Vector3Class Pos, float Depth)
        {
            ContactInfo contact = PhysicsWorld.GetContactInfo();
            contact.g1 = box1; contact.g2 = box2;
            contact.Normal.SetValue(BestAxis);
            contact.Pos.SetValue(Pos);
            contact.Depth = Depth;
            Contacts.Add(contact.GenerateFinalContact());
        }

        private static void GetAxisColumn(MatrixClass R, int i, Vector3Class Result)
        {
            Result.SetValue(R[i], R[4 + i], R[8 + i]);
        }

        private bool Contains(Vector3Class Point)
        {
            return CollisionUtilities.ClosestBoxPoint(Point, Position, Rotation, Sides, Inside) <= 0;
        }

        /// <summary>
        /// A contact for each corner of the box below the plane, the deepest first.
        /// </summary>
        public static void CollideBoxPlane(ExtendableArray<FinalContactInfo> Contacts, World PhysicsWorld, Collision_Box box, Collision_Plane cplane, int MaxContacts)
        {
            int Found = 0;
            // Corners are visited in index order 0-7, and each corner at or below the plane (Depth
            // 0 or more) is kept until MaxContacts is reached. A cap below that count therefore
            // keeps the lower-indexed corners, not the deepest ones.
            for (int i = 0; i < 8 && Found < MaxContacts; i++)
            {
                box.GetCorner(i, Corner);
                float Dist;
                Vector3Class.Dot(cplane.Plane.Normal, Corner, out Dist);
                // Depth is how far the corner lies below the plane along its normal; e.g. normal
                // (0,1,0), D 0 and a corner at height -0.2 give 0.2.
                float Depth = cplane.Plane.D - Dist;
                if (Depth < 0)
                    continue;
                ContactInfo contact = PhysicsWorld.GetContactInfo();
                contact.g1 = box; contact.g2 = cplane;
                contact.Normal.SetValue(cplane.Plane.Normal);
                contact.Pos.SetValue(Corner);
                contact.Depth = Depth;
                Contacts.Add(contact.GenerateFinalContact());
                Found++;
            }
        }

        #endregion
    }
}
