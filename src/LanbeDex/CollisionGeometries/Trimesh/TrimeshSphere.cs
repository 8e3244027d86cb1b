/*
 * Tests a sphere against one triangle and appends at most one contact to a shared list, keeping it
 * within MaxContacts. TestCollisionForSingleTriangle builds the triangle plane, skips spheres
 * centered behind it, and gets from GetContactData the closest point as weights along two edges
 * plus the penetration. It rebuilds that point, scales the penetration by how squarely the center
 * faces the plane, and drops the shallowest contact when the list grows past the limit. Both
 * methods work in static scratch vectors that each call overwrites.
 */
using Base3DWrappers;
using FloatMath = Utilities.FloatMath;
using MathEx = System.Math;
namespace LanbeDex.CollisionGeometries.Trimesh
{
    public static class TrimeshSphere
    {

        /// <summary>
        /// Scratch vectors reused by every call instead of allocating; their contents only matter
        /// during one call.
        /// </summary>
        static Base3DWrappers.Vector3Class v0 = Vector3Class.Create();
        static Base3DWrappers.Vector3Class v1 = Vector3Class.Create();
        static Base3DWrappers.Vector3Class v2 = Vector3Class.Create();
        static Base3DWrappers.Vector3Class vu = Vector3Class.Create();
        static Base3DWrappers.Vector3Class vv = Vector3Class.Create();
        static Base3DWrappers.Vector3Class PlaneNormal = Vector3Class.Create();
        static Base3DWrappers.Vector3Class tempV1 = Vector3Class.Create();
        static Base3DWrappers.Vector3Class tempV2 = Vector3Class.Create();
        static Base3DWrappers.Vector3Class tempV3 = Vector3Class.Create();
        static Base3DWrappers.Vector3Class dir = Vector3Class.Create();
        /// <summary>
        /// Contact is filled in and then copied into a pooled FinalContactInfo, so one instance can
        /// serve every triangle. Only dv[0] to dv[2] are read.
        /// </summary>
        public static void TestCollisionForSingleTriangle(Utilities.ExtendableArray<FinalContactInfo> Contacts,
             int TriIndex, Vector3Class[] dv, Vector3Class SpherePosition, float SphereRadius,
             ContactInfo Contact, int MaxContacts)
        {
            v0.SetValue(dv[0 ]); v1.SetValue(dv[1 ]); v2.SetValue(dv[2 ]);


            // build a plane from the triangle
            vu.SetValue(v1.X - v0.X, v1.Y - v0.Y, v1.Z - v0.Z);
            // vu and vv are the edges leaving v0, the same frame GetContactData measures its
            // weights in.
            vv.SetValue(v2.X - v0.X, v2.Y - v0.Y, v2.Z - v0.Z);
            PlaneNormal.SetAs_Cross(vu, vv);
            // A zero cross product means collinear or coincident vertices: no plane, no contact.
            if (!CrazyMath.SafeNormalize(PlaneNormal))
            {
                return;
            }
            float testDist = 0, finaldist = 0;

            Base3DWrappers.Vector3Class.Dot(PlaneNormal ,SpherePosition, out testDist);
            Base3DWrappers.Vector3Class.Dot (PlaneNormal, v0, out finaldist);
            // testDist is the signed distance of the sphere center from the plane, positive on the
            // side vu × vv points to; zero still counts as front.
            testDist -= finaldist;


            if (testDist < 0)
            {
                return;	// Not on the front side. skip.
            }

            float pd = 0, d = 0, d1 = 0;
            // pd gets radius minus distance to the closest point, d1 the weight along vu, d the
            // weight along vv; false means the sphere does not reach the triangle.
            if (!GetContactData(SpherePosition, SphereRadius, v0, vu, vv, ref pd, ref d1, ref d))
            {
                return;
            }

            if (pd < 0) pd = 0;
            // The weights sum to one, so e·v0 + d1·v1 + d·v2 equals v0 + d1·vu + d·vv. Example: d1
            // = d = 0.25 gives e = 0.5, halfway from v0 to the middle of edge v1–v2.
            float e = 1 - d1 - d;
            tempV1.SetAs_Multiply (v0, ref e);
            tempV2.SetAs_Multiply (v1, ref d1);
            tempV3.SetAs_Multiply (v2 , ref d);
            Contact.Pos.SetAs_Add(tempV1, tempV2);
			Contact.Pos.SetAs_Add(Contact.Pos, tempV3);
            // The normal is reversed, pointing from the sphere's side into the triangle.
            Contact.Normal.SetValue(PlaneNormal);
            Contact.Normal.Negate();
            dir.SetAs_Subtract(SpherePosition, Contact.Pos);
            // Substitutes the unit Y vector when dir is empty so the length divided by below is 1.
            if (dir.IsEmpty())
            {
                dir.SetValue(0, 1, 0);
            }
            // testDist becomes the cosine between dir and the plane normal. Example: radius 1 and
            // distance 0.5 give pd = 0.5; straight above the face the depth stays 0.5, while a
            // center 60 degrees off the normal beside an edge gives 0.25.
            Base3DWrappers.Vector3Class.Dot (dir, PlaneNormal, out testDist);
            Base3DWrappers.Vector3Class.Dot (dir, dir, out finaldist);
            testDist /= FloatMath.Sqrt(finaldist);
            Contact.Depth = MathEx.Abs(pd * testDist);

            Contacts.Add(Contact.GenerateFinalContact());

            // Each call adds one contact, so one removal restores the limit if it held before; the
            // removed entry can be the one just added, and ties go to the earliest.
            if (Contacts.Count > MaxContacts)
            {
                // find the shallowest contact and remove it.
                int shallowest = -1;
                float d2 = float.MaxValue;
                for (int i = 0; i < Contacts.Count; i++)
                {
                    if (Contacts[i].Depth < d2)
                    {
                        d2 = Contacts[i].Depth;
                        shallowest = i;
                    }
                }
                Contacts.RemoveAt(shallowest);
            }
        }

        static Base3DWrappers.Vector3Class Diff = Vector3Class.Create();

        /// <summary>
        /// Minimises Q(u,v) = A00u² + 2A01uv + A11v² + 2B0u + 2B1v + C, the squared distance from
        /// Center to Origin + u·Edge0 + v·Edge1, over u, v ≥ 0, u + v ≤ 1. u and v are set whatever
        /// the result; Dist holds the distance, or Radius minus it and true when within Radius.
        /// </summary>
        private static bool GetContactData(Vector3Class Center, float Radius, Vector3Class Origin, Vector3Class Edge0, Vector3Class Edge1, ref float Dist, ref float u, ref float v)
        {
            Diff[0 ] = Origin[0 ] - Center[0 ];
            Diff[1 ] = Origin[1 ] - Center[1 ];
            Diff[2 ] = Origin[2 ] - Center[2 ];
            float A00 = 0, A01 = 0, A11 = 0, B0 = 0, B1 = 0, C = 0, det;
            Base3DWrappers.Vector3Class.Dot(Edge0, Edge0, out A00);
            Base3DWrappers.Vector3Class.Dot (Edge0, Edge1, out A01);
            Base3DWrappers.Vector3Class.Dot (Edge1, Edge1, out A11);
            Base3DWrappers.Vector3Class.Dot (Diff, Edge0, out B0);
            Base3DWrappers.Vector3Class.Dot (Diff, Edge1, out  B1);
            Base3DWrappers.Vector3Class.Dot (Diff, Diff, out C);
            // det is zero for parallel or zero-length edges. u and v start as the free minimum of
            // Q scaled by det; the sign tests choose the interior, an edge or a vertex for the
            // constrained minimum.
            det = MathEx.Abs((A00 * A11) - (A01 * A01));
            u = A01 * B1 - A11 * B0;
            v = A01 * B0 - A00 * B1;

            float SqrDist, tmp0, tmp1, numer, denom;

            // Example: Origin 0, Edge0 (1,0,0), Edge1 (0,1,0), Center (0.25,0.25,0.5) give A00 =
            // A11 = 1, A01 = 0, B0 = B1 = -0.25, C = 0.375, det = 1, u = v = 0.25: region 0,
            // SqrDist 0.25, distance 0.5.
            if (u + v <= det)
            {
                if (u < 0)
                {
                    // Both scaled weights negative: the minimum is vertex Origin or on one of its
                    // two edges, picked by the sign of B0 and then B1.
                    if (v < 0)  // region 4
                    {
                        if (B0 < 0)
                        {
                            v = 0;
                            if (-B0 >= A00)
                            {
                                u = 1;
                                SqrDist = A00 + 2 * B0 + C;
                            }
                            else
                            {
                                u = -B0 / A00;
                                SqrDist = B0 * u + C;
                            }
                        }
                        else
                        {
                            u = 0;
                            if (B1 >= 0)
                            {
                                v = 0;
                                SqrDist = C;
                            }
                            else if (-B1 >= A11)
                            {
                                v = 1;
                                SqrDist = A11 + 2 * B1 + C;
                            }
                            else
                            {
                                v = -B1 / A11;
                                SqrDist = B1 * v + C;
                            }
                        }
                    }
                    else  // region 3
                    {
                        // On edge u = 0, Q = A11v² + 2B1v + C is least at v = -B1/A11, clamped to
                        // 0..1; there Q reduces to B1·v + C.
                        u = 0;
                        if (B1 >= 0)
                        {
                            v = 0;
                            SqrDist = C;
                        }
                        else if (-B1 >= A11)
                        {
                            v = 1;
                            SqrDist = A11 + 2f * B1 + C;
                        }
                        else
                        {
                            v = -B1 / A11;
                            SqrDist = B1 * v + C;
                        }
                    }
                }
                else if (v < 0) // region 5
                {
                    // Edge v = 0, handled the same way with u = -B0/A00.
                    v = 0;
                    if (B0 >= 0)
                    {
                        u = 0;
                        SqrDist = C;
                    }
                    else if (-B0 >= A00)
                    {
                        u = 1;
                        SqrDist = A00 + 2f * B0 + C;
                    }
                    else
                    {
                        u = -B0 / A00;
                        SqrDist = B0 * u + C;
                    }

                }
                else // region 0
                {
                    // A degenerate triangle gets float.MaxValue, failing the radius test.
                    if (det == 0)
                    {
                        u = 0;
                        v = 0;
                        SqrDist = float.MaxValue;
                    }
                    else
                    {
                        float invtemp = 1 / det;
                        u = u * invtemp;
                        v = v * invtemp;
                        SqrDist = u * (A00 * u + A01 * v + 2f * B0) + v * (A01 * u + A11 * v + 2f * B1) + C;
                    }
                }

            }
            else
            {
                // Past the far edge u + v = 1: regions 2 and 6 compare slopes of Q along that edge
                // and the neighbouring one to pick an edge or vertex; region 1 minimises along the
                // far edge with u = numer/denom, v = 1 - u, clamped to its ends.
                if (u < 0)  // region 2
                {
                    tmp0 = A01 + B0;
                    tmp1 = A11 + B1;
                    if (tmp1 > tmp0)
                    {
                        numer = tmp1 - tmp0;
                        denom = A00 - 2 * A01 + A11;
                        if (numer >= denom)  // minimum at (1,0)
                        {
                            u = 1;
                            v = 0;
                            SqrDist = A00 + 2f * B0 + C;
                        }
                        else                 // minimum at (numer/denom,1-numer/denom)
                        {
                            u = numer / denom;
                            v = 1 - u;
                            SqrDist = u * (A00 * u + A01 * v + 2f * B0) + v * (A01 * u + A11 * v + 2f * B1) + C;
                        }
                    }
                    else                      // minimum at (0,1) or (0,0)
                    {
                        u = 0;
                        if (tmp1 <= 0) // minimum at (0,1)
                        {
                            v = 1;
                            SqrDist = A11 + 2 * B1 + C;
                        }
                        else          // minimum at (0,0)
                        {
                            if (B1 >= 0)
                            {
                                v = 0;
                                SqrDist = C;
                            }
                            else
                            {
                                v = -B1 / A11;
                                SqrDist = B1 * v + C;
                            }
                        }
                    }
                }
                else if (v < 0)  // region 6
                {
                    tmp0 = A01 + B1;
                    tmp1 = A00 + B0;
                    if (tmp1 > tmp0)
                    {
                        numer = tmp1 - tmp0;
                        denom = A00 - (2f * A01) + A11;
                        if (numer >= denom)  // minimum at (0,1)
                        {
                            v = 1;
                            u = 0;
                            SqrDist = A11 + 2 * B1 + C;
                        }
                        else                // minimum at (1-numer/denom,numer/denom)
                        {
                            v = numer / denom;
                            u = 1 - v;
                            SqrDist = u * (A00 * u + A01 * v + 2 * B0) + v * (A01 * u + A11 * v + 2 * B1) + C;
                        }
                    }
                    else                      // minimum at (1,0) or (0,0)
                    {
                        v = 0;
                        if (tmp1 <= 0)  // minimum at (1,0)
                        {
                            u = 1;
                            SqrDist = A00 + 2 * B0 + C;
                        }
                        else            // minimum at (0,0)
                        {
                            if (B0 >= 0)
                            {
                                u = 0;
                                SqrDist = C;
                            }
                            else
                            {
                                u = -B0 / A00;
                                SqrDist = B0 * u + C;
                            }
                        }
                    }
                }
                else
                {
                    // region 1
                    numer = A11 + B1 - A01 - B0;
                    if (numer <= 0)
                    {
                        u = 0;
                        v = 1;
                        SqrDist = A11 + 2 * B1 + C;
                    }
                    else
                    {
                        denom = A00 - 2 * A01 + A11;
                        if (numer >= denom)
                        {
                            u = 1;
                            v = 0;
                            SqrDist = A00 + 2 * B0 + C;
                        }
                        else
                        {
                            u = numer / denom;
                            v = 1 - u;
                            SqrDist = u * (A00 * u + A01 * v + 2 * B0) + v * (A01 * u + A11 * v + 2 * B1) + C;
                        }
                    }
                }
            }

            // Abs stops a rounding-negative SqrDist from giving NaN.
            Dist = FloatMath.Sqrt(MathEx.Abs(SqrDist));

            if (Dist <= Radius)
            {
                Dist = Radius - Dist;
                return true;
            }

            return false;
        }

        internal static void Init()
        {

        }
    }

}
