using Base3DWrappers;
using Utilities;

namespace LanbeDex.CollisionGeometries.Trimesh
{
    /// <summary>
    /// Collides a box with the triangles of a trimesh one at a time: the box corners below the triangle's plane
    /// that lie over the triangle, and the triangle corners inside the box.
    /// </summary>
    public class sTrimeshBoxColliderData
    {
        /// <summary>
        /// Shared static scratch, so calls on any instance must not overlap.
        /// </summary>
        private static Vector3Class Corner = Vector3Class.Create();
        private static Vector3Class OnTriangle = Vector3Class.Create();
        private static Vector3Class Inside = Vector3Class.Create();
        private static Vector3Class PlaneNormal = Vector3Class.Create();
        private static Vector3Class EdgeA = Vector3Class.Create();
        private static Vector3Class EdgeB = Vector3Class.Create();

        private Collision_Trimesh Trimesh;
        private Collision_Box Box;
        private int MaxContacts;

        internal static void Init()
        {
        }

        /// <summary>
        /// Must be called before TestCollisionForSingleTriangle, which reads all three fields.
        /// </summary>
        public void SetupInitialContext(Collision_Trimesh Trimesh, Collision_Box Box, int MaxContacts)
        {
            this.Trimesh = Trimesh;
            this.Box = Box;
            this.MaxContacts = MaxContacts;
        }

        public void TestCollisionForSingleTriangle(ExtendableArray<FinalContactInfo> Contacts, World PhysicsWorld, int TriIndex, Vector3Class[] Triangle)
        {
            EdgeA.SetAs_Subtract(Triangle[1], Triangle[0]);
            EdgeB.SetAs_Subtract(Triangle[2], Triangle[0]);
            PlaneNormal.SetAs_Cross(EdgeA, EdgeB);
            if (!CrazyMath.SafeNormalize(PlaneNormal))
                return;
            float CentreSide, PlaneSide;
            Vector3Class.Dot(PlaneNormal, Box.Position, out CentreSide);
            Vector3Class.Dot(PlaneNormal, Triangle[0], out PlaneSide);
            // A box whose centre is behind the triangle's plane gives no contacts.
            if (CentreSide < PlaneSide)
                return; // behind the triangle

            // Found counts across both loops, so box corners and triangle corners share the
            // MaxContacts limit.
            int Found = 0;
            for (int i = 0; i < 8 && Found < MaxContacts; i++)
            {
                Box.GetCorner(i, Corner);
                float Side;
                Vector3Class.Dot(PlaneNormal, Corner, out Side);
                // How far the corner lies below the plane. For example, PlaneSide 2 and Side 1.5
                // give 0.5. Corners above the plane are skipped.
                float Depth = PlaneSide - Side;
                if (Depth < 0)
                    continue;
                CollisionUtilities.ClosestTrianglePoint(Corner, Triangle[0], Triangle[1], Triangle[2], OnTriangle);
                float OffPlaneSq;
                Vector3Class.DistanceSq(Corner, OnTriangle, out OffPlaneSq);
                // A corner lies over the triangle only if its nearest triangle point is straight
                // below it, at distance Depth. A slack of 1e-4 on the squared distance absorbs
                // rounding.
                if (OffPlaneSq > Depth * Depth + 1e-4f)
                    continue; // not over the triangle
                AddContact(Contacts, PhysicsWorld, Corner, Depth);
                Found++;
            }
            for (int i = 0; i < 3 && Found < MaxContacts; i++)
            {
                // Only triangle corners inside or on the box count, where the squared distance is
                // 0.
                if (CollisionUtilities.ClosestBoxPoint(Triangle[i], Box.Position, Box.Rotation, Box.Sides, Inside) > 0)
                    continue;
                float Side;
                Vector3Class.Dot(PlaneNormal, Triangle[i], out Side);
                // depth: how far the box reaches past the triangle's plane
                float Reach = 0;
                for (int j = 0; j < 3; j++)
                    Reach += 0.5f * Box.Sides[j] * System.Math.Abs(PlaneNormal.X * Box.Rotation[j] + PlaneNormal.Y * Box.Rotation[4 + j] + PlaneNormal.Z * Box.Rotation[8 + j]);
                // Reach is the box's half extent along the normal. For example, Reach 1 with the
                // centre 0.4 above the plane gives depth 0.6.
                AddContact(Contacts, PhysicsWorld, Triangle[i], Reach - (CentreSide - PlaneSide));
                Found++;
            }
        }

        private void AddContact(ExtendableArray<FinalContactInfo> Contacts, World PhysicsWorld, Vector3Class Pos, float Depth)
        {
            ContactInfo Contact = PhysicsWorld.GetContactInfo();
            Contact.g1 = Trimesh;
            Contact.g2 = Box;
            Contact.Pos.SetValue(Pos);
            // out of the box, into the mesh
            Contact.Normal.SetValue(PlaneNormal);
            Contact.Normal.Negate();
            Contact.Depth = Depth;
            Contacts.Add(Contact.GenerateFinalContact());
        }
    }
}
