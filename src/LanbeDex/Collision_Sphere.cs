/*
 * A sphere geometry with bounds that form a cube of side twice the radius, dispatch of each pair
 * test by the other geometry's type, and the sphere-sphere, sphere-box and sphere-plane tests.
 * Each of these tests takes a contact from the world, sets the sphere as g1, and adds the contact
 * to the list only when the shapes touch.
 */
using System;
using Base3DWrappers;
using Utilities;

namespace LanbeDex
{
    /// <summary>
    /// A sphere collision geometry
    /// </summary>
    public class Collision_Sphere : CollisionGeometry
    {
        public float Radius;

        public Collision_Sphere(float Radius)
        {
            this.Radius = Radius;
        }

        public override CollisionTypes CollisionType
        {
            get { return CollisionTypes.Sphere; }
        }

        public override void CalculateAABB(Vector3Class Max, Vector3Class Min)
        {
            Min.SetValue(Position.X - Radius, Position.Y - Radius, Position.Z - Radius);
            Max.SetValue(Position.X + Radius, Position.Y + Radius, Position.Z + Radius);
        }

        public override void CalculateOBB()
        {
            OBB_HalfSize.SetValue(Radius, Radius, Radius);
            OBB_Transform.SetAs_Translation(Position);
            OBB_Transform.SetAs_Multiply(Rotation, OBB_Transform);
        }

        protected override void TestForCollisions(ExtendableArray<FinalContactInfo> FinalContacts, World PhysicsWorld, CollisionGeometry obj, int MaxContacts)
        {
            // The capsule, trimesh and ray handlers take the other geometry as their first
            // argument; an unknown type throws NotImplementedException.
            switch (obj.CollisionType)
            {
                case CollisionTypes.Sphere:
                    CollideSphereSphere(FinalContacts, PhysicsWorld, this, (Collision_Sphere)obj);
                    break;
                case CollisionTypes.Box:
                    CollideSphereBox(FinalContacts, PhysicsWorld, this, (Collision_Box)obj);
                    break;
                case CollisionTypes.Capsule:
                    Collision_Capsule.CollideCapsuleSphere(FinalContacts, PhysicsWorld, (Collision_Capsule)obj, this);
                    break;
                case CollisionTypes.Plane:
                    CollideSpherePlane(FinalContacts, PhysicsWorld, this, (Collision_Plane)obj);
                    break;
                case CollisionTypes.TriMesh:
                    Collision_Trimesh.CollideTrimeshSphere(FinalContacts, PhysicsWorld, (Collision_Trimesh)obj, this, MaxContacts);
                    break;
                case CollisionTypes.Ray:
                    Collision_Ray.CollideRaySphere(FinalContacts, PhysicsWorld, (Collision_Ray)obj, this);
                    break;
                default:
                    throw new NotImplementedException("Sphere - " + obj.CollisionType);
            }
        }

        #region Collision Code

        /// <summary>
        /// Scratch vector for the box point, shared by every sphere and every call.
        /// </summary>
        private static Vector3Class p = Vector3Class.Create();

        public static void CollideSphereSphere(ExtendableArray<FinalContactInfo> Contacts, World PhysicsWorld, Collision_Sphere sphere1, Collision_Sphere sphere2)
        {
            ContactInfo contact = PhysicsWorld.GetContactInfo();
            contact.g1 = sphere1; contact.g2 = sphere2;
            // CollideSpheres fills in the normal, position and depth, with the normal pointing
            // from sphere2 into sphere1.
            if (CollisionUtilities.CollideSpheres(sphere1.Position, sphere1.Radius, sphere2.Position, sphere2.Radius, ref contact))
                Contacts.Add(contact.GenerateFinalContact());
        }

        /// <summary>
        /// Contact of a sphere with the box point nearest its centre; a centre inside the box is pushed out
        /// through the nearest face.
        /// </summary>
        public static void CollideSphereBox(ExtendableArray<FinalContactInfo> Contacts, World PhysicsWorld, Collision_Sphere sphere, Collision_Box box)
        {
            ContactInfo contact = PhysicsWorld.GetContactInfo();
            contact.g1 = sphere; contact.g2 = box;
            float DistSq = CollisionUtilities.ClosestBoxPoint(sphere.Position, box.Position, box.Rotation, box.Sides, p);
            // A box point exactly one radius away still counts as a contact.
            if (DistSq > sphere.Radius * sphere.Radius)
                return;
            // Outside the box, the normal runs from the box point to the centre and the depth is
            // the radius minus the distance; e.g. radius 1 and distance 0.6 give 0.4.
            if (DistSq > 0)
            {
                float Dist = FloatMath.Sqrt(DistSq);
                float k = 1f / Dist;
                contact.Normal.SetAs_Subtract(sphere.Position, p);
                contact.Normal.SetAs_Multiply(contact.Normal, ref k);
                contact.Pos.SetValue(p);
                contact.Depth = sphere.Radius - Dist;
            }
            else
            {
                // centre inside: leave through the face nearest to it
                p.SetAs_Subtract(sphere.Position, box.Position);
                // p now holds the centre's offset from the box. Gap is how far inside each pair of
                // faces the centre lies: the smallest gap picks the face pair, the sign of Along
                // picks one of the two, and equal gaps keep the lower axis.
                int Face = 0;
                float Least = float.MaxValue, Side = 1;
                for (int i = 0; i < 3; i++)
                {
                    float Along = p.X * box.Rotation[i] + p.Y * box.Rotation[4 + i] + p.Z * box.Rotation[8 + i];
                    float Gap = 0.5f * box.Sides[i] - Math.Abs(Along);
                    if (Gap < Least)
                    {
                        Least = Gap;
                        Face = i;
                        Side = Along < 0 ? -1 : 1;
                    }
                }
                contact.Normal.SetValue(box.Rotation[Face] * Side, box.Rotation[4 + Face] * Side, box.Rotation[8 + Face] * Side);
                contact.Pos.SetValue(sphere.Position);
                // The centre must travel Least to reach the face and one radius more to clear it;
                // e.g. a centre 0.3 inside with radius 1 gives 1.3.
                contact.Depth = sphere.Radius + Least;
            }
            Contacts.Add(contact.GenerateFinalContact());
        }

        public static void CollideSpherePlane(ExtendableArray<FinalContactInfo> Contacts, World PhysicsWorld, Collision_Sphere sphere, Collision_Plane cplane)
        {
            ContactInfo contact = PhysicsWorld.GetContactInfo();
            contact.g1 = sphere; contact.g2 = cplane;
            float Dist;
            Vector3Class.Dot(cplane.Plane.Normal, sphere.Position, out Dist);
            // Depth is how far the sphere's lowest point along the normal lies under the plane;
            // e.g. normal (0,1,0), D 0, centre height 0.5 and radius 1 give 0.5, and a depth of 0
            // still counts.
            float Depth = cplane.Plane.D - Dist + sphere.Radius;
            if (Depth < 0)
                return;
            contact.Normal.SetValue(cplane.Plane.Normal);
            // The position is the centre moved one radius against the normal, which is the
            // sphere's deepest point.
            contact.Pos.SetAs_Multiply(cplane.Plane.Normal, ref sphere.Radius);
            contact.Pos.SetAs_Subtract(sphere.Position, contact.Pos);
            contact.Depth = Depth;
            Contacts.Add(contact.GenerateFinalContact());
        }

        #endregion
    }
}
