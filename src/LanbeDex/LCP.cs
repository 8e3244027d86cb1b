using System;
using Utilities;

namespace LanbeDex
{
    /// <summary>
    /// Solver of the bounded linear complementarity problem of the island's constraints.
    /// </summary>
    public static class LCP
    {
        private const int Iterations = 50;

        /// <summary>
        /// Finds x with A*x = b + w where, row by row, lo &lt;= x &lt;= hi and w &gt;= 0 where x = lo,
        /// w &lt;= 0 where x = hi, w = 0 between. The first nub rows are unbounded. A row i with
        /// findex[i] &gt;= 0 is a friction row: its bounds are scaled by |x[findex[i]]| (the normal force of its
        /// contact). A is n*n with rows PAD(n) apart. Solved by projected Gauss-Seidel; w is returned.
        /// </summary>
        public static void dSolveLCP(int n, ExtendableArray<float> A, ExtendableArray<float> x, ExtendableArray<float> b, ExtendableArray<float> w,
            int nub, ExtendableArray<float> lo, ExtendableArray<float> hi, ExtendableArray<int> findex)
        {
            // Row i of A starts at i * skip, so entry (i, j) is A[i * skip + j].
            int skip = MatrixMath.PAD(n);
            for (int i = 0; i < n; i++)
                x[i] = 0;
            for (int Iteration = 0; Iteration < Iterations; Iteration++)
            {
                for (int i = 0; i < n; i++)
                {
                    float Diagonal = A[i * skip + i];
                    // A row without a positive diagonal is never updated, so its x stays zero.
                    if (Diagonal <= 0)
                        continue;
                    float Sum = b[i];
                    for (int j = 0; j < n; j++)
                        if (j != i)
                            Sum -= A[i * skip + j] * x[j];
                    float Value = Sum / Diagonal;
                    if (i >= nub)
                    {
                        float Low = lo[i], High = hi[i];
                        // Friction bounds replace lo and hi. With hi 0.5 and normal force 10, the
                        // row is clamped to [-5, 5]. A normal row with a lower index has already
                        // been updated in this sweep.
                        if (findex[i] >= 0)
                        {
                            float NormalForce = Math.Abs(x[findex[i]]);
                            Low = -Math.Abs(hi[i]) * NormalForce;
                            High = Math.Abs(hi[i]) * NormalForce;
                        }
                        Value = Math.Max(Low, Math.Min(High, Value));
                    }
                    x[i] = Value;
                }
            }
            for (int i = 0; i < n; i++)
            {
                // w = A*x - b, taken after the fixed number of iterations.
                float Sum = -b[i];
                for (int j = 0; j < n; j++)
                    Sum += A[i * skip + j] * x[j];
                w[i] = Sum;
            }
        }
    }
}
