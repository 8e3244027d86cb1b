/*
 * Ray collision geometry: a start Position, a unit direction written into the third row of
 * Rotation, and a Length that bounds how far along it hits count. TestForCollisions routes each
 * pair by the other shape's type to a static routine. Each routine takes a ContactInfo from the
 * World, tags g1 as the ray and g2 as the other shape, and solves for the hit parameter along the
 * direction. The sphere, box, capsule and plane routines append at most one FinalContactInfo, and
 * only when that parameter lies in [0, Length]; Depth then holds that distance along the ray.
 * Scratch vectors are static and shared, so these routines must not run concurrently.
 */
using System;
using Utilities;
using Base3DWrappers;
using EvteLor.Definitions;

namespace LanbeDex
{
    public class Collision_Ray : CollisionGeometry
    {
        /// <summary>
        /// Maximum distance along the direction for which a hit is reported; every routine here
        /// rejects a hit parameter beyond it.
        /// </summary>
        public float Length;

        public Collision_Ray()
        {
        }

        /// <summary>
        /// Runs the same unit-length check as SetInfo, so a non-unit direction throws here too.
        /// </summary>
        public Collision_Ray(Vector3Class Position, float Length, Vector3Class Direction)
        {
            SetInfo(Position, Length, Direction);
        }

        /// <summary>
        /// must be normalized.
        /// </summary>
        public void SetInfo(Vector3Class Position, float Length, Vector3Class Direction)
        {
            float lengthSq;
            Vector3Class.LengthSq(Direction, out lengthSq);
            // Accepts a squared length within 0.0001 of 1; the sphere quadratic below leaves out
            // the |d|² term, which holds only for unit directions.
            if (Math.Abs(lengthSq - 1.0f) > 0.0001f)
            {
                throw new Exception("physics logic error uis456zs55");
            }
            this.Length = Length;
            this.Position.SetValue(Position);
            // Rotation is reset to identity and only its third row is replaced, so the other two
            // rows keep their identity values.
            Rotation.SetAs_Identity();
            Rotation.M31 = Direction.X;
            Rotation.M32 = Direction.Y;
            Rotation.M33 = Direction.Z;
        }

        public void GetDirection(Vector3Class Result)
        {
            Result.SetValue(Rotation.M31, Rotation.M32, Rotation.M33);
        }

        public override CollisionTypes CollisionType
        {
            get { return CollisionTypes.Ray; }
        }

        /// <summary>
        /// e is the far end of the ray, and each axis compare puts the smaller coordinate in Min
        /// and the larger in Max. With Position (1,2,3), Length 4, Rotation[10] = 1 and [2], [6]
        /// zero, the end Z is 7, so Min.Z = 3 and Max.Z = 7.
        /// </summary>
        public override void CalculateAABB(Vector3Class Max, Vector3Class Min)
        {
            e.X = Position.X + Rotation[2] * Length;
            e.Y = Position.Y + Rotation[6] * Length;
            e.Z = Position.Z + Rotation[10] * Length;
            if (Position.X < e.X)
            {
                Min.X = Position.X;
                Max.X = e.X;
            }
            else
            {
                Min.X = e.X;
                Max.X = Position.X;
            }
            if (Position.Y < e.Y)
            {
                Min.Y = Position.Y;
                Max.Y = e.Y;
            }
            else
            {
                Min.Y = e.Y;
                Max.Y = Position.Y;
            }
            if (Position.Z < e.Z)
            {
                Min.Z = Position.Z;
                Max.Z = e.Z;
            }
            else
            {
                Min.Z = e.Z;
                Max.Z = Position.Z;
            }
        }

        public override void CalculateOBB()
        {
            // The box has no extent sideways and Length along local Z; the translation to Position
            // is then combined with Rotation so the box follows the ray's orientation.
            OBB_HalfSize.SetValue(0, 0, Length);// default
            OBB_Transform.SetAs_Translation(Position);// default
            OBB_Transform.SetAs_Multiply(Rotation, OBB_Transform); // set default
        }

        protected override void TestForCollisions(ExtendableArray<FinalContactInfo> FinalContacts, World PhysicsWorld, CollisionGeometry obj, int MaxContacts)
        {
            // Unsupported shape types throw NotImplementedException; trimesh pairs go to
            // Collision_Trimesh, with the trimesh passed first.
            switch( obj.CollisionType)
            {
                case CollisionTypes.Sphere:
                    CollideRaySphere(FinalContacts, PhysicsWorld, this, (Collision_Sphere)obj);
                    break;
                case CollisionTypes.Box:
                    CollideRayBox(FinalContacts, PhysicsWorld, this, (Collision_Box)obj);
                    break;
                case CollisionTypes.Plane:
                    CollideRayPlane(FinalContacts, PhysicsWorld, this, (Collision_Plane)obj);
                    break;
                case CollisionTypes.Capsule:
                    CollideRayCapsule(FinalContacts, PhysicsWorld, this, (Collision_Capsule)obj);
                    break;
                case CollisionTypes.TriMesh:
                    Collision_Trimesh.CollideTrimeshRay(FinalContacts, PhysicsWorld, (Collision_Trimesh)obj, this, MaxContacts);
                    break;
                default:
                    throw new NotImplementedException("Box - " + obj.CollisionType);
            }
        }

        /// <summary>
        /// Intersects the ray with a sphere by solving |e + t d|² = radius², where e = start -
        /// centre. For a unit d this becomes t² + 2bt + c = 0, with roots -b ± √(b² - c). A true
        /// mode asks for the exit point; the capsule code uses it when the ray starts inside. On
        /// success it writes Pos, Normal and Depth = t into contact and returns true.
        /// </summary>
        public static bool ray_sphere_helper(Collision_Ray ray, Vector3Class sphere_pos, float radius, bool mode, ref ContactInfo contact)
        {
            e.SetAs_Subtract(ray.Position, sphere_pos);
            float b = CrazyMath.DOTTO(e, ray.Rotation, 2, 4);
            float c;
            Vector3Class.Dot(e, e, out c);
            c -= radius * radius;

            // A negative discriminant means the line misses the sphere entirely.
            float k = b * b - c;
            if (k < 0f)
            {
                return false;
            }

            k = Utilities.FloatMath.Sqrt(k);
            float alpha; // find smallest root greater than zero
            // A start outside (c ≥ 0) with mode set takes the far root. Otherwise the near root is
            // taken, falling back to the far one when the start is inside and the near root lies
            // behind it.
            if (mode && c >= 0f)
            {
                alpha = -b + k;
                if (alpha < 0f)
                {
                    return false;
                }
            }
            else
            {
                alpha = -b - k;
                if (alpha < 0f)
                {
                    alpha = -b + k;
                    if (alpha < 0f)
                    {
                        return false;
                    }
                }
            }

            // Example: start (0,0,-5), direction (0,0,1) and a unit sphere at the origin give b =
            // -5, c = 24, k = 1 and root 4, so the contact is (0,0,-1) with Depth 4.
            if (alpha > ray.Length)
            {
                return false;
            }

            contact.Pos.X = ray.Position.X + alpha * ray.Rotation[2];
            contact.Pos.Y = ray.Position.Y + alpha * ray.Rotation[6];
            contact.Pos.Z = ray.Position.Z + alpha * ray.Rotation[10];

            // The normal runs from centre to contact, negated so it points inward when the ray
            // starts inside or mode is set.
            float normalsign = (c < 0 || mode) ? -1 : 1;
            contact.Normal.SetAs_Subtract(contact.Pos, sphere_pos);
            contact.Normal.SetAs_Multiply(contact.Normal, ref normalsign);
            contact.Normal.Normalize();

            contact.Depth = alpha;
            return true;
        }

        /// <summary>
        /// Static scratch shared by every ray's AABB and sphere code; each call overwrites it.
        /// </summary>
        private static Vector3Class e = Vector3Class.Create();
        private static Vector3Class q = Vector3Class.Create();
        public static void CollideRaySphere(ExtendableArray<FinalContactInfo> Contacts, World PhysicsWorld, Collision_Ray ray, Collision_Sphere sphere)
        {
            ContactInfo contactInfo = PhysicsWorld.GetContactInfo();
            contactInfo.g1 = ray;
            contactInfo.g2 = sphere;
            if (ray_sphere_helper(ray, sphere.Position, sphere.Radius, false, ref contactInfo))
            {
                Contacts.Add(contactInfo.GenerateFinalContact());
            }
        }

        public static Vector3Class tmp = Vector3Class.Create();
        public static Vector3Class s = Vector3Class.Create();
        public static Vector3Class v = Vector3Class.Create();
        public static Vector3Class h = Vector3Class.Create();
        public static Vector3Class sign = Vector3Class.Create();

        /// <summary>
        /// Slab test in box space. s is the ray start relative to the box and v is the direction,
        /// both passed through dMULTIPLYOP1_331 with box.Rotation.
        /// </summary>
        public static void CollideRayBox(ExtendableArray<FinalContactInfo> Contacts, World PhysicsWorld, Collision_Ray ray, Collision_Box box)
        {
            ContactInfo contactInfo = PhysicsWorld.GetContactInfo();
            contactInfo.g1 = ray;
            contactInfo.g2 = box;
            tmp.SetAs_Subtract(ray.Position, box.Position);
            CrazyMath.dMULTIPLYOP1_331(box.Rotation, tmp, s);

            tmp.X = ray.Rotation[2];
            tmp.Y = ray.Rotation[6];
            tmp.Z = ray.Rotation[10];
            CrazyMath.dMULTIPLYOP1_331(box.Rotation, tmp, v);
            sign.SetValue(0, 0, 0);

            // Each axis is mirrored so that v is non-negative. sign records 1 for a mirrored axis
            // and -1 otherwise; it later turns the chosen box axis into the normal of the face
            // that was hit.
            if (v.X < 0)
            {
                s.X = -s.X;
                v.X = -v.X;
                sign.X = 1;
            }
            else
            {
                sign.X = -1;
            }
            if (v.Y < 0)
            {
                s.Y = -s.Y;
                v.Y = -v.Y;
                sign.Y = 1;
            }
            else
            {
                sign.Y = -1;
            }
            if (v.Z < 0)
            {
                s.Z = -s.Z;
                v.Z = -v.Z;
                sign.Z = 1;
            }
            else
            {
                sign.Z = -1;
            }
            int i;

            float half = .5f;
            h.SetAs_Multiply(box.Sides, ref half);
            // Early exits cover three cases. The start is past the +half face on an axis (after
            // mirroring it can only move away). The start is below the -half face with no motion
            // on that axis. Or the direction is zero.
            if ((s.X < -h.X && v.X <= 0) || (s.X > h.X) ||
                (s.Y < -h.Y && v.Y <= 0) || (s.Y > h.Y) ||
                (s.Z < -h.Z && v.Z <= 0) || (s.Z > h.Z) ||
                (v.X == (0) && v.Y == (0) && v.Z == (0))) 
            {
                return;
            }
                // lo becomes the latest slab entry time and hi the earliest exit, with ret_pi and
                // ret_pi2 recording their axes. Axes with zero v are skipped, which keeps the
                // divisions defined.
                float lo = float.MinValue;					// max({All s < -side} (s + side)/v) 
                float hi = float.MaxValue;					// min({All s > side} (s - side)/v) 

                int ret_pi = 0, ret_pi2 = 0;
                for (i = 0; i < 3; i++)
                {
                    if (v[i] != (0))
                    {
                        float t = (-h[i] - s[i]) / v[i];
                        if (t > lo)
                        {
                            lo = t;
                            ret_pi = i;
                        }
                        t = (h[i] - s[i]) / v[i];
                        if (t < hi)
                        {
                            hi = t;
                            ret_pi2 = i;
                        }
                    }
                }
                // Entry after exit means the line passes beside the box.
                if (lo > hi)
                {
                    return;
                }

            float alpha; // find smallest root greater than zero
            int return_i;
            // lo ≥ 0 means the start is outside, so the entry face is used; otherwise the start is
            // inside and the exit face is used.
            if (lo >= 0)
            {
                alpha = lo;
                return_i = ret_pi;
            }
            else
            {
                alpha = hi;
                return_i = ret_pi2;
            }
            
            if (alpha < 0 || alpha > ray.Length)
            {
                return;
            }

            // Example: box sides (2,2,2) at the origin with identity rotation and a ray from
            // (0,0,-5) along (0,0,1) give h = 1 and lo = 4 on axis 2, with sign -1. That yields
            // Pos (0,0,-1), Normal (0,0,-1) and Depth 4.
            contactInfo.Pos.X = ray.Position.X + alpha * ray.Rotation[2];
            contactInfo.Pos.Y = ray.Position.Y + alpha * ray.Rotation[6];
            contactInfo.Pos.Z = ray.Position.Z + alpha * ray.Rotation[10];
            contactInfo.Normal.X = box.Rotation[return_i] * sign[return_i];
            contactInfo.Normal.Y = box.Rotation[4 + return_i] * sign[return_i];
            contactInfo.Normal.Z = box.Rotation[8 + return_i] * sign[return_i];
            contactInfo.Depth = alpha;
            contactInfo.Normal.Normalize();
            Contacts.Add(contactInfo.GenerateFinalContact());
        }

        private static Vector3Class cs = Vector3Class.Create();
        private static Vector3Class r = Vector3Class.Create();
        /// <summary>
        /// Ray against a capsule with half length lz along its axis. It first decides whether the
        /// ray starts inside, then tries the cylinder wall, and otherwise tests one spherical end
        /// cap through ray_sphere_helper.
        /// </summary>
        public static void CollideRayCapsule(ExtendableArray<FinalContactInfo> Contacts, World PhysicsWorld, Collision_Ray ray, Collision_Capsule capsule)
        {
            ContactInfo contactInfo = PhysicsWorld.GetContactInfo();
            contactInfo.g1 = ray;
            contactInfo.g2 = capsule;
            float lz = capsule.Length * .5f;

            r.SetValue(0, 0, 0);
            q.SetValue(0, 0, 0);

            // first deal with ray runningng into capsule
            cs.SetAs_Subtract(ray.Position, capsule.Position);
            float k = default(float);
            // alpha is the start's coordinate along the capsule axis. q runs from the start to
            // that axis point, and k = |q|² - radius² is negative when the start lies within
            // radius of the infinite axis line.
            float alpha = CrazyMath.DOTTO(cs, capsule.Rotation, 2, 4);
            q.X = alpha * capsule.Rotation[2] - cs.X;
            q.Y = alpha * capsule.Rotation[6] - cs.Y;
            q.Z = alpha * capsule.Rotation[10] - cs.Z;
            Vector3Class.Dot(q, q, out k);
            k -= capsule.Radius * capsule.Radius;

            bool mode = false;
            // Clamping alpha to [-lz, lz] gives the nearest point on the axis segment; a start
            // within radius of that point is inside the capsule and sets mode.
            if (k < 0)
            {
                // see whether ray begins inside of cylinder part of capsule
                if (alpha < -lz)
                {
                    alpha = -lz;
                }
                else if (alpha > lz)
                {
                    alpha = lz;
                }
                r.X = capsule.Position.X + alpha * capsule.Rotation[2];
                r.Y = capsule.Position.Y + alpha * capsule.Rotation[6];
                r.Z = capsule.Position.Z + alpha * capsule.Rotation[10];
                if ((ray.Position.X - r.X) * (ray.Position.X - r.X) + (ray.Position.Y - r.Y) * (ray.Position.Y - r.Y) + (ray.Position.Z - r.Z) * (ray.Position.Z - r.Z) < capsule.Radius * capsule.Radius)
                {
                    mode = true;
                }
            }

            float sphere_pos, m, n;
            // determine relative direction of cylinder and ray
            if (!mode && k < 0)
            {
                // begins inside capsule parallel to cylinder axis
                if (alpha < 0)
                {
                    sphere_pos = -lz;
                }
                else
                {
                    sphere_pos = lz;
                }
            }
            else
            {
                // Reached when the start is outside the infinite cylinder or inside the capsule. r
                // is the negated part of the direction across the axis, and m t² + n t + k = 0
                // holds where the ray's distance to the axis equals radius.
                float cosphi = CrazyMath.DOTTO(capsule.Rotation, 2, 4, ray.Rotation, 2, 4);
                r.X = cosphi * capsule.Rotation[2] - ray.Rotation[2];
                r.Y = cosphi * capsule.Rotation[6] - ray.Rotation[6];
                r.Z = cosphi * capsule.Rotation[10] - ray.Rotation[10];
                Vector3Class.Dot(r, r, out m);
                Vector3Class.Dot(q, r, out n);
                n *= 2f;
                sphere_pos = n * n - 4 * m * k;
                // With no real root, a start from outside misses. A start from inside goes to the
                // cap the ray heads toward, chosen by the sign of cosphi.
                if (sphere_pos < 0)
                {
                    if (mode)
                    {
                        if (cosphi < 0)
                        {
                            sphere_pos = -lz;
                        }
                        else
                        {
                            sphere_pos = lz;
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    sphere_pos = Utilities.FloatMath.Sqrt(sphere_pos);
                    m = 1f / (2f * m);
                    // Takes the nearest non-negative root within Length, as in the sphere helper.
                    alpha = (-n - sphere_pos) * m;
                    if (alpha < 0)
                    {
                        alpha = (-n + sphere_pos) * m;
                        if (alpha < 0)
                        {
                            return;
                        }
                    }
                    if (alpha > ray.Length)
                    {
                        return;
                    }
                    contactInfo.Pos.X = ray.Position.X + alpha * ray.Rotation[2];
                    contactInfo.Pos.Y = ray.Position.Y + alpha * ray.Rotation[6];
                    contactInfo.Pos.Z = ray.Position.Z + alpha * ray.Rotation[10];
                    q.SetAs_Subtract(contactInfo.Pos, capsule.Position);
                    // The hit's axis coordinate decides wall or cap. Within [-lz, lz] the normal
                    // runs from the axis point to the hit (inward when mode is set) and the
                    // routine ends; beyond that range, the nearer cap is tested instead.
                    sphere_pos = CrazyMath.DOTTO(q, capsule.Rotation, 2, 4);
                    float normalsign = mode ? -1 : 1;
                    if (sphere_pos >= -lz && sphere_pos <= lz)
                    {
                        contactInfo.Normal.X = normalsign * (contactInfo.Pos.X - (capsule.Position.X + sphere_pos * capsule.Rotation[2]));
                        contactInfo.Normal.Y = normalsign * (contactInfo.Pos.Y - (capsule.Position.Y + sphere_pos * capsule.Rotation[6]));
                        contactInfo.Normal.Z = normalsign * (contactInfo.Pos.Z - (capsule.Position.Z + sphere_pos * capsule.Rotation[10]));
                        contactInfo.Normal.Normalize();
                        contactInfo.Depth = alpha;
                        Contacts.Add(contactInfo.GenerateFinalContact());
                        return;
                    }
                    if (sphere_pos < 0)
                    {
                        sphere_pos = -lz;
                    }
                    else
                    {
                        sphere_pos = lz;
                    }
                }
            }

            // test ray against spherical endcap at tip of capsule - rs for ray-sphere
            q.X = capsule.Position.X + sphere_pos * capsule.Rotation[2];
            q.Y = capsule.Position.Y + sphere_pos * capsule.Rotation[6];
            q.Z = capsule.Position.Z + sphere_pos * capsule.Rotation[10];

            if (ray_sphere_helper(ray, q, capsule.Radius, mode, ref contactInfo))
            {
                Contacts.Add(contactInfo.GenerateFinalContact());
            }
        }

        /// <summary>
        /// Ray against the plane of points p with Normal·p = D.
        /// </summary>
        public static void CollideRayPlane(ExtendableArray<FinalContactInfo> Contacts, World PhysicsWorld, Collision_Ray ray, Collision_Plane cplane)
        {
            // contactInfo one point contact only
            ContactInfo contactInfo = PhysicsWorld.GetContactInfo();
            contactInfo.g1 = ray;
            contactInfo.g2 = cplane;

            // test for collision
            PlaneClass plane = cplane.Plane;
            float dot;
            Vector3Class.Dot(plane.Normal, ray.Position, out dot);
            float k = plane.D - dot;
            // sidepos flips the reported normal so it faces the side the ray starts on.
            float sidepos = k > 0.0f ? -1 : 1;

            float v = CrazyMath.DOTTO(plane.Normal, ray.Rotation, 2, 4);
            // A direction parallel to the plane gives no contact.
            if (v == 0.0f)
            {
                return;
            }

            k /= v; // t = d - (N.p / N.v) 

            // if inside ray's length then return contactInfo
            if (k < 0 || k > ray.Length)
            {
                return;
            }

            // Example: Normal (0,1,0), D 0, start (0,5,0) and direction (0,-1,0) give k = -5, v =
            // -1 and t = 5, so Pos is (0,0,0), Normal (0,1,0) and Depth 5.
            contactInfo.Pos.X = ray.Position.X + k * ray.Rotation[2];
            contactInfo.Pos.Y = ray.Position.Y + k * ray.Rotation[6];
            contactInfo.Pos.Z = ray.Position.Z + k * ray.Rotation[10];

            contactInfo.Normal.SetAs_Multiply(plane.Normal, ref sidepos);
            contactInfo.Depth = k;
            Contacts.Add(contactInfo.GenerateFinalContact());
        }
    }
}
