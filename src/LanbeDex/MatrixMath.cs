using Base3DWrappers;

namespace LanbeDex
{
    /// <summary>
    /// Dense matrix products on float arrays whose rows are padded (PAD) as the island's solver lays them out.
    /// </summary>
    public static class MatrixMath
    {
        /// <summary>
        /// The padded row length of a matrix of n columns (a multiple of 4 above 1).
        /// </summary>
        public static int PAD(int n)
        {
            // Rounds n up to a multiple of 4 when n > 1: n = 3 gives 4, n = 5 gives ((4 | 3) + 1)
            // = 8, and n = 4 stays 4. n = 1 and n = 0 are returned as they are.
            return (n > 1) ? (((n - 1) | 3) + 1) : n;
        }

        /// <summary>
        /// A = B * C, B is p*q, C is q*r, A is p*r.
        /// </summary>
        public static void Multiply0(float[] A, float[] B, float[] C, int p, int q, int r)
        {
            // Each matrix's row stride follows its own column count, so B needs p rows of PAD(q)
            // floats and C needs q rows of PAD(r). Padding entries of A are never written.
            int qskip = PAD(q);
            int rskip = PAD(r);
            for (int i = 0; i < p; i++)
            {
                for (int j = 0; j < r; j++)
                {
                    float Sum = 0;
                    for (int k = 0; k < q; k++)
                        Sum += B[i * qskip + k] * C[k * rskip + j];
                    A[i * rskip + j] = Sum;
                }
            }
        }

        /// <summary>
        /// A = B' * C, B is q*p, C is q*r, A is p*r.
        /// </summary>
        public static void Multiply1(float[] A, float[] B, float[] C, int p, int q, int r)
        {
            // B is read down its columns: entry (k, i) of the stored q*p matrix is element i of
            // row k.
            int pskip = PAD(p);
            int rskip = PAD(r);
            for (int i = 0; i < p; i++)
            {
                for (int j = 0; j < r; j++)
                {
                    float Sum = 0;
                    for (int k = 0; k < q; k++)
                        Sum += B[k * pskip + i] * C[k * rskip + j];
                    A[i * rskip + j] = Sum;
                }
            }
        }

        /// <summary>
        /// A = B * C', B is p*q, C is r*q, A is p*r.
        /// </summary>
        public static void Multiply2(float[] A, float[] B, float[] C, int p, int q, int r)
        {
            // C has q columns, so its rows share B's stride qskip.
            int qskip = PAD(q);
            int rskip = PAD(r);
            for (int i = 0; i < p; i++)
            {
                for (int j = 0; j < r; j++)
                {
                    float Sum = 0;
                    for (int k = 0; k < q; k++)
                        Sum += B[i * qskip + k] * C[j * qskip + k];
                    A[i * rskip + j] = Sum;
                }
            }
        }

        /// <summary>
        /// Ainv = inverse of the positive definite n*n (n up to 3) matrix A, by Gauss-Jordan elimination.
        /// Returns false when A is singular.
        /// </summary>
        public static bool dInvertPDMatrix(MatrixClass A, int n, MatrixClass Ainv)
        {
            // This builds the augmented matrix [A | I] as n rows of 2n. A and Ainv are read and
            // written with a fixed row stride of 4, so n must not exceed 4.
            float[] M = new float[n * 2 * n];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                    M[i * 2 * n + j] = A[i * 4 + j];
                M[i * 2 * n + n + i] = 1;
            }
            for (int c = 0; c < n; c++)
            {
                float Pivot = M[c * 2 * n + c];
                // There are no row swaps, so a zero or negative pivot ends the elimination with
                // false. Positive definite input keeps every pivot positive.
                if (Pivot <= 0)
                    return false;
                for (int j = 0; j < 2 * n; j++)
                    M[c * 2 * n + j] /= Pivot;
                for (int i = 0; i < n; i++)
                {
                    if (i == c)
                        continue;
                    float Factor = M[i * 2 * n + c];
                    for (int j = 0; j < 2 * n; j++)
                        M[i * 2 * n + j] -= Factor * M[c * 2 * n + j];
                }
            }
            // Entries of Ainv outside the n*n block keep their identity values.
            Ainv.SetAs_Identity();
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                    Ainv[i * 4 + j] = M[i * 2 * n + n + j];
            return true;
        }
    }
}
