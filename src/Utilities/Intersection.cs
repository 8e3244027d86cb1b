/*
 * Tests whether a 2D point lies in a triangle. A cheap bounding-box test rejects far points first.
 * Then, for each edge, a check confirms the point lies on the same side as the opposite vertex.
 * Points exactly on an edge or a vertex count as inside, because every comparison includes
 * equality.
 */
using System;
using Base3DWrappers;

namespace Utilities
{
    public static class Intersection
    {
        public static bool IsInTriangle(float x, float y,
                            Vector2Class p0, Vector2Class p1, Vector2Class p2)
        {
            if (IsBoxed(x, y, p0, p1, p2)
                && IsWedged(x, y, p0, p1, p2)
                && IsWedged(x, y, p1, p2, p0)
                && IsWedged(x, y, p2, p0, p1))
                return true;
            return false;
        }

        public static bool IsBoxed(float x, float y,
                   Vector2Class p0, Vector2Class p1, Vector2Class p2)
        {
            float small = Math.Min(p0.X, Math.Min(p1.X, p2.X));
            float large = Math.Max(p0.X, Math.Max(p1.X, p2.X));

            if (x < small) return false;
            if (x > large) return false;

            small = Math.Min(p0.Y, Math.Min(p1.Y, p2.Y));
            large = Math.Max(p0.Y, Math.Max(p1.Y, p2.Y));
            if (y < small) return false;
            if (y > large) return false;

            return true;
        }

        /// <summary>
        /// Checks that (x, y) is on the same side of line p0-p1 as p2. IsInTriangle calls it once
        /// with each vertex rotated into the p0 position.
        /// </summary>
        public static bool IsWedged(float x, float y,
                                    Vector2Class p0, Vector2Class p1, Vector2Class p2)
        {
            float a = p1.X - p0.X;
            float b = p1.Y - p0.Y;

            float c = p2.X - p0.X;
            float d = p2.Y - p0.Y;

            float x2 = x - p0.X;
            float y2 = y - p0.Y;

            // ratio1 is the cross product of p1-p0 with p2-p0, and ratio2 is the cross product of
            // p1-p0 with the point's offset. A non-negative product means the signs agree. For
            // example, with p0=(0,0), p1=(1,0), p2=(0,1) and point (0.2,0.2), ratio1=1 and
            // ratio2=0.2, so the result is true.
            float ratio1 = a * d - b * c;
            float ratio2 = a * y2 - b * x2;

            float multi = ratio1 * ratio2;

            // when multi == 0, point is on a edge
            // other condition must check this case
            return multi >= 0;
        }
    }
}
