/*
 * Geometric helpers shared by the colliders: a sphere-sphere contact, and nearest points between
 * two segments, a point and a box, a segment and a box, and a point and a triangle. They work in
 * static scratch vectors shared by all calls and write their answers to vectors the caller passes
 * in. ClosestLineBoxPoints gets its answer through repeated calls to ClosestBoxPoint.
 */
using System;
using Base3DWrappers;

namespace LanbeDex
{
    /// <summary>
    /// Helpers the colliders share: sphere-sphere contact and closest points of segments and boxes.
    /// </summary>
    public static class CollisionUtilities
    {
        private static Vector3Class tempV = Vector3Class.Create();
        private static Vector3Class d1 = Vector3Class.Create();
        private static Vector3Class d2 = Vector3Class.Create();
        private static Vector3Class r = Vector3Class.Create();

        /// <summary>
        /// Contact of the sphere (p1, r1) of contact.g1 with the sphere (p2, r2) of contact.g2. The normal points
        /// from the second into the first.
        /// </summary>
        public static bool CollideSpheres(Vector3Class p1, float r1, Vector3Class p2, float r2, ref ContactInfo contact)
        {
            float d;
            Vector3Class.Distance(p1, p2, out d);
            // Spheres that just touch, with the distance equal to the sum of the radii, still give
            // a contact.
            if (d > r1 + r2)
                return false;
            // Coincident centres leave no direction, so +X is taken and the depth is the full sum
            // of the radii.
            if (d <= 0)
            {
                contact.Pos.SetValue(p1);
                contact.Normal.SetValue(1, 0, 0);
                contact.Depth = r1 + r2;
                return true;
            }
            float k = 1f / d;
            contact.Normal.SetAs_Subtract(p1, p2);
            contact.Normal.SetAs_Multiply(contact.Normal, ref k);
            // The position is the middle of the overlap along the normal; e.g. p1 (3,0,0), r1 2,
            // p2 at the origin, r2 2 gives d 3, normal (1,0,0), k 1.5, position (1.5,0,0) and
            // depth 1.
            k = 0.5f * (r2 - r1 + d);
            contact.Pos.SetAs_Multiply(contact.Normal, ref k);
            contact.Pos.SetAs_Add(p2, contact.Pos);
            contact.Depth = r1 + r2 - d;
            return true;
        }

        /// <summary>
        /// Closest points cp1 on segment a1-a2 and cp2 on segment b1-b2.
        /// </summary>
        public static void ClosestLineSegmentPoints(Vector3Class a1, Vector3Class a2, Vector3Class b1, Vector3Class b2, Vector3Class cp1, Vector3Class cp2)
        {
            d1.SetAs_Subtract(a2, a1);
            d2.SetAs_Subtract(b2, b1);
            r.SetAs_Subtract(a1, b1);
            float a, e, f, c, b;
            // a and e are the squared lengths of the two segments; a squared length at or below
            // 1e-12 is treated as a point.
            Vector3Class.Dot(d1, d1, out a);
            Vector3Class.Dot(d2, d2, out e);
            Vector3Class.Dot(d2, r, out f);
            Vector3Class.Dot(d1, r, out c);
            Vector3Class.Dot(d1, d2, out b);
            float s, t;
            if (a <= 1e-12f && e <= 1e-12f)
            {
                s = t = 0;
            }
            else if (a <= 1e-12f)
            {
                s = 0;
                t = Clamp01(f / e);
            }
            else if (e <= 1e-12f)
            {
                t = 0;
                s = Clamp01(-c / a);
            }
            else
            {
                float Denom = a * e - b * b;
                // Denom is zero for parallel segments, so s then starts at 0. Otherwise s is
                // clamped to 0-1, t follows from s, and a t outside 0-1 is clamped with s
                // recomputed for that end. E.g. a1 (0,0,0), a2 (1,0,0), b1 (0.5,-1,1), b2
                // (0.5,1,1) gives a 1, e 4, f 2, c -0.5, b 0, Denom 4, s 0.5, t 0.5, and points
                // (0.5,0,0) and (0.5,0,1).
                s = Denom > 1e-12f ? Clamp01((b * f - c * e) / Denom) : 0;
                t = (b * s + f) / e;
                if (t < 0)
                {
                    t = 0;
                    s = Clamp01(-c / a);
                }
                else if (t > 1)
                {
                    t = 1;
                    s = Clamp01((b - c) / a);
                }
            }
            cp1.SetAs_Multiply(d1, ref s);
            cp1.SetAs_Add(a1, cp1);
            cp2.SetAs_Multiply(d2, ref t);
            cp2.SetAs_Add(b1, cp2);
        }

        private static float Clamp01(float v)
        {
            return v < 0 ? 0 : (v > 1 ? 1 : v);
        }

        /// <summary>
        /// The point of the box (centre c, rotation R, side lengths sides) nearest to p, written to Result;
        /// returns the squared distance.
        /// </summary>
        public static float ClosestBoxPoint(Vector3Class p, Vector3Class c, MatrixClass R, Vector3Class sides, Vector3Class Result)
        {
            tempV.SetAs_Subtract(p, c);
            Result.SetValue(c);
            float DistSq = 0;
            for (int i = 0; i < 3; i++)
            {
                // axis i of the box is column i of R
                float Along = tempV.X * R[i] + tempV.Y * R[4 + i] + tempV.Z * R[8 + i];
                float Half = 0.5f * sides[i];
                float Clamped = Math.Max(-Half, Math.Min(Half, Along));
                DistSq += (Along - Clamped) * (Along - Clamped);
                Result.X += Clamped * R[i];
                Result.Y += Clamped * R[4 + i];
                Result.Z += Clamped * R[8 + i];
            }
            // Zero when p is inside or on the box.
            return DistSq;
        }

        private static Vector3Class SegmentPoint = Vector3Class.Create();

        /// <summary>
        /// Closest points lret on segment p1-p2 and bret in the box. The distance from the segment's point at t
        /// to the box is convex in t, so its least value is found by ternary search.
        /// </summary>
        public static void ClosestLineBoxPoints(Vector3Class p1, Vector3Class p2, Vector3Class c, MatrixClass R, Vector3Class sides, Vector3Class lret, Vector3Class bret)
        {
            float Low = 0, High = 1;
            // Each step keeps two thirds of the interval, so 40 steps narrow it to about 9e-8 of
            // the segment; when the two values are equal, the upper third is dropped.
            for (int i = 0; i < 40; i++)
            {
                float T1 = Low + (High - Low) / 3f;
                float T2 = High - (High - Low) / 3f;
                if (SegmentBoxDistance(p1, p2, T1, c, R, sides) <= SegmentBoxDistance(p1, p2, T2, c, R, sides))
                    High = T2;
                else
                    Low = T1;
            }
            float T = 0.5f * (Low + High);
            Vector3Class.Lerp(p1, p2, T, lret);
            // bret is simply the box point nearest the chosen segment point, with no separate
            // search.
            ClosestBoxPoint(lret, c, R, sides, bret);
        }

        /// <summary>
        /// Returns the squared distance from ClosestBoxPoint, which is least at the same t as the
        /// distance. The point it finds is written into the shared d1 and thrown away.
        /// </summary>
        private static float SegmentBoxDistance(Vector3Class p1, Vector3Class p2, float t, Vector3Class c, MatrixClass R, Vector3Class sides)
        {
            Vector3Class.Lerp(p1, p2, t, SegmentPoint);
            return ClosestBoxPoint(SegmentPoint, c, R, sides, d1);
        }

        private static Vector3Class e0 = Vector3Class.Create();
        private static Vector3Class e1 = Vector3Class.Create();
        private static Vector3Class vp = Vector3Class.Create();

        /// <summary>
        /// The point of triangle a, b, c nearest to p, written to Result.
        /// </summary>
        public static void ClosestTrianglePoint(Vector3Class p, Vector3Class a, Vector3Class b, Vector3Class c, Vector3Class Result)
        {
            // Tests in turn the regions around vertex a, vertex b, edge ab, vertex c, edge ac and
            // edge bc, then the interior, using dot products of the edges with p's offset from
            // each vertex; the first region that holds p returns its point.
            e0.SetAs_Subtract(b, a);
            e1.SetAs_Subtract(c, a);
            vp.SetAs_Subtract(p, a);
            float d1v, d2v, d3v, d4v, d5v, d6v;
            Vector3Class.Dot(e0, vp, out d1v);
            Vector3Class.Dot(e1, vp, out d2v);
            if (d1v <= 0 && d2v <= 0) { Result.SetValue(a); return; }
            vp.SetAs_Subtract(p, b);
            Vector3Class.Dot(e0, vp, out d3v);
            Vector3Class.Dot(e1, vp, out d4v);
            if (d3v >= 0 && d4v <= d3v) { Result.SetValue(b); return; }
            float vc = d1v * d4v - d3v * d2v;
            if (vc <= 0 && d1v >= 0 && d3v <= 0)
            {
                Vector3Class.Lerp(a, b, d1v / (d1v - d3v), Result);
                return;
            }
            vp.SetAs_Subtract(p, c);
            Vector3Class.Dot(e0, vp, out d5v);
            Vector3Class.Dot(e1, vp, out d6v);
            if (d6v >= 0 && d5v <= d6v) { Result.SetValue(c); return; }
            float vb = d5v * d2v - d1v * d6v;
            if (vb <= 0 && d2v >= 0 && d6v <= 0)
            {
                Vector3Class.Lerp(a, c, d2v / (d2v - d6v), Result);
                return;
            }
            float va = d3v * d6v - d5v * d4v;
            if (va <= 0 && (d4v - d3v) >= 0 && (d5v - d6v) >= 0)
            {
                Vector3Class.Lerp(b, c, (d4v - d3v) / ((d4v - d3v) + (d5v - d6v)), Result);
                return;
            }
            // Inside the triangle, v and w are the barycentric weights of b and c; e.g. a (0,0,0),
            // b (1,0,0), c (0,1,0) and p (0.25,0.25,3) give vc 0.25, vb 0.25, va 0.5, v = w = 0.25
            // and Result (0.25,0.25,0).
            float Denom = 1f / (va + vb + vc);
            float v = vb * Denom, w = vc * Denom;
            Result.SetValue(a.X + e0.X * v + e1.X * w, a.Y + e0.Y * v + e1.Y * w, a.Z + e0.Z * v + e1.Z * w);
        }
    }
}
