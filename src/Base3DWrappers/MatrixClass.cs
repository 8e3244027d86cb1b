/*
 * Wraps an XNA Matrix in a mutable reference type that is built only through static Create
 * factories, so results can be written into existing instances instead of being returned. The
 * arithmetic operations are static methods that take their inputs plus a Result object and write
 * into Result.BaseMatrix through XNA's ref/out overloads. Each SetAs_ method either calls one of
 * them with this as the destination or fills the matrix directly, and in every case it overwrites
 * all 16 elements. Elements can be reached through named row-column properties or through a
 * column-major integer indexer, which getAxisVector uses to read rows. The comparison helpers (==,
 * Diff, IsIdentity, IsZero, IsValid) inspect the elements without changing them.
 */
using System;
using Microsoft.Xna.Framework;

namespace Base3DWrappers
{
    public class MatrixClass
    {
        /// <summary>
        /// Kept as a public field rather than a property because the XNA calls below pass it by ref
        /// or out, which C# allows only for variables.
        /// </summary>
        public Matrix BaseMatrix;

        /// <summary>
        /// Private so that instances come only from the Create factories; a new instance's
        /// BaseMatrix is the struct default, all zeros, not the identity.
        /// </summary>
        private MatrixClass()
        {            
        }

        /// <summary>
        /// Returns an all-zero matrix, with the same contents as CreateFromZero; use
        /// CreateFromIdentity to start from the identity.
        /// </summary>
        public static MatrixClass Create()
        {
            MatrixClass matrixC = new MatrixClass();
            return matrixC;
        }

        /// <summary>
        /// Copies the given matrix's values, so later changes to either instance do not affect the
        /// other.
        /// </summary>
        public static MatrixClass Create(MatrixClass Matrix)
        {
            MatrixClass matrixC = new MatrixClass();
            matrixC.SetValue(Matrix);
            return matrixC;
        }

        public static MatrixClass CreateFromIdentity()
        {
            MatrixClass matrixC= new MatrixClass();
            // Sets the identity explicitly, because the private constructor leaves the all-zero
            // default.
            matrixC.SetAs_Identity();
            return matrixC;
        }

        public static MatrixClass CreateFromZero()
        {
            MatrixClass matrixC = new MatrixClass();
            matrixC.SetAs_Empty();
            return matrixC;
        }

        /// <summary>
        /// The integer factors convert implicitly to float and go to the float SetAs_Scaling
        /// overload; e.g. (2, 3, 1) puts 2, 3 and 1 on M11, M22 and M33, with M44 at 1.
        /// </summary>
        public static MatrixClass CreateAsScaling(int X, int Y, int Z)
        {
            MatrixClass matrixC = new MatrixClass();
            matrixC.SetAs_Scaling(X, Y, Z);
            return matrixC;
        }

        #region Matrix Elements
        /// <summary>
        /// Value at row 1 column 1 of the matrix.
        /// </summary>
        public float M11 { get { return this.BaseMatrix.M11; } set { this.BaseMatrix.M11 = value; } }
        /// <summary>
        /// Value at row 1 column 2 of the matrix.
        /// </summary>
        public float M12 { get { return this.BaseMatrix.M12; } set { this.BaseMatrix.M12 = value; } }
        /// <summary>
        /// Value at row 1 column 3 of the matrix.
        /// </summary>
        public float M13 { get { return this.BaseMatrix.M13; } set { this.BaseMatrix.M13 = value; } }
        /// <summary>
        /// Value at row 1 column 4 of the matrix.
        /// </summary>
        public float M14 { get { return this.BaseMatrix.M14; } set { this.BaseMatrix.M14 = value; } }
        /// <summary>
        /// Value at row 2 column 1 of the matrix.
        /// </summary>
        public float M21 { get { return this.BaseMatrix.M21; } set { this.BaseMatrix.M21 = value; } }
        /// <summary>
        /// Value at row 2 column 2 of the matrix.
        /// </summary>
        public float M22 { get { return this.BaseMatrix.M22; } set { this.BaseMatrix.M22 = value; } }
        /// <summary>
        /// Value at row 2 column 3 of the matrix.
        /// </summary>
        public float M23 { get { return this.BaseMatrix.M23; } set { this.BaseMatrix.M23 = value; } }
        /// <summary>
        /// Value at row 2 column 4 of the matrix.
        /// </summary>
        public float M24 { get { return this.BaseMatrix.M24; } set { this.BaseMatrix.M24 = value; } }
        /// <summary>
        /// Value at row 3 column 1 of the matrix.
        /// </summary>
        public float M31 { get { return this.BaseMatrix.M31; } set { this.BaseMatrix.M31 = value; } }
        /// <summary>
        /// Value at row 3 column 2 of the matrix.
        /// </summary>
        public float M32 { get { return this.BaseMatrix.M32; } set { this.BaseMatrix.M32 = value; } }
        /// <summary>
        /// Value at row 3 column 3 of the matrix.
        /// </summary>
        public float M33 { get { return this.BaseMatrix.M33; } set { this.BaseMatrix.M33 = value; } }
        /// <summary>
        /// Value at row 3 column 4 of the matrix.
        /// </summary>
        public float M34 { get { return this.BaseMatrix.M34; } set { this.BaseMatrix.M34 = value; } }
        /// <summary>
        /// Value at row 4 column 1 of the matrix.
        /// </summary>
        public float M41 { get { return this.BaseMatrix.M41; } set { this.BaseMatrix.M41 = value; } }
        /// <summary>
        /// Value at row 4 column 2 of the matrix.
        /// </summary>
        public float M42 { get { return this.BaseMatrix.M42; } set { this.BaseMatrix.M42 = value; } }
        /// <summary>
        /// Value at row 4 column 3 of the matrix.
        /// </summary>
        public float M43 { get { return this.BaseMatrix.M43; } set { this.BaseMatrix.M43 = value; } }
        /// <summary>
        /// Value at row 4 column 4 of the matrix.
        /// </summary>
        public float M44 { get { return this.BaseMatrix.M44; } set { this.BaseMatrix.M44 = value; } }
        /// <summary>
        /// Column-major index: index = 4 × (column − 1) + (row − 1). Positions 0–3 walk column 1
        /// (M11, M21, M31, M41), and e.g. index 6 is row 3, column 2, which is M32. Any index
        /// outside 0–15 throws a plain Exception, on both get and set.
        /// </summary>
        public float this[int index]
        { 
            get { 
                switch (index)
                {
                    case 0: return M11;
                    case 1: return M21;
                    case 2: return M31;
                    case 3: return M41;
                    case 4: return M12;
                    case 5: return M22;
                    case 6: return M32;
                    case 7: return M42;
                    case 8: return M13;
                    case 9: return M23;
                    case 10: return M33;
                    case 11: return M43;
                    case 12: return M14;
                    case 13: return M24;
                    case 14: return M34;
                    case 15: return M44;
                    default : throw new Exception();
                }
            } 
            set {
                switch (index)
                {
                    case 0: M11 = value; break;
                    case 1: M21 = value; break;
                    case 2: M31 = value; break;
                    case 3: M41 = value; break;
                    case 4: M12 = value; break;
                    case 5: M22 = value; break;
                    case 6: M32 = value; break;
                    case 7: M42 = value; break;
                    case 8: M13 = value; break;
                    case 9: M23 = value; break;
                    case 10: M33 = value; break;
                    case 11: M43 = value; break;
                    case 12: M14 = value; break;
                    case 13: M24 = value; break;
                    case 14: M34 = value; break;
                    case 15: M44 = value; break;
                    default : throw new Exception();
                } }
        }



        #endregion



        #region Matrix functions

        /// <summary>
        /// Evaluates the absolute difference between 2 matrices
        /// </summary>        
        public static float Diff(MatrixClass m1, MatrixClass m2)
        {
            // Sums the absolute element-wise differences; e.g. an identity compared with a copy
            // whose M41 is 2 gives 2. Zero means every element matches, and a NaN in either matrix
            // makes the result NaN.
            float ret = Math.Abs(m1.M11 - m2.M11);
            ret += Math.Abs(m1.M12 - m2.M12);
            ret += Math.Abs(m1.M13 - m2.M13);
            ret += Math.Abs(m1.M14 - m2.M14);
            ret += Math.Abs(m1.M21 - m2.M21);
            ret += Math.Abs(m1.M22 - m2.M22);
            ret += Math.Abs(m1.M23 - m2.M23);
            ret += Math.Abs(m1.M24 - m2.M24);
            ret += Math.Abs(m1.M31 - m2.M31);
            ret += Math.Abs(m1.M32 - m2.M32);
            ret += Math.Abs(m1.M33 - m2.M33);
            ret += Math.Abs(m1.M34 - m2.M34);
            ret += Math.Abs(m1.M41 - m2.M41);
            ret += Math.Abs(m1.M42 - m2.M42);
            ret += Math.Abs(m1.M43 - m2.M43);
            ret += Math.Abs(m1.M44 - m2.M44);
            return ret;
        }


        /// <summary>
        /// Removes the translation portion of the matrix
        /// </summary>
        public void RemoveTranslation()
        {
            // Row 4's first three elements hold the translation in XNA's layout; M44 and the upper
            // 3×3 rotation and scale part are left as they are.
            BaseMatrix.M41 = 0;
            BaseMatrix.M42 = 0;
            BaseMatrix.M43 = 0;
        }


        #endregion

        #region Creation methods

        /// <summary>
        /// Builds a matrix that rotates around the x-axis.
        /// </summary>
        /// <param name="radians">Radians to rotate around the x-axis.</param>
        public void SetAs_RotationX(float radians)
        {
            // Replaces every element, so any earlier translation or scale is lost; combine
            // matrices with SetAs_Multiply to keep them.
            Matrix.CreateRotationX(radians, out BaseMatrix);
        }

        /// <summary>
        /// Builds a matrix that rotates around the y-axis.
        /// </summary>
        /// <param name="radians">Radians to rotate around the y-axis.</param>
        public void SetAs_RotationY(float radians)
        {
            Matrix.CreateRotationY(radians, out BaseMatrix);
        }

        /// <summary>
        /// Builds a matrix that rotates around the z-axis.
        /// </summary>
        /// <param name="radians">Radians to rotate around the z-axis.</param>
        public void SetAs_RotationZ(float radians)
        {
            Matrix.CreateRotationZ(radians, out BaseMatrix);
        }

        public void SetAs_RotationYawPitchRoll(Vector3Class Rotation)
        {
            // Maps the vector's Y to yaw, X to pitch and Z to roll; e.g. (0.1, 0.2, 0.3) becomes
            // yaw 0.2, pitch 0.1, roll 0.3.
            SetAs_RotationYawPitchRoll(Rotation.Y, Rotation.X, Rotation.Z);
        }

        public void SetAs_RotationYawPitchRoll(float yaw, float pitch, float roll)
        {
            // Arguments go straight to XNA in yaw, pitch, roll order; the Vector3Class overload
            // above reorders its components into this order.
            Matrix.CreateFromYawPitchRoll(yaw, pitch, roll, out BaseMatrix);
        }

        public void SetAs_RotationAxis(Vector3Class Axis, float radians)
        {
            // The axis is used as given; this method does not normalize it.
            Matrix.CreateFromAxisAngle(ref Axis.BaseVector, radians, out BaseMatrix);
        }


        public void SetAs_Translation(Vector3Class Translation)
        {
            // Replaces all 16 elements, so the result is a pure translation and any rotation or
            // scale held before is discarded.
            Matrix.CreateTranslation(ref Translation.BaseVector, out BaseMatrix);
        }

        public void SetAs_Translation(float X, float Y, float Z)
        {
            Matrix.CreateTranslation(X, Y, Z, out BaseMatrix);
        }


        public void SetAs_Scaling(Vector3Class Scaling)
        {
            Matrix.CreateScale(ref Scaling.BaseVector, out BaseMatrix);
        }


        public void SetAs_Scaling(float X, float Y, float Z)
        {
            Matrix.CreateScale(X, Y, Z, out BaseMatrix);
        }

        public void SetAs_Scaling(float Scaling)
        {
            Matrix.CreateScale(Scaling, Scaling, Scaling, out BaseMatrix);
        }

        public void SetValue(MatrixClass Matrix)
        {
            // Copies element by element through the M properties, which gives the same result as
            // assigning BaseMatrix; because Matrix is a struct, the two instances stay independent
            // afterwards.
            M11 = Matrix.M11;
            M12 = Matrix.M12;
            M13 = Matrix.M13;
            M14 = Matrix.M14;
            M21 = Matrix.M21;
            M22 = Matrix.M22;
            M23 = Matrix.M23;
            M24 = Matrix.M24;
            M31 = Matrix.M31;
            M32 = Matrix.M32;
            M33 = Matrix.M33;
            M34 = Matrix.M34;
            M41 = Matrix.M41;
            M42 = Matrix.M42;
            M43 = Matrix.M43;
            M44 = Matrix.M44;
        }

        public void SetAs_LookAt(Vector3Class Position, Vector3Class Target, Vector3Class UpVector)
        {
            // Replaces BaseMatrix with the view matrix built from the eye position, the target and
            // the up vector.
            Matrix.CreateLookAt(ref Position.BaseVector, ref Target.BaseVector, ref UpVector.BaseVector, out BaseMatrix);
        }

        public void SetAs_PerspectiveFov(float FieldOfView, float AspectRatio, float Z_NearPlane, float Z_FarPlane)
        {
            // FieldOfView is in radians, as XNA's CreatePerspectiveFieldOfView expects.
            Matrix.CreatePerspectiveFieldOfView(FieldOfView, AspectRatio, Z_NearPlane, Z_FarPlane, out BaseMatrix);
        }

        public void SetAs_OrthographicOffCenter(float left, float right, float bottom, float top, float Z_NearPlane, float Z_FarPlane)
        {
            Matrix.CreateOrthographicOffCenter(left, right, bottom, top, Z_NearPlane, Z_FarPlane, out BaseMatrix);
        }


        #endregion

        #region Transpose,Invert


        public void Transpose()
        {
            // Passes the same field as both the ref input and the out result, so the matrix is
            // transposed in place.
            Matrix.Transpose(ref BaseMatrix, out BaseMatrix);
        }

        public static void Invert(MatrixClass Matrix, MatrixClass Result)
        {
            // Writes the inverse of Matrix into Result; Invert() calls this with the same object
            // as both arguments.
            Microsoft.Xna.Framework.Matrix.Invert(ref Matrix.BaseMatrix, out Result.BaseMatrix); 
        }

        public void Invert()
        {
            // Uses this as both source and destination, replacing the matrix with its inverse.
            Invert(this, this);
        }


        #endregion

        #region Equality functions

        public static bool operator ==(MatrixClass value1, MatrixClass value2)
        {
            // Two nulls compare equal and a single null unequal; otherwise XNA's element-wise
            // equality decides, using exact float comparison with no tolerance (Diff gives an
            // approximate measure).
            if (ReferenceEquals(value1, null) || ReferenceEquals(value2, null)) return ReferenceEquals(value1, value2);
            return (value1.BaseMatrix == value2.BaseMatrix);
        }

        public static bool operator !=(MatrixClass value1, MatrixClass value2)
        {
            return !(value1 == value2);
        }

        #endregion

        #region IsValid function

        public bool IsValid()
        {

            // Only NaN is rejected; infinite elements, e.g. after dividing by zero, still count as
            // valid.
            return (!float.IsNaN(M11) &&
                !float.IsNaN(M12) &&
                !float.IsNaN(M13) &&
                !float.IsNaN(M14) &&
                !float.IsNaN(M21) &&
                !float.IsNaN(M22) &&
                !float.IsNaN(M23) &&
                !float.IsNaN(M24) &&
                !float.IsNaN(M31) &&
                !float.IsNaN(M32) &&
                !float.IsNaN(M33) &&
                !float.IsNaN(M34) &&
                !float.IsNaN(M41) &&
                !float.IsNaN(M42) &&
                !float.IsNaN(M43) &&
                !float.IsNaN(M44));
        }


        #endregion

        #region Addition,subtraction,multiplication, sqrt


        public static void Multiply(MatrixClass MatrixA, MatrixClass MatrixB, MatrixClass Result)
        {
            // Computes MatrixA × MatrixB; under XNA's row-vector convention the transform of
            // MatrixA is applied first.
            Matrix.Multiply(ref MatrixA.BaseMatrix, ref MatrixB.BaseMatrix, out Result.BaseMatrix);
        }

        public static void Multiply(MatrixClass MatrixA, MatrixClass MatrixB, MatrixClass MatrixC, MatrixClass Result)
        {
            Matrix ResM1;
            // A × B goes into the local ResM1 and then ResM1 × C goes into Result, so
            // Result.BaseMatrix is written only by the last call.
            Matrix.Multiply(ref MatrixA.BaseMatrix,ref MatrixB.BaseMatrix,out ResM1);
            Matrix.Multiply(ref ResM1, ref MatrixC.BaseMatrix, out Result.BaseMatrix);
        }

        public static void Multiply(MatrixClass MatrixA, MatrixClass MatrixB, MatrixClass MatrixC, MatrixClass MatrixD, MatrixClass Result)
        {
            Matrix ResM1;
            Matrix.Multiply(ref MatrixA.BaseMatrix, ref MatrixB.BaseMatrix, out ResM1);
            // Reuses ResM1 as both the ref input and the out result of the second product, before
            // the final product with MatrixD is written to Result.
            Matrix.Multiply(ref ResM1, ref MatrixC.BaseMatrix, out ResM1);
            Matrix.Multiply(ref ResM1, ref MatrixD.BaseMatrix, out Result.BaseMatrix);
        }


        public void GetTranslation(Vector3Class Result)
        {
            // Divides by M44 to undo the homogeneous scale; e.g. M41 = 4 and M44 = 2 give X = 2.
            // If M44 is 0, float division yields infinities or NaN instead of throwing.
            Result.SetValue(BaseMatrix.M41 / BaseMatrix.M44,
                                      BaseMatrix.M42 / BaseMatrix.M44,
                                      BaseMatrix.M43 / BaseMatrix.M44);
        }

        #endregion

        #region Identity,Empty functions

        public bool IsIdentity
        {
            get
            {
                // Exact comparisons with no tolerance, stopping at the first mismatch; a NaN
                // element passes its != test and so makes the result false, while −0 still counts
                // as 0.
                if (BaseMatrix.M11 != 1)
                    return false;
                if (BaseMatrix.M12 != 0)
                    return false;
                if (BaseMatrix.M13 != 0)
                    return false;
                if (BaseMatrix.M14 != 0)
                    return false;

                if (BaseMatrix.M21 != 0)
                    return false;
                if (BaseMatrix.M22 != 1)
                    return false;
                if (BaseMatrix.M23 != 0)
                    return false;
                if (BaseMatrix.M24 != 0)
                    return false;

                if (BaseMatrix.M31 != 0)
                    return false;
                if (BaseMatrix.M32 != 0)
                    return false;
                if (BaseMatrix.M33 != 1)
                    return false;
                if (BaseMatrix.M34 != 0)
                    return false;

                if (BaseMatrix.M41 != 0)
                    return false;
                if (BaseMatrix.M42 != 0)
                    return false;
                if (BaseMatrix.M43 != 0)
                    return false;
                if (BaseMatrix.M44 != 1)
                    return false;

                return true;
            }
        }

        public bool IsZero
        {
            get
            {
                // Uses the same exact checks as IsIdentity, but against 0 everywhere; a fresh
                // Create() instance reads true.
                if (BaseMatrix.M11 != 0)
                    return false;
                if (BaseMatrix.M12 != 0)
                    return false;
                if (BaseMatrix.M13 != 0)
                    return false;
                if (BaseMatrix.M14 != 0)
                    return false;

                if (BaseMatrix.M21 != 0)
                    return false;
                if (BaseMatrix.M22 != 0)
                    return false;
                if (BaseMatrix.M23 != 0)
                    return false;
                if (BaseMatrix.M24 != 0)
                    return false;

                if (BaseMatrix.M31 != 0)
                    return false;
                if (BaseMatrix.M32 != 0)
                    return false;
                if (BaseMatrix.M33 != 0)
                    return false;
                if (BaseMatrix.M34 != 0)
                    return false;

                if (BaseMatrix.M41 != 0)
                    return false;
                if (BaseMatrix.M42 != 0)
                    return false;
                if (BaseMatrix.M43 != 0)
                    return false;
                if (BaseMatrix.M44 != 0)
                    return false;

                return true;
            }
        }

        public void SetAs_Identity()
        {
            // Writes every element explicitly, overwriting whatever was stored, including any
            // translation.
            BaseMatrix.M11 = 1;
            BaseMatrix.M12 = 0;
            BaseMatrix.M13 = 0;
            BaseMatrix.M14 = 0;

            BaseMatrix.M21 = 0;
            BaseMatrix.M22 = 1;
            BaseMatrix.M23 = 0;
            BaseMatrix.M24 = 0;

            BaseMatrix.M31 = 0;
            BaseMatrix.M32 = 0;
            BaseMatrix.M33 = 1;
            BaseMatrix.M34 = 0;

            BaseMatrix.M41 = 0;
            BaseMatrix.M42 = 0;
            BaseMatrix.M43 = 0;
            BaseMatrix.M44 = 1;
        }

        public void SetAs_Empty()
        {
            // Sets every element to 0, the same contents as a fresh Create() instance.
            BaseMatrix.M11 = 0;
            BaseMatrix.M12 = 0;
            BaseMatrix.M13 = 0;
            BaseMatrix.M14 = 0;

            BaseMatrix.M21 = 0;
            BaseMatrix.M22 = 0;
            BaseMatrix.M23 = 0;
            BaseMatrix.M24 = 0;

            BaseMatrix.M31 = 0;
            BaseMatrix.M32 = 0;
            BaseMatrix.M33 = 0;
            BaseMatrix.M34 = 0;

            BaseMatrix.M41 = 0;
            BaseMatrix.M42 = 0;
            BaseMatrix.M43 = 0;
            BaseMatrix.M44 = 0;
        }

        #endregion

        #region Creation functions

        public void SetAs_Reflection(PlaneClass ReflectionPlane)
        {
            // Builds the reflection from ReflectionPlane.BasePlane, passed by ref, and replaces
            // all previous elements.
            Matrix.CreateReflection(ref ReflectionPlane.BasePlane, out BaseMatrix);
        }

        public void SetAs_Inverse(MatrixClass Matrix)
        {
            Invert(Matrix, this);
        }

        public void SetAs_Multiply(MatrixClass MatrixA, MatrixClass MatrixB)
        {
            // Stores MatrixA × MatrixB in this instance, in that order; matrix products are not
            // commutative, so swapping the arguments generally gives a different result.
            Multiply(MatrixA, MatrixB, this);            
        }

        public void SetAs_Multiply(MatrixClass MatrixA, MatrixClass MatrixB, MatrixClass MatrixC)
        {
            Multiply(MatrixA, MatrixB, MatrixC, this);
        }

        public void SetAs_Multiply(MatrixClass MatrixA, MatrixClass MatrixB, MatrixClass MatrixC, MatrixClass MatrixD)
        {
            // Stores the product of all four matrices in this instance, multiplied left to right
            // as A, B, C, D.
            Multiply(MatrixA, MatrixB, MatrixC, MatrixD, this);
        }



        #endregion

        #region Private functions

        private static float Length(float X, float Y, float Z)
        {
            // Euclidean length of (X, Y, Z); e.g. (3, 4, 0) gives 5.
            return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        #endregion

        #region Base matrix functions

        /// <summary>
        /// Performs the equivalent of the   MatrixA + MatrixB
        /// </summary>
        public static void Add(MatrixClass MatrixA, MatrixClass MatrixB, MatrixClass Result)
        {
            Matrix.Add(ref MatrixA.BaseMatrix, ref MatrixB.BaseMatrix, out Result.BaseMatrix); 
        }


        /// <summary>
        /// Performs the equivalent of the  MatrixA - MatrixB
        /// </summary>
        public static void Subtract(MatrixClass MatrixA, MatrixClass MatrixB, MatrixClass Result)
        {
            Matrix.Subtract(ref MatrixA.BaseMatrix, ref MatrixB.BaseMatrix, out Result.BaseMatrix);
        }

       
        /// <summary>
        /// Performs the equivalent of the  Matrix * val
        /// </summary>
        public static void Multiply(MatrixClass Matrix, float val, MatrixClass Result)
        {
            // Multiplies each of the 16 elements by val; e.g. val 2 doubles every element,
            // including M44.
            Microsoft.Xna.Framework.Matrix.Multiply(ref Matrix.BaseMatrix,val, out Result.BaseMatrix);
        }


        /// <summary>
        /// Performs the equivalent of the  Matrix * (1/ val)
        /// </summary>
        public static void Divide(MatrixClass Matrix, float val, MatrixClass Result)
        {
            // Float arithmetic, so a zero val gives infinite or NaN elements rather than an
            // exception.
            Microsoft.Xna.Framework.Matrix.Divide(ref Matrix.BaseMatrix, val, out Result.BaseMatrix);
        }

        /// <summary>
        /// Linearly interpolates between MatrixA and MatrixB by val
        /// </summary>
        public static void Lerp(MatrixClass MatrixA, MatrixClass MatrixB, float val, MatrixClass Result)
        {
            // Element-wise A + (B − A) × val with no clamping: val 0 gives A and val 1 gives B,
            // e.g. M11 values 2 and 4 at 0.5 give 3, and values outside 0–1 extrapolate.
            Matrix.Lerp(ref MatrixA.BaseMatrix, ref MatrixB.BaseMatrix, val, out Result.BaseMatrix);
        }

        public void SetAs_Lerp(MatrixClass MatrixA, MatrixClass MatrixB, float val)
        {
            Lerp(MatrixA, MatrixB, val, this);
        }

        public void SetAs_Add(MatrixClass MatrixA, MatrixClass MatrixB)
        {
            Add(MatrixA, MatrixB, this);
        }

        public void SetAs_Subtract(MatrixClass MatrixA, MatrixClass MatrixB)
        {
            Subtract(MatrixA, MatrixB, this);
        }

        public void SetAs_Multiply(MatrixClass Matrix, float val)
        {
            Multiply(Matrix, val, this);
        }

        public void SetAs_Divide(MatrixClass Matrix, float val)
        {
            Divide(Matrix, val, this);
        }

        #endregion
        
        #region Matrix specific functions

        public void getAxisVector(int Axis, Vector3Class Result)
        {
            // Reads indexer positions Axis, Axis+4 and Axis+8, which in the column-major layout
            // are the first three elements of row Axis+1; e.g. Axis 0 gives (M11, M12, M13) and
            // Axis 3 gives the translation (M41, M42, M43). An Axis below 0 or above 7 makes the
            // indexer throw.
            Result.SetValue(this[Axis], this[Axis + 4], this[Axis + 8]);
        }

        #endregion
    }


}
