/*
 * Blends, splits and builds 4x4 transforms held in MatrixClass objects, writing every result into
 * a matrix or vectors the caller supplies rather than returning new ones. DecomposeSRTMatrix and
 * GetSRTMatrix work through the shared scratch matrices on GlobalTempValues.AnimateThread, so each
 * call overwrites those temporaries. Callers must not hold values in those temporaries across a
 * call, or run these methods where something else is using the same temporaries at the same time.
 */
using Base3DWrappers;

    namespace Utilities
    {
        public static class MatrixUtilities
	        {
            #region BlendMatrices

            /// <summary>
            /// At or above 1 the result is an exact copy of tran_1, and at or below 0 it is an
            /// exact copy of tran_2. Only a weight strictly between them reaches SetAs_Lerp, which
            /// gets tran_2 first and tran_1 second, so a rising weight moves the result toward
            /// tran_1.
            /// </summary>
            public static void BlendMatrices(MatrixClass tran_1, MatrixClass tran_2,
                float weight, MatrixClass Result)
                        {
                if (weight >= 1) {
                    Result.SetValue(tran_1);
                } else if (weight <= 0) {
                    Result.SetValue(tran_2);
                } else {
                    Result.SetAs_Lerp(tran_2, tran_1, weight);
                }
            }

            /// <summary>
            /// Weighted element-wise average. Each of the 16 elements becomes sum(weight * element)
            /// / sum(weight), so the weights need not add up to 1. Example: weights 1 and 3 give
            /// (1*a + 3*b) / 4 for each element. weights must have at least transforms.Count
            /// entries. Result must not be one of the inputs, because it is cleared before the loop
            /// reads them.
            /// </summary>
            public static void BlendMatrices(ExtendableArray<MatrixClass> transforms, ExtendableArray<float> weights,
                MatrixClass Result)
            {
                float TotalWeight = 0;
                // Cleared first because the loop below only adds into Result.
                Result.SetAs_Empty();

                for (int i = 0; i < transforms.Count; i++) {
                    TotalWeight += weights[i];

                    Result.M11 += transforms[i].M11 * weights[i];
                    Result.M12 += transforms[i].M12 * weights[i];
                    Result.M13 += transforms[i].M13 * weights[i];
                    Result.M14 += transforms[i].M14 * weights[i];

                    Result.M21 += transforms[i].M21 * weights[i];
                    Result.M22 += transforms[i].M22 * weights[i];
                    Result.M23 += transforms[i].M23 * weights[i];
                    Result.M24 += transforms[i].M24 * weights[i];

                    Result.M31 += transforms[i].M31 * weights[i];
                    Result.M32 += transforms[i].M32 * weights[i];
                    Result.M33 += transforms[i].M33 * weights[i];
                    Result.M34 += transforms[i].M34 * weights[i];

                    Result.M41 += transforms[i].M41 * weights[i];
                    Result.M42 += transforms[i].M42 * weights[i];
                    Result.M43 += transforms[i].M43 * weights[i];
                    Result.M44 += transforms[i].M44 * weights[i];
                }
                // Divides by the total so that weights which do not sum to 1 still give an
                // average.
                Result.SetAs_Divide(Result, TotalWeight);
            }

            #endregion

            private static float Length(float X, float Y, float Z)
            {
                return FloatMath.Sqrt((X * X) + (Y * Y) + (Z * Z));
            }
            
            #region Logic

            /// <summary>
            /// Scale is the length of each of the first three rows. For example, a first row of (0,
            /// 2, 0) gives Scale.X = 2.
            /// </summary>
            public static void DecomposeSRTMatrix(MatrixClass Matrix, Vector3Class Result_Scale, Vector3Class Result_Rotation,
                Vector3Class Result_Translation)
            {
                Result_Scale.X = Length(Matrix.M11, Matrix.M12, Matrix.M13);
                Result_Scale.Y = Length(Matrix.M21, Matrix.M22, Matrix.M23);
                Result_Scale.Z = Length(Matrix.M31, Matrix.M32, Matrix.M33);

                // Remove scale from matrix
                GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_Scaling(Result_Scale);
                GlobalTempValues.AnimateThread.TempMatrix_1.Invert();

                GlobalTempValues.AnimateThread.TempMatrix_2.SetValue(Matrix);
                // Putting the inverse scaling on the left divides each of the first three rows by
                // its length, which leaves only rotation in the upper 3x3. The fourth row is
                // multiplied by 1, so the translation is unchanged.
                MatrixClass.Multiply(GlobalTempValues.AnimateThread.TempMatrix_1, GlobalTempValues.AnimateThread.TempMatrix_2, GlobalTempValues.AnimateThread.TempMatrix_1);
                GlobalTempValues.AnimateThread.TempMatrix_1.GetTranslation(Result_Translation);
                // The translation is cleared so that only the rotation part reaches the
                // yaw-pitch-roll extraction.
                GlobalTempValues.AnimateThread.TempMatrix_1.RemoveTranslation();
                Utilities.Rotation.DecomposeYawPitchRoll(GlobalTempValues.AnimateThread.TempMatrix_1, Result_Rotation);
            }

            #endregion
            
            #region Logic 1

            /// <summary>
            /// Builds the three parts in the three scratch matrices, then multiplies them in the
            /// order scale, rotation, translation into Result.
            /// </summary>
            public static void GetSRTMatrix(Vector3Class Scaling, Vector3Class Rotation, 
                Vector3Class Translation, MatrixClass Result)
            {
                GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_Scaling(Scaling);
                GlobalTempValues.AnimateThread.TempMatrix_2.SetAs_RotationYawPitchRoll(Rotation);
                GlobalTempValues.AnimateThread.TempMatrix_3.SetAs_Translation(Translation);

                MatrixClass.Multiply(GlobalTempValues.AnimateThread.TempMatrix_1, GlobalTempValues.AnimateThread.TempMatrix_2,
                    GlobalTempValues.AnimateThread.TempMatrix_3, Result);
            }

            #endregion
        }
    }
