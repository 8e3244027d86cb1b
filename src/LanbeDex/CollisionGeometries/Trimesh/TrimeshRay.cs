/*
 * Tests a ray against one triangle and, on a hit, adds a contact at the hit point with the
 * triangle's unit normal and depth 1. The ray is treated as a segment from its position along its
 * direction scaled by its length. A hit must lie on that segment, face the ray, and fall inside or
 * on the triangle's edges. Every call writes into the same static scratch vectors.
 */
using Base3DWrappers;
using Utilities;

namespace LanbeDex.CollisionGeometries.Trimesh
{
    public static class TrimeshRay
    {
        static Vector3Class ipoint = Vector3Class.Create();

        static Vector3Class vu = Vector3Class.Create();
        static Vector3Class vv = Vector3Class.Create();
        static Vector3Class normal = Vector3Class.Create();

        static Vector3Class direction = Vector3Class.Create();

        public static void TestCollisionForSingleTriangle(ExtendableArray<FinalContactInfo> Contacts, int TriIndex, Vector3Class[] dv,
             Collision_Ray Ray,
             ContactInfo Contact, int MaxContacts)
        {
            ipoint.SetValue(0, 0, 0);

            Ray.GetDirection(direction);
            // Scaling by Length makes the parameter range 0 to 1 in check_intersect_tri cover
            // exactly the ray's length.
            direction.SetAs_Multiply(direction, ref Ray.Length);

            if (check_intersect_tri(dv[0], dv[1], dv[2], Ray.Position, direction, ipoint))
            {
                vu[0] = dv[1][0] - dv[0][0];
                vu[1] = dv[1][1] - dv[0][1];
                vu[2] = dv[1][2] - dv[0][2];
                vv[0] = dv[2][0] - dv[0][0];
                vv[1] = dv[2][1] - dv[0][1];
                vv[2] = dv[2][2] - dv[0][2];

                // vv cross vu is the reverse of the winding normal used in the hit test, so this
                // contact normal points along the ray's travel; no contact is added when
                // SafeNormalize returns false.
                normal.SetAs_Cross(vv, vu);
                if (CrazyMath.SafeNormalize(normal))
                {
                    Contact.Normal.SetValue(normal);
                    Contact.Pos.SetValue(ipoint);
                    Contact.Depth = 1;

                    Contacts.Add(Contact.GenerateFinalContact());
                }
            }
        }



        static Vector3Class norm = Vector3Class.Create();

        /// <summary>
        /// Returns true when the cross product of (pt2 - pt1) and (pt3 - pt1) has a non-negative
        /// dot with norm, so a point lying exactly on the edge passes.
        /// </summary>
        static bool check_same_clock_dir(Vector3Class pt1, Vector3Class pt2, Vector3Class pt3, Vector3Class norm)
        {
            float test1 = (pt2.Y - pt1.Y) * (pt3.Z - pt1.Z) - (pt3.Y - pt1.Y) * (pt2.Z - pt1.Z);
            float test2 = (pt2.Z - pt1.Z) * (pt3.X - pt1.X) - (pt3.Z - pt1.Z) * (pt2.X - pt1.X);
            float test3 = (pt2.X - pt1.X) * (pt3.Y - pt1.Y) - (pt3.X - pt1.X) * (pt2.Y - pt1.Y);

            float d = test1 * norm.X + test2 * norm.Y + test3 * norm.Z;
            if (d < 0)
                return false;
            return true;
        }

        static bool check_intersect_tri(Vector3Class pt1, Vector3Class pt2, Vector3Class pt3, Vector3Class linept, Vector3Class vect, Vector3Class pt_int)
        {
            float e1x = pt2.X - pt1.X;
            float e1y = pt2.Y - pt1.Y;
            float e1z = pt2.Z - pt1.Z;
            float e2x = pt3.X - pt2.X;
            float e2y = pt3.Y - pt2.Y;
            float e2z = pt3.Z - pt2.Z;

            norm.X = e1y * e2z - e1z * e2y;
            norm.Y = e1z * e2x - e1x * e2z;
            norm.Z = e1x * e2y - e1y * e2x;

            float distnorm = norm.X * vect.X + norm.Y * vect.Y + norm.Z * vect.Z;

            // Only rays running against the winding normal pass, which rejects back faces and rays
            // parallel to the plane and keeps the division below off zero. Example: triangle
            // (0,0,0), (1,0,0), (0,1,0) has normal (0,0,1); from (0,0,2) with vect (0,0,-4),
            // distnorm is -4 and fact = -2 / -4 = 0.5, a hit at z = 0.
            if (distnorm < 0)
            {
                float fact = -(norm.X * (linept.X - pt1.X) + norm.Y * (linept.Y - pt1.Y) + norm.Z * (linept.Z - pt1.Z)) / (norm.X * vect.X + norm.Y * vect.Y + norm.Z * vect.Z);

                if (fact < 0 || fact > 1) return false;
                pt_int.X = linept.X + vect.X * fact;
                pt_int.Y = linept.Y + vect.Y * fact;
                pt_int.Z = linept.Z + vect.Z * fact;

                if ((check_same_clock_dir(pt1, pt2, pt_int, norm) &&
                    check_same_clock_dir(pt2, pt3, pt_int, norm) &&
                    check_same_clock_dir(pt3, pt1, pt_int, norm)))
                    return true;
            }

            return false;
        }

        internal static void Init()
        { }
    }
}
