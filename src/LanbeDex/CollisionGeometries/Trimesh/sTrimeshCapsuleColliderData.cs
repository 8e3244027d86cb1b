/*
 * Finds where a capsule touches one triangle of a trimesh. SetupInitialContext stores the trimesh,
 * the capsule and the contact cap, and puts the capsule's axis end points in static vectors; it
 * must run before TestCollisionForSingleTriangle, which reads them. For each triangle, the capsule
 * centre must lie on the front side. Then the nearest of five candidate point pairs between the
 * axis segment and the triangle is kept, and a contact is added when that pair lies within the
 * capsule's radius.
 */
using Base3DWrappers;
using Utilities;

namespace LanbeDex.CollisionGeometries.Trimesh
{
    /// <summary>
    /// Collides a capsule with the triangles of a trimesh one at a time: the capsule's axis point nearest to the
    /// triangle, as a sphere of the capsule's radius, against the triangle's front side.
    /// </summary>
    public class sTrimeshCapsuleColliderData
    {
        public enum FLAGS
        {
            kUseAll = 0,
        }

        /// <summary>
        /// Scratch vectors shared by every instance. SegmentA and SegmentB hold the axis of the
        /// capsule given to the latest SetupInitialContext, so setting up another capsule replaces
        /// them.
        /// </summary>
        private static Vector3Class SegmentA = Vector3Class.Create();
        private static Vector3Class SegmentB = Vector3Class.Create();
        private static Vector3Class OnSegment = Vector3Class.Create();
        private static Vector3Class OnTriangle = Vector3Class.Create();
        private static Vector3Class Best = Vector3Class.Create();
        private static Vector3Class BestOnTriangle = Vector3Class.Create();
        private static Vector3Class PlaneNormal = Vector3Class.Create();
        private static Vector3Class EdgeA = Vector3Class.Create();
        private static Vector3Class EdgeB = Vector3Class.Create();

        private Collision_Trimesh Trimesh;
        private Collision_Capsule Capsule;
        private int MaxContacts;

        internal static void Init()
        {
        }

        public void SetupInitialContext(Collision_Trimesh Trimesh, Collision_Capsule Capsule, int MaxContacts)
        {
            this.Trimesh = Trimesh;
            this.Capsule = Capsule;
            this.MaxContacts = MaxContacts;
            float HalfLength = 0.5f * Capsule.Length;
            // Rotation[2], [6] and [10] form column 2 of the rotation, the capsule's local Z axis.
            // The ends are the centre plus and minus half the length along it; e.g. length 2 at
            // the origin with no rotation gives (0,0,1) and (0,0,-1).
            SegmentA.SetValue(Capsule.Position.X + HalfLength * Capsule.Rotation[2], Capsule.Position.Y + HalfLength * Capsule.Rotation[6], Capsule.Position.Z + HalfLength * Capsule.Rotation[10]);
            SegmentB.SetValue(Capsule.Position.X - HalfLength * Capsule.Rotation[2], Capsule.Position.Y - HalfLength * Capsule.Rotation[6], Capsule.Position.Z - HalfLength * Capsule.Rotation[10]);
        }

        public void TestCollisionForSingleTriangle(ExtendableArray<FinalContactInfo> Contacts, World PhysicsWorld, int TriIndex, Vector3Class[] Triangle, FLAGS Flags)
        {
            EdgeA.SetAs_Subtract(Triangle[1], Triangle[0]);
            EdgeB.SetAs_Subtract(Triangle[2], Triangle[0]);
            // The normal follows the winding: for vertices ordered counterclockwise as seen from
            // one side, it points toward that side, which the test then treats as the front.
            PlaneNormal.SetAs_Cross(EdgeA, EdgeB);
            if (!CrazyMath.SafeNormalize(PlaneNormal))
                return;
            float CentreSide, PlaneSide;
            Vector3Class.Dot(PlaneNormal, Capsule.Position, out CentreSide);
            Vector3Class.Dot(PlaneNormal, Triangle[0], out PlaneSide);
            // Only the capsule centre is tested, so an end can reach behind the plane while the
            // centre is still in front.
            if (CentreSide < PlaneSide)
                return; // behind the triangle

            // nearest pair of points: the segment's ends against the triangle, the triangle's edges against the segment
            float BestDistSq = float.MaxValue;
            // Steps 0 and 1 take ends A and B against the triangle; steps 2, 3 and 4 take edges
            // 0-1, 1-2 and 2-0 against the axis, since (i - 1) % 3 wraps step 4 back to vertex 0.
            for (int i = 0; i < 5; i++)
            {
                if (i < 2)
                {
                    OnSegment.SetValue(i == 0 ? SegmentA : SegmentB);
                    CollisionUtilities.ClosestTrianglePoint(OnSegment, Triangle[0], Triangle[1], Triangle[2], OnTriangle);
                }
                else
                {
                    CollisionUtilities.ClosestLineSegmentPoints(SegmentA, SegmentB, Triangle[i - 2], Triangle[(i - 1) % 3], OnSegment, OnTriangle);
                }
                float DistSq;
                Vector3Class.DistanceSq(OnSegment, OnTriangle, out DistSq);
                if (DistSq < BestDistSq)
                {
                    BestDistSq = DistSq;
                    Best.SetValue(OnSegment);
                    BestOnTriangle.SetValue(OnTriangle);
                }
            }
            if (BestDistSq > Capsule.Radius * Capsule.Radius)
                return;

            ContactInfo Contact = PhysicsWorld.GetContactInfo();
            Contact.g1 = Trimesh;
            Contact.g2 = Capsule;
            float Dist = FloatMath.Sqrt(BestDistSq);
            Contact.Pos.SetValue(BestOnTriangle);
            // At a distance of 1e-5 or less the axis touches the triangle and the direction
            // between the two points is unreliable, so the reversed face normal is used instead.
            if (Dist > 1e-5f)
            {
                // out of the capsule, into the mesh
                float k = 1f / Dist;
                Contact.Normal.SetAs_Subtract(BestOnTriangle, Best);
                Contact.Normal.SetAs_Multiply(Contact.Normal, ref k);
            }
            else
            {
                Contact.Normal.SetValue(PlaneNormal);
                Contact.Normal.Negate();
            }
            // E.g. radius 0.5 with the nearest points 0.2 apart gives depth 0.3.
            Contact.Depth = Capsule.Radius - Dist;
            Contacts.Add(Contact.GenerateFinalContact());
        }
    }
}
