/*
 * Small-matrix and geometry helpers for physics code, working on MatrixClass values laid out with
 * a row stride of four, so a 3x3 block occupies indices 0-2, 4-6 and 8-10. The DOTTO overloads
 * read three strided elements and are the building block for the matrix-vector and matrix-matrix
 * products. PlaneSpace and SafeNormalize produce basis and unit vectors. BoxBoxIntersectionTest
 * runs a separating-axis test through overlapOnAxis and transformToAxis. SafeNormalize and the box
 * test keep their intermediates in shared static scratch fields, so concurrent calls from several
 * threads would overwrite each other's values.
 */
using System;
using Utilities;
using LanbeDex;
using Base3DWrappers;

namespace LanbeDex
{
    /// <summary>
    /// Collection of static methods. These methods and their annotations are attempts to
    /// borrow some effectiveness and robustness from other physics code bases
    /// </summary>
    public static class CrazyMath
    {


        /// <summary>
        /// Dot product of V with M[MOffset], M[MOffset+MStep] and M[MOffset+2*MStep]. A step of 1
        /// walks along a row and a step of 4 walks down a column. For example, offset 4 with step 1
        /// reads row 1 (indices 4, 5, 6).
        /// </summary>
        public static float DOTTO(Vector3Class V, MatrixClass M, int MOffset, int MStep)
        {
            return V.X * M[MOffset] + V.Y * M[MOffset + MStep] + V.Z * M[MOffset + 2 * MStep];
        }

        /// <summary>
        /// Same strided dot product, reading from a plain float array instead of a MatrixClass.
        /// </summary>
        public static float DOTTO(Vector3Class V, float[] M, int MOffset, int MStep)
        {
            return V.X * M[MOffset] + V.Y * M[MOffset + MStep] + V.Z * M[MOffset + 2 * MStep];
        }

        /// <summary>
        /// Dot product of two strided triples, one from each matrix, so a row or column of M1 can
        /// be paired with a row or column of M2.
        /// </summary>
        public static float DOTTO(MatrixClass M1, int M1Offset, int M1Step, MatrixClass M2, int M2Offset, int M2Step)
        {
            float result = 0;
            for (int i = 0; i < 3; i++)
            {
                result += M1[M1Offset + i * M1Step] * M2[M2Offset + i * M2Step];
            }
            return result;
        }

        /// <summary>
        /// Result = M * V: each component is V dotted with a row of M (offsets 0, 4, 8, step 1).
        /// Result must be a different object from V, because X is written while the Y and Z
        /// computations still read V.
        /// </summary>
        public static void dMULTIPLYOP0_331(MatrixClass M, Vector3Class V, Vector3Class Result)
        {
            Result.X = DOTTO(V, M, 0, 1);
            Result.Y = DOTTO(V, M, 4, 1);
            Result.Z = DOTTO(V, M, 8, 1);
        }

        /// <summary>
        /// Result = transpose(M) * V: each component is V dotted with a column of M (offsets 0, 1,
        /// 2, step 4). The same aliasing rule as dMULTIPLYOP0_331 applies.
        /// </summary>
        public static void dMULTIPLYOP1_331(MatrixClass M, Vector3Class V, Vector3Class Result)
        {
            Result.X = DOTTO(V, M, 0, 4);
            Result.Y = DOTTO(V, M, 1, 4);
            Result.Z = DOTTO(V, M, 2, 4);
        }

        /// <summary>
        /// Form the 3x3 anti-symmetric cross product matrix of Vector
        /// </summary>
        /// <param name="A"></param>
        /// <param name="a"></param>
        /// <param name="skip">is the rowskip of the matrix</param>
        /// <param name="plus"></param>
        /// <param name="minus"></param>
        public static void CROSSMAT(MatrixClass A, Vector3Class a, int skip, int plus, int minus)
        {
            // Only the six off-diagonal entries are written, so the diagonal must already hold
            // zeros. With plus = 1, minus = -1 and skip = 4, A times b gives a × b. For example,
            // row 0 is (0, -a2, a1), and its dot with b is a1*b2 - a2*b1, the x of the cross
            // product. Swapping plus and minus yields the negated matrix.
            A[(0 * skip) + 1] = ((float)(minus)) * a[2];
            A[(0 * skip) + 2] = ((float)(plus)) * a[1];
            A[(1 * skip) + 0] = ((float)(plus)) * a[2];
            A[(1 * skip) + 2] = ((float)(minus)) * a[0];
            A[(2 * skip) + 0] = ((float)(minus)) * a[1];
            A[(2 * skip) + 1] = ((float)(plus)) * a[0];
        }

        /// <summary>
        /// Result = B * C for the 3x3 blocks: entry (r, c) is row r of B (step 1) dotted with
        /// column c of C (step 4). Indices 3, 7 and 11 of Result are left untouched. Result must
        /// not be B or C, since entries are written while later ones still read both inputs.
        /// </summary>
        public static void MULTIPLYOP0_333(MatrixClass B, MatrixClass C, MatrixClass Result)
        {
            Result[0] = DOTTO(B, 0, 1, C, 0, 4);
            Result[1] = DOTTO(B, 0, 1, C, 1, 4);
            Result[2] = DOTTO(B, 0, 1, C, 2, 4);
            
            Result[4] = DOTTO(B, 4, 1, C, 0, 4);
            Result[5] = DOTTO(B, 4, 1, C, 1, 4);
            Result[6] = DOTTO(B, 4, 1, C, 2, 4);

            Result[8] = DOTTO(B, 8, 1, C, 0, 4);
            Result[9] = DOTTO(B, 8, 1, C, 1, 4);
            Result[10] = DOTTO(B, 8, 1, C, 2, 4);
        }
        /// <summary>
        /// Result = B * transpose(C): entry (r, c) is row r of B dotted with row c of C, both with
        /// step 1. The same untouched padding and aliasing rules as MULTIPLYOP0_333 apply.
        /// </summary>
        public static void MULTIPLYOP2_333(MatrixClass B, MatrixClass C, MatrixClass Result)
        {
            Result[0] = DOTTO(B, 0, 1, C, 0, 1);
            Result[1] = DOTTO(B, 0, 1, C, 4, 1);
            Result[2] = DOTTO(B, 0, 1, C, 8, 1);

            Result[4] = DOTTO(B, 4, 1, C, 0, 1);
            Result[5] = DOTTO(B, 4, 1, C, 4, 1);
            Result[6] = DOTTO(B, 4, 1, C, 8, 1);

            Result[8] = DOTTO(B, 8, 1, C, 0, 1);
            Result[9] = DOTTO(B, 8, 1, C, 4, 1);
            Result[10] = DOTTO(B, 8, 1, C, 8, 1);
        }

        /// <summary>
        /// /Given a unit vector n, generate vectors p and q  such that vectors n, p and q are all perpendicular to each other
        /// </summary>
        /// <param name="n">Unit vector </param>
        /// <param name="p">outputvector 1</param>
        /// <param name="q">output vector 2</param>
        public static void PlaneSpace(Vector3Class n, Vector3Class p, Vector3Class q)
        {
            float a, k;
            // The branch picks the coordinate plane in which n has a large component, so the value
            // passed to Sqrt and then inverted is not near zero. A large |n.Z| puts n.Z² into a;
            // otherwise a unit n carries most of its length in X and Y.
            if (Math.Abs(n.Z) > FloatMath.ROOT1_2)
            {
                // choose p in y-z plane
                a = n.Y * n.Y + n.Z * n.Z;
                k = 1f / FloatMath.Sqrt(a);
                p.X = 0;
                p.Y = -n.Z * k;
                p.Z = n.Y * k;
                // set q = n x p
                q.X = a * k;
                q.Y = -n.X * p.Z;
                q.Z = n.X * p.Y;
            }
            else
            {
                // choose p in x-y plane
                float a1 = n.X * n.X + n.Y * n.Y;
                float k1 = 1f / FloatMath.Sqrt(a1);
                p.X = -n.Y * k1;
                p.Y = n.X * k1;
                p.Z = 0f;
                // set q = n x p
                q.X = -n.Z * p.Y;
                q.Y = n.Z * p.X;
                // Mirror of the first branch: q.Z = a1*k1 = sqrt(a1). Example n = (1, 0, 0): a1 =
                // 1, p = (0, 1, 0), q = (0, 0, 1).
                q.Z = a1 * k1;
            }
        }

        /// <summary>
        /// Normalizes a in place in two stages. It first divides by the largest absolute component,
        /// so that component becomes ±1 and squaring cannot overflow or underflow. It then divides
        /// by the resulting length. When every component is zero, it sets a to (1, 0, 0) and
        /// returns false. Example a = (0, 3, 4): i = 2, a becomes (0, 0.75, 1), the length is 1.25,
        /// and the result is (0, 0.6, 0.8).
        /// </summary>
        public static bool SafeNormalize(Vector3Class a)
        {
            aa[0] = Math.Abs(a[0]);
            aa[1] = Math.Abs(a[1]);
            aa[2] = Math.Abs(a[2]);

            int i;
            // Picks the index of the largest absolute value, and on ties the lower index wins. For
            // example, aa = (1, 2, 2) gives i = 1, and aa = (2, 1, 2) gives i = 0.
            if (aa[1] > aa[0])
            {
                if (aa[2] > aa[1])
                {
                    i = 2;
                }
                else
                {
                    i = 1;
                }
            }
            else if (aa[2] > aa[0])
            {
                i = 2;
            }
            else
            {
                // Reaching here means aa[0] is the largest, so aa[0] <= 0 means all three
                // components are zero and there is no direction to keep.
                if (aa[0] <= 0f)
                {
                    a[0] = 1f;
                    a[1] = 0f;
                    a[2] = 0f;
                    return false;
                }
                i = 0;
            }

            a[0] /= aa[i];
            a[1] /= aa[i];
            a[2] /= aa[i];

            float l = 0f;
            Vector3Class.Length(a, out l);
            l = 1 / l;
            a[0] *= l;
            a[1] *= l;
            a[2] *= l;
            return true;
        }


        /// <summary>
        /// Performs a general intersection test between boxes using their half sizes and transformation matrices to position/orient them.
        /// This function can decide whether the two boxes intersect, however unlike the specific examples it does not find contact points.
        /// </summary>
        public static bool BoxBoxIntersectionTest(Vector3Class boxA_HalfSize, MatrixClass boxA_transform, Vector3Class boxB_HalfSize, MatrixClass boxB_transform)
        {
            // go over each possible separating axis

            // find the vector between the two centres
            boxA_transform.getAxisVector(3, tempV1);
            // Axis index 3 of each transform is taken as the box centre, so toCentre points from
            // A's centre to B's.
            boxB_transform.getAxisVector(3, tempV2);

            toCentre.SetAs_Subtract(tempV2, tempV1);

            // check on each axis

            // check for A
            boxA_transform.getAxisVector(0, axis);
            // Fifteen candidate axes are tried in turn: the three face axes of A, the three of B,
            // then the nine cross products of one A axis with one B axis. The method returns false
            // at the first axis that separates the projections, and true only after all fifteen
            // overlap.
            if (!overlapOnAxis(boxA_HalfSize, boxA_transform, boxB_HalfSize, boxB_transform, axis, toCentre))
                return false;
            
            boxA_transform.getAxisVector(1, axis);
            if (!overlapOnAxis(boxA_HalfSize, boxA_transform, boxB_HalfSize, boxB_transform, axis, toCentre))
                return false;
            
            boxA_transform.getAxisVector(2, axis);
            if (!overlapOnAxis(boxA_HalfSize, boxA_transform, boxB_HalfSize, boxB_transform, axis, toCentre)) 
                return false;

            // check for B
            boxB_transform.getAxisVector(0, axis);
            if (!overlapOnAxis(boxA_HalfSize, boxA_transform, boxB_HalfSize, boxB_transform, axis, toCentre)) 
                return false;
            
            boxB_transform.getAxisVector(1, axis);
            if (!overlapOnAxis(boxA_HalfSize, boxA_transform, boxB_HalfSize, boxB_transform, axis, toCentre)) 
                return false;
            
            boxB_transform.getAxisVector(2, axis);
            if (!overlapOnAxis(boxA_HalfSize, boxA_transform, boxB_HalfSize, boxB_transform, axis, toCentre)) 
                return false;


            // check for edge normals
            boxA_transform.getAxisVector(0, tempV1);
            boxB_transform.getAxisVector(0, tempV2);
            // The cross products are not normalized, which leaves the result unchanged because the
            // distance and both projections scale equally with the axis length. When the two box
            // axes are parallel, the cross product is zero and the test becomes 0 <= 0, so that
            // axis never separates.
            axis.SetAs_Cross(tempV1, tempV2);
            if (!overlapOnAxis(boxA_HalfSize, boxA_transform, boxB_HalfSize, boxB_transform, axis, toCentre)) 
                return false;

            // tempV1 is fetched again before every cross product because transformToAxis, called
            // inside overlapOnAxis, overwrites tempV1. Those calls leave tempV2, axis and toCentre
            // intact.
            boxA_transform.getAxisVector(0, tempV1);
            boxB_transform.getAxisVector(1, tempV2);
            axis.SetAs_Cross(tempV1, tempV2);
            if (!overlapOnAxis(boxA_HalfSize, boxA_transform, boxB_HalfSize, boxB_transform, axis, toCentre)) 
                return false;

            boxA_transform.getAxisVector(0, tempV1);
            boxB_transform.getAxisVector(2, tempV2);
            axis.SetAs_Cross(tempV1, tempV2);
            if (!overlapOnAxis(boxA_HalfSize, boxA_transform, boxB_HalfSize, boxB_transform, axis, toCentre)) 
                return false;

            boxA_transform.getAxisVector(1, tempV1);
            boxB_transform.getAxisVector(0, tempV2);
            axis.SetAs_Cross(tempV1, tempV2);
            if (!overlapOnAxis(boxA_HalfSize, boxA_transform, boxB_HalfSize, boxB_transform, axis, toCentre)) 
                return false;

            boxA_transform.getAxisVector(1, tempV1);
            boxB_transform.getAxisVector(1, tempV2);
            axis.SetAs_Cross(tempV1, tempV2);
            if (!overlapOnAxis(boxA_HalfSize, boxA_transform, boxB_HalfSize, boxB_transform, axis, toCentre)) 
                return false;

            boxA_transform.getAxisVector(1, tempV1);
            boxB_transform.getAxisVector(2, tempV2);
            axis.SetAs_Cross(tempV1, tempV2);
            if (!overlapOnAxis(boxA_HalfSize, boxA_transform, boxB_HalfSize, boxB_transform, axis, toCentre)) 
                return false;

            boxA_transform.getAxisVector(2, tempV1);
            boxB_transform.getAxisVector(0, tempV2);
            axis.SetAs_Cross(tempV1, tempV2);
            if (!overlapOnAxis(boxA_HalfSize, boxA_transform, boxB_HalfSize, boxB_transform, axis, toCentre)) 
                return false;

            boxA_transform.getAxisVector(2, tempV1);
            boxB_transform.getAxisVector(1, tempV2);
            axis.SetAs_Cross(tempV1, tempV2);
            if (!overlapOnAxis(boxA_HalfSize, boxA_transform, boxB_HalfSize, boxB_transform, axis, toCentre)) 
                return false;

            boxA_transform.getAxisVector(2, tempV1);
            boxB_transform.getAxisVector(2, tempV2);
            axis.SetAs_Cross(tempV1, tempV2);
            if (!overlapOnAxis(boxA_HalfSize, boxA_transform, boxB_HalfSize, boxB_transform, axis, toCentre)) 
                return false;

        return true;

        }

        /// <summary>
        /// The boxes overlap along axis when the centre distance projected onto it is no greater
        /// than the sum of both projected half-lengths. Touching, where the values are equal,
        /// counts as overlap.
        /// </summary>
        private static bool overlapOnAxis(Vector3Class boxA_HalfSize, MatrixClass boxA_transform, Vector3Class boxB_HalfSize, MatrixClass boxB_transform, Vector3Class axis, Vector3Class toCentre)
        {
            // project box onto axis
            float boxA_projection = transformToAxis(boxA_HalfSize, boxA_transform, axis);
            float boxB_projection = transformToAxis(boxB_HalfSize, boxB_transform, axis);

            // find where the boxes lie and test for overlap
            float distance=0;
            Vector3Class.Dot(toCentre, axis, out distance);
            distance = Math.Abs(distance);

            return (distance <= boxA_projection + boxB_projection);
        }

        /// <summary>
        /// Half-length of the box's projection onto axis: each half size is weighted by the
        /// absolute dot of axis with the matching box axis. For an unrotated box with half sizes
        /// (1, 2, 3), axis (0, 1, 0) gives 2 and axis (0, 2, 0) gives 4.
        /// </summary>
        private static float transformToAxis(Vector3Class boxHalfSize, MatrixClass boxTransform, Vector3Class axis)
        {
            float result = 0;
            
            boxTransform.getAxisVector(0, tempV1);
            float dotUnA=0;
            Vector3Class.Dot(axis, tempV1, out dotUnA);
            result += boxHalfSize.X * Math.Abs(dotUnA);
 
            boxTransform.getAxisVector(1, tempV1);
            Vector3Class.Dot(axis, tempV1, out dotUnA);
            result += boxHalfSize.Y * Math.Abs(dotUnA);
 
            boxTransform.getAxisVector(2, tempV1);
            Vector3Class.Dot(axis, tempV1, out dotUnA);
            result += boxHalfSize.Z * Math.Abs(dotUnA);

            return result;
 
        }

    #region fields
        /// <summary>
        /// Scratch for SafeNormalize's absolute values.
        /// </summary>
        static float[] aa = new float[3];
        /// <summary>
        /// Scratch vectors for the box test, shared by every call.
        /// </summary>
        static Vector3Class toCentre = Vector3Class.Create();
        static Vector3Class axis = Vector3Class.Create();
        static Vector3Class tempV1 = Vector3Class.Create();
        static Vector3Class tempV2 = Vector3Class.Create();

        #endregion fields

    }
}
