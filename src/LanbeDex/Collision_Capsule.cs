using Base3DWrappers;
using System;
using MathEx = System.Math;
namespace LanbeDex
{
    /// <summary>
    /// A Class to handle capsule collisions within a collisionspace
    /// </summary>
    public class Collision_Capsule : CollisionGeometry
    {
        /// <summary>
        /// Length of the capsule axis
        /// </summary>
        public float Length;
        /// <summary>
        /// Radius of the capsule
        /// </summary>
        public float Radius;

        /// <summary>
        /// Create a Capsule with the given Length and Radius
        /// </summary>
        public Collision_Capsule(float Length, float Radius)
        {
            this.Radius = Radius;
            this.Length = Length;

        }


        /// <summary>
        /// Scratch point shared by every capsule and used by both the sphere and the plane tests
        /// below. One collision call must finish before another call uses it.
        /// </summary>
        static Base3DWrappers.Vector3Class p = Vector3Class.Create();

        /// <summary>
        /// Returns the type of geometry it is.
        /// </summary>
        public override CollisionTypes CollisionType
        {
            get { return CollisionTypes.Capsule; }
        }

        /// <summary>
        /// Part of the helper system to handle collision manifolds. Override to handle.
        /// </summary>
        protected override void TestForCollisions(Utilities.ExtendableArray<FinalContactInfo> FinalContacts, World PhysicsWorld, CollisionGeometry obj, int MaxContacts)
        {
            // Trimesh and ray pairs are handled by those classes, with the other geometry passed
            // first, so there the capsule is g2. Any other type throws.
            switch (obj.CollisionType)
            {
                case CollisionTypes.Sphere:
                    CollideCapsuleSphere(FinalContacts, PhysicsWorld, this, (Collision_Sphere)obj);
                    break;
                case CollisionTypes.Box:
                    CollideCapsuleBox(FinalContacts, PhysicsWorld, this, (Collision_Box)obj);
                    break;
                case CollisionTypes.Capsule:
                    CollideCapsuleCapsule(FinalContacts, PhysicsWorld, this, (Collision_Capsule)obj, MaxContacts);
                    break;
                case CollisionTypes.Plane:
                    CollideCapsulePlane(FinalContacts, PhysicsWorld, this, (Collision_Plane)obj, MaxContacts);
                    break;
                case CollisionTypes.TriMesh:
                    Collision_Trimesh.CollideTrimeshCapsule(FinalContacts, PhysicsWorld, (Collision_Trimesh)obj, this, MaxContacts);
                    break;
                case CollisionTypes.Ray:
                    Collision_Ray.CollideRayCapsule(FinalContacts, PhysicsWorld, (Collision_Ray)obj, this);
                    break;
                default:
                    throw new NotImplementedException("Capsule - " + obj.CollisionType);
            }
        }

        /// <summary>
        /// AABB Extrema's - Used to generate the axis aligned bounding box for the geometry
        /// </summary>
        public override void CalculateAABB(Vector3Class Max, Vector3Class Min)
        {
            MatrixClass m = Rotation;


            // The capsule axis is the rotation's third column (elements 2, 6, 10). Each
            // half-extent is that axis component times half the length, plus the radius. An
            // X-aligned capsule of length 4 and radius 1 gives dx 3, dy 1, dz 1.
            float dx = (MathEx.Abs(m[2 ] * Length)) * .5f + Radius;
            float dy = (MathEx.Abs(m[6 ] * Length)) * .5f + Radius;
            float dz = (MathEx.Abs(m[10] * Length)) * .5f + Radius;
            Min.X = Position.X - dx; Max.X = Position.X + dx;
            Min.Y = Position.Y - dy; Max.Y = Position.Y + dy;
            Min.Z = Position.Z - dz; Max.Z = Position.Z + dz;
        }

        /// <summary>
        /// OBB(Oriented Bounding Box) variables. Used to calculate the oriented bounding box for a given geometry
        /// </summary>
        public override void CalculateOBB()
        {
            // The axis runs along local Z, so only that half-size grows by half the length. Length
            // 4 and radius 1 give 1, 1, 3.
            OBB_HalfSize.SetValue(Radius, Radius, Radius + (Length / 2));
            OBB_Transform.SetAs_Translation (Position);
            OBB_Transform.SetAs_Multiply (Rotation,OBB_Transform);

        }

        #region Collision Code


       static Base3DWrappers.Vector3Class p1 = Vector3Class.Create();
       static Base3DWrappers.Vector3Class p2 = Vector3Class.Create();
       static Base3DWrappers.Vector3Class pl = Vector3Class.Create();
       static Base3DWrappers.Vector3Class pb = Vector3Class.Create();
       static Base3DWrappers.Vector3Class pos1 = Vector3Class.Create();
       static Base3DWrappers.Vector3Class pos2 = Vector3Class.Create();
       static Base3DWrappers.Vector3Class axis1 = Vector3Class.Create();
       static Base3DWrappers.Vector3Class axis2 = Vector3Class.Create();
       static Base3DWrappers.Vector3Class sphere1 = Vector3Class.Create();
       static Base3DWrappers.Vector3Class sphere2 = Vector3Class.Create();
       static Base3DWrappers.Vector3Class q = Vector3Class.Create();
       static Base3DWrappers.Vector3Class a1 = Vector3Class.Create();
       static Base3DWrappers.Vector3Class a2 = Vector3Class.Create();
       static Base3DWrappers.Vector3Class b1 = Vector3Class.Create();
       static Base3DWrappers.Vector3Class b2 = Vector3Class.Create();
        /// <summary>
        /// Method to collide a capsule and a sphere and generate their contact list.
        /// <remarks>This method bangs the C.P.U. good and hard, avoid where possible.</remarks>
        /// </summary>
        public static void CollideCapsuleSphere(Utilities.ExtendableArray<FinalContactInfo> Contacts, World PhysicsWorld, Collision_Capsule capsule, Collision_Sphere sphere)
        {
            // this is easy. get the capsule axis, get the sphere center, find the point on the capsule axis that
            // is closest to the sphere center, collide that (potential) point with the sphere.
            ContactInfo contact = PhysicsWorld.GetContactInfo();
            contact.g1 = capsule; contact.g2 = sphere;

            // Signed distance along the capsule axis from the capsule centre to the sphere centre.
            float tt = capsule.Rotation[2] *
                       (sphere.Position.X - capsule.Position.X) + capsule.Rotation[6] *
                       (sphere.Position.Y - capsule.Position.Y) + capsule.Rotation[10] *
                       (sphere.Position.Z - capsule.Position.Z);
            float ll = capsule.Length * .5f;
            // Clamped to the segment so that p never lies past an end. Length 4 with a projection
            // of 5 gives tt 2, the end point.
            if (tt > ll) tt = ll;
            if (tt < -ll) tt = -ll;
            p.X = capsule.Position.X + tt * capsule.Rotation[2];
            p.Y = capsule.Position.Y + tt * capsule.Rotation[6];
            p.Z = capsule.Position.Z + tt * capsule.Rotation[10];
            // The capsule acts as a sphere of its own radius centred at p.
            if (CollisionUtilities.CollideSpheres(p, capsule.Radius, sphere.Position, sphere.Radius, ref contact))
            {
                Contacts.Add(contact.GenerateFinalContact());
            }
        }

        /// <summary>
        /// Method to collide a capsule and a box and generate the contact list.
        /// <remarks>This method bangs the C.P.U. good and hard, avoid where possible.</remarks>
        /// </summary>
        public static void CollideCapsuleBox(Utilities.ExtendableArray<FinalContactInfo> Contacts, World PhysicsWorld, Collision_Capsule capsule, Collision_Box box)
        {
            ContactInfo contact = PhysicsWorld.GetContactInfo();
            contact.g1 = capsule; contact.g2 = box;

            // find the point on the capsule axis that is closest to the box, then just collide the box with
            // a sphere positioned at that point.
            float llen = capsule.Length * .5f;
            // p1 and p2 are the two ends of the axis segment.
            p1.X = capsule.Position.X + llen * capsule.Rotation[2];
            p1.Y = capsule.Position.Y + llen * capsule.Rotation[6];
            p1.Z = capsule.Position.Z + llen * capsule.Rotation[10];
            p2.X = capsule.Position.X - llen * capsule.Rotation[2];
            p2.Y = capsule.Position.Y - llen * capsule.Rotation[6];
            p2.Z = capsule.Position.Z - llen * capsule.Rotation[10];

            float rad = capsule.Radius;
            Vector3Class bp = box.Position;
            MatrixClass br = box.Rotation;
            Vector3Class bsides = box.Sides;

            pl.SetValue(0f, 0f, 0f);
            pb.SetValue(0f, 0f, 0f);
            CollisionUtilities.ClosestLineBoxPoints(p1, p2, bp, br, bsides, pl, pb);
            // The box point acts as a zero-radius sphere, so this hits once the segment is within
            // the capsule radius of the box.
            if (CollisionUtilities.CollideSpheres(pl, rad, pb, 0f, ref contact))
            {
                Contacts.Add(contact.GenerateFinalContact());
            }
        }

        /// <summary>
        /// Method to collide two Capsules to eachother and generate their contact list.
        /// <remarks>This method bangs the C.P.U. good and hard, avoid where possible.</remarks>
        /// </summary>
        public static void CollideCapsuleCapsule(Utilities.ExtendableArray<FinalContactInfo> Contacts, World PhysicsWorld, Collision_Capsule capsule1, Collision_Capsule capsule2, int MaxContacts)
        {
            ContactInfo contact = PhysicsWorld.GetContactInfo();
            contact.g1 = capsule1; contact.g2 = capsule2;


            float llen = capsule1.Length * .5f;
            float llen2 = capsule2.Length * .5f;
            pos1.SetValue(capsule1.Position);
            pos2.SetValue(capsule2.Position);
            axis1.X = capsule1.Rotation[2];
            axis1.Y = capsule1.Rotation[6];
            axis1.Z = capsule1.Rotation[10];
            axis2.X = capsule2.Rotation[2];
            axis2.Y = capsule2.Rotation[6];
            axis2.Z = capsule2.Rotation[10];


            sphere1.SetValue(0f, 0f, 0f);
            sphere2.SetValue(0f, 0f, 0f);

            float u = 0;
            // For unit axes, u is the cosine between them and k = 1 - u² is their squared sine.
            // Below 0.00001 the angle is under about 0.18 degrees.
            Base3DWrappers.Vector3Class.Dot(axis1, axis2, out  u);
            float k = 1 - u * u;
            float sparex = 0;
            if (k < 0.00001f)
            {
                // assume parallel
                if (u < 0) axis2.Negate ();
                // With axis2 flipped above to match axis1, sparex is capsule1's centre measured
                // along the shared axis from capsule2's centre. axis2 is a scratch copy, so
                // capsule2's rotation is unchanged.
                q.SetAs_Subtract(pos1, pos2);
                Base3DWrappers.Vector3Class.Dot(axis1, q, out sparex);
                float l11 = -llen;
                float l12 = llen;
                // Capsule2's segment in capsule1's axis coordinates: a point at t on capsule2 lies
                // at t - sparex on capsule1. With llen2 1 and sparex 0.5 this is -1.5 to 0.5.
                float l21 = -llen2 - sparex;
                float l22 = llen2 - sparex;
                // mx..mn is the overlap of the two segments along the axis. b = t + sparex maps a
                // value back to capsule2's own parameter.
                float mx = l11 > l21 ? l11 : l21;
                float mn = l12 < l22 ? l12 : l22;
                float a, b;
                // make sure the line segments overlap. if they don't then there is no
                // contact between the capsules.
                if (mx <= mn)
                {
                    // try two potential contacts
                    if (MaxContacts >= 2 && mx < mn)
                    {
                        // Two candidates, one at each end of the overlap. They need a non-empty
                        // overlap (mx < mn), since equal ends would give the same point twice.
                        sphere1.SetAs_Multiply(axis1, ref mx);
                        sphere1.SetAs_Add(pos1, sphere1);
                        b = mx + sparex;
                        sphere2.SetAs_Multiply(axis2, ref b);
                        sphere2.SetAs_Add(pos2, sphere2);
                        if (CollisionUtilities.CollideSpheres(sphere1, capsule1.Radius, sphere2, capsule2.Radius, ref contact))
                        {
                            sphere1.SetAs_Multiply(axis1, ref mn);
                            sphere1.SetAs_Add(pos1, sphere1);
                            b = mn + sparex;
                            sphere2.SetAs_Multiply(axis2, ref b);
                            sphere2.SetAs_Add(pos2, sphere2);
                            // The first contact is added before the second test overwrites
                            // contact. If only the first end touches, the midpoint test below also
                            // runs and may add one more contact.
                            Contacts.Add(contact.GenerateFinalContact());
                            if (CollisionUtilities.CollideSpheres(sphere1, capsule1.Radius, sphere2, capsule2.Radius, ref contact))
                            {
                                Contacts.Add(contact.GenerateFinalContact());
                                return;
                            }
                        }
                    }
                    // just one potential contact, at the centers of the two overlapping segments.
                    a = (mx + mn) * 0.5f;
                    // Overlap -1.5 to 0.5 with sparex 0.5 gives a = -0.5 on capsule1 and b = 0 on
                    // capsule2.
                    b = a + sparex;
                    sphere1.SetAs_Multiply(axis1, ref a);
                    sphere1.SetAs_Add(pos1, sphere1);
                    sphere2.SetAs_Multiply(axis2, ref b);
                    sphere2.SetAs_Add(pos2, sphere2);
                    if (CollisionUtilities.CollideSpheres(sphere1, capsule1.Radius, sphere2, capsule2.Radius, ref contact))
                    {
                        Contacts.Add(contact.GenerateFinalContact());
                    }
                    return;
                }
            }


            // Reached for non-parallel axes, and also for parallel ones whose projections do not
            // overlap, so end-to-end contact is still tested. If axis2 was flipped above, b1 and
            // b2 simply trade ends. ClosestLineSegmentPoints writes the nearest pair into sphere1
            // and sphere2.
            a1.SetAs_Multiply(axis1, ref llen);
            a1.SetAs_Add(capsule1.Position, a1);
            a2.SetAs_Multiply(axis1, ref llen);
            a2.SetAs_Subtract(capsule1.Position, a2);
            b1.SetAs_Multiply(axis2, ref llen2);
            b1.SetAs_Add(capsule2.Position, b1);
            b2.SetAs_Multiply(axis2, ref llen2);
            b2.SetAs_Subtract(capsule2.Position, b2);
            CollisionUtilities.ClosestLineSegmentPoints(a1, a2, b1, b2, sphere1, sphere2);
            if (CollisionUtilities.CollideSpheres(sphere1, capsule1.Radius, sphere2, capsule2.Radius, ref contact))
            {
                Contacts.Add(contact.GenerateFinalContact());
            }
        }

        /// <summary>
        /// Method to collide a Capsule to a Plane and generate the contact list.
        /// <remarks>This method bangs the C.P.U. good and hard, avoid where possible.</remarks>
        /// </summary>
        public static void CollideCapsulePlane(Utilities.ExtendableArray<FinalContactInfo> Contacts, World PhysicsWorld, Collision_Capsule capsule, Collision_Plane cplane, int MaxContacts)
        {
            ContactInfo contact = PhysicsWorld.GetContactInfo();
            contact.g1 = capsule; contact.g2 = cplane;

            PlaneClass plane = cplane.Plane;
            //distance of perpendicular 1 is capsule's radius
            float perpendicularDistance1 = capsule.Radius;
            float distance = 0;

            // planeSide is -1 when DOTTO is positive and 1 otherwise. It picks which axis end the
            // first contact uses; the second contact uses the other end.
            float planeSide = CrazyMath.DOTTO(plane.Normal,capsule.Rotation,2,4) > 0 ? -1 : 1 ;
            p.SetValue( capsule.Position );
            p.X += capsule.Rotation[2] * capsule.Length * 0.5f * planeSide;
            p.Y += capsule.Rotation[6] * capsule.Length * 0.5f * planeSide;
            p.Z += capsule.Rotation[10] * capsule.Length * 0.5f * planeSide;

            //get the distance using the point on the axis
            Base3DWrappers.Vector3Class.Dot (p, plane.Normal, out distance);
            // Depth of the end sphere past the plane, D - n·p + radius; a negative value means
            // clear. With D 0, normal up, the end at height 0.5 and radius 1, the depth is 0.5.
            distance = plane.D - distance + perpendicularDistance1;
            if (distance < 0)
            {
                // A miss at the first end returns without testing the other end, even when
                // MaxContacts allows two.
                return;
            }
            contact.Normal.SetValue(plane.Normal);
            // The contact point is p minus normal times radius, the end sphere's surface point
            // furthest along -normal.
            contact.Pos.SetAs_Multiply(plane.Normal, ref capsule.Radius);
            contact.Pos.SetAs_Subtract(p , contact.Pos);
            contact.Depth = distance;
            Contacts.Add(contact.GenerateFinalContact());

            if (MaxContacts >= 2)
            {
				//the other contactPoint is on the second end of the capsule axis
				p.SetValue(capsule.Position);
				p.X -= capsule.Rotation[2] * capsule.Length * 0.5f * planeSide;
				p.Y -= capsule.Rotation[6] * capsule.Length * 0.5f * planeSide;
				p.Z -= capsule.Rotation[10] * capsule.Length * 0.5f * planeSide;

                //get the distance using the point on the axis
                Base3DWrappers.Vector3Class.Dot (p, plane.Normal, out distance);
                distance = plane.D - distance + perpendicularDistance1;
                // A depth of 0 (just touching) still counts here, as it does for the first end.
                if (distance >= 0)
                {
                    contact.Normal.SetValue(plane.Normal);
                    contact.Pos.SetAs_Multiply(plane.Normal, ref capsule.Radius);
                    contact.Pos.SetAs_Subtract(p , contact.Pos);
                    contact.Depth = distance;
                    Contacts.Add(contact.GenerateFinalContact());
                }
            }
        }

        #endregion
    }

}
