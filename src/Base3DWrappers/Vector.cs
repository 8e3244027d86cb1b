/*
 * Wraps an XNA Vector3 in a reference type and supplies the vector math the program uses, mostly
 * by forwarding to Vector3's ref/out overloads. Most operations come as a static method that
 * writes into a caller-supplied Result, paired with a SetAs_ method that passes this as Result; a
 * few others work in place on the instance. Results are written into existing objects rather than
 * returned, so callers reuse instances. Instances come only from the Create overloads, which Clone
 * also uses.
 */
using System;
using Microsoft.Xna.Framework;

namespace Base3DWrappers
{
    public class Vector3Class
    {
        /// <summary>
        /// Public so XNA calls can take it by ref; the X, Y and Z properties read and write its
        /// components.
        /// </summary>
        public Vector3 BaseVector;

        /// <summary>
        /// Private, so every instance is built through GetVector by way of Create.
        /// </summary>
        private Vector3Class()
        {
        }

        private static Vector3Class GetVector(float X, float Y, float Z)
        {
            Vector3Class newV = new Vector3Class();

            newV.X = X;
            newV.Y = Y;
            newV.Z = Z;
            return newV;
        }

        public static Vector3Class Create(float X, float Y, float Z)
        {
            return GetVector(X, Y, Z);
        }

        public static Vector3Class Create(Vector3Class Vector)
        {
            return GetVector(Vector.BaseVector.X, Vector.BaseVector.Y, Vector.BaseVector.Z);
        }

        public static Vector3Class Create()
        {
            return GetVector(0, 0, 0);
        }

        /// <summary>
        /// Uses exact float comparison: any nonzero component, however tiny, makes the vector
        /// non-empty.
        /// </summary>
        public bool IsEmpty()
        {
            return this.X == 0 && this.Y == 0 && this.Z == 0;
        }

        /// <summary>
        /// Only NaN fails; infinite components still count as valid.
        /// </summary>
        public bool IsValid()
        {
            return !float.IsNaN(X) && !float.IsNaN(Y) && !float.IsNaN(Z);
        }

        public float X
        {
            get { return BaseVector.X; }
            set { BaseVector.X = value; }
        }


        public float Y
        {
            get { return BaseVector.Y; }
            set { BaseVector.Y = value; }
        }


        public float Z
        {
            get { return BaseVector.Z; }
            set { BaseVector.Z = value; }
        }

        /// <summary>
        /// Maps 0, 1 and 2 to X, Y and Z; any other index throws in both get and set.
        /// </summary>
        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return BaseVector.X;
                    case 1: return BaseVector.Y;
                    case 2: return BaseVector.Z;
                    default: throw new Exception("Bad Vector3 index : " + index);
                }
            }
            set
            {
                switch (index)
                {
                    case 0: BaseVector.X = value; break;
                    case 1: BaseVector.Y = value; break;
                    case 2: BaseVector.Z = value; break;
                    default: throw new Exception("Bad Vector3 index : " + index);
                }
            }
        }

        public void Normalize()
        {
            BaseVector.Normalize();
        }

        /// <summary>
        /// The squared forms skip the square root but keep the same ordering as the true length, so
        /// they suit comparisons.
        /// </summary>
        public static void LengthSq(Vector3Class Vector, out float result)
        {
            result = Vector.BaseVector.LengthSquared();
        }

        public static void DistanceSq(Vector3Class VectorA, Vector3Class VectorB, out float result)
        {
            Vector3.DistanceSquared(ref VectorA.BaseVector, ref VectorB.BaseVector, out result);
        }

        /// <summary>
        /// Ignores Y and measures on the X-Z plane only: (3, 7, 4) gives 9 + 16 = 25.
        /// </summary>
        public static void XZLengthSq(Vector3Class Vector, out float result)
        {
            result = ((Vector.BaseVector.X * Vector.BaseVector.X)
                + (Vector.BaseVector.Z * Vector.BaseVector.Z));
        }

        public static void XZDistanceSq(Vector3Class VectorA, Vector3Class VectorB, out float result)
        {
            result = ((VectorA.BaseVector.X - VectorB.BaseVector.X) * (VectorA.BaseVector.X - VectorB.BaseVector.X))
                + ((VectorA.BaseVector.Z - VectorB.BaseVector.Z) * (VectorA.BaseVector.Z - VectorB.BaseVector.Z));

        }

        /// <summary>
        /// Shared by XZLength and XZDistance to take the root of their squared sums.
        /// </summary>
        private static void Sqrt(ref float val, out float result)
        {
            result = (float)Math.Sqrt(val);
        }

        public static void Length(Vector3Class Vector, out float result)
        {
            result = Vector.BaseVector.Length();
        }

        public static void Distance(Vector3Class VectorA, Vector3Class VectorB, out float result)
        {
            Vector3.Distance(ref VectorA.BaseVector, ref VectorB.BaseVector, out result);
        }

        /// <summary>
        /// Squares, then takes the root in place through result, so (3, 7, 4) gives sqrt(25) = 5.
        /// </summary>
        public static void XZLength(Vector3Class Vector, out float result)
        {
            XZLengthSq(Vector, out result);
            Sqrt(ref result, out result);
        }

        public static void XZDistance(Vector3Class VectorA, Vector3Class VectorB, out float result)
        {
            XZDistanceSq(VectorA, VectorB, out result);
            Sqrt(ref result, out result);
        }

        public void SetValue(Vector3Class Vector)
        {
            this.BaseVector.X = Vector.X;
            this.BaseVector.Y = Vector.Y;
            this.BaseVector.Z = Vector.Z;
        }

        public void SetValue(float X, float Y, float Z)
        {
            this.BaseVector.X = X;
            this.BaseVector.Y = Y;
            this.BaseVector.Z = Z;
        }

        public static void SetValue(Vector3Class Result, Vector3Class Vector)
        {
            Result.X = Vector.X;
            Result.Y = Vector.Y;
            Result.Z = Vector.Z;
        }

        public static void Multiply(Vector3Class Vector, ref float val, Vector3Class Result)
        {
            Vector3.Multiply(ref Vector.BaseVector, val, out Result.BaseVector);
        }

        /// <summary>
        /// Multiplies component by component, not as a dot or cross product: (1, 2, 3) and (4, 5,
        /// 6) give (4, 10, 18).
        /// </summary>
        public static void Multiply(Vector3Class VectorA, Vector3Class VectorB, Vector3Class Result)
        {
            Vector3.Multiply(ref VectorA.BaseVector, ref VectorB.BaseVector, out Result.BaseVector);
        }

        /// <summary>
        /// Dividing by zero follows float rules and gives infinities or NaN rather than throwing.
        /// </summary>
        public static void Divide(Vector3Class Vector, ref float val, Vector3Class Result)
        {
            Vector3.Divide(ref Vector.BaseVector, val, out Result.BaseVector);
        }

        public static void Add(Vector3Class VectorA, Vector3Class VectorB, Vector3Class Result)
        {
            Vector3.Add(ref VectorA.BaseVector, ref VectorB.BaseVector, out Result.BaseVector);
        }

        public static void Subtract(Vector3Class VectorA, Vector3Class VectorB, Vector3Class Result)
        {
            Vector3.Subtract(ref VectorA.BaseVector, ref VectorB.BaseVector, out Result.BaseVector);
        }

        public void SetAs_Add(Vector3Class VectorA, Vector3Class VectorB)
        {
            Add(VectorA, VectorB, this);
        }

        public void SetAs_Subtract(Vector3Class VectorA, Vector3Class VectorB)
        {
            Subtract(VectorA, VectorB, this);
        }

        public void SetAs_Multiply(Vector3Class Vector, ref float Value)
        {
            Multiply(Vector, ref Value, this);
        }

        public void SetAs_Multiply(Vector3Class VectorA, Vector3Class VectorB)
        {
            Multiply(VectorA, VectorB, this);
        }

        public void SetAs_Divide(Vector3Class Vector, ref float Value)
        {
            Divide(Vector, ref Value, this);
        }

        public void SetAs_Cross(Vector3Class VectorA, Vector3Class VectorB)
        {
            Cross(VectorA, VectorB, this);
        }

        /// <summary>
        /// Copies first and then normalizes Result, so Vector stays unchanged unless it is Result
        /// itself.
        /// </summary>
        public static void Normalize(Vector3Class Vector, Vector3Class Result)
        {
            Result.SetValue(Vector);
            Result.Normalize();
        }

        public static void Cross(Vector3Class Vector1, Vector3Class Vector2, Vector3Class Result)
        {
            Vector3.Cross(ref Vector1.BaseVector, ref Vector2.BaseVector, out Result.BaseVector);
        }

        public static void Dot(Vector3Class VectorA, Vector3Class VectorB, out float Result)
        {
            Vector3.Dot(ref VectorA.BaseVector, ref VectorB.BaseVector, out Result);
        }

        /// <summary>
        /// Two nulls are equal and a single null is unequal; otherwise the components must match
        /// exactly as floats.
        /// </summary>
        public static bool operator ==(Vector3Class VectorA, Vector3Class VectorB)
        {
            if (ReferenceEquals(VectorA, null) || ReferenceEquals(VectorB, null)) return ReferenceEquals(VectorA, VectorB);
            return VectorA.BaseVector == VectorB.BaseVector;
        }

        public static bool operator !=(Vector3Class VectorA, Vector3Class VectorB)
        {
            return !(VectorA == VectorB);
        }

        /// <summary>
        /// Vector3.Transform treats the point as (x, y, z, 1) without the projective divide, so w
        /// is computed from the matrix's fourth column and the result is divided by it when it is
        /// not 1. Because w is taken before Result is written, in-place calls with Result equal to
        /// Vector still work. For an affine matrix with M14 = M24 = M34 = 0 and M44 = 1, w is 1 and
        /// no division happens; a w of 0 turns the components into infinities or NaN.
        /// </summary>
        public static void TransformCoordinate(Vector3Class Vector, MatrixClass Matrix, Vector3Class Result)
        {
            //simulate Xbox's odd transform function by matching the result manually 
            float w = Matrix.M14 * Vector.X + Matrix.M24 * Vector.Y + Matrix.M34 * Vector.Z + Matrix.M44 * 1.0f;
            Vector3.Transform(ref Vector.BaseVector, ref Matrix.BaseMatrix, out Result.BaseVector);
          
            if (w != 1.0f)
            {
                Result.BaseVector.X /= w;
                Result.BaseVector.Y /= w;
                Result.BaseVector.Z /= w;
            }
        }

        /// <summary>
        /// Applies the same w divide to Vector3.TransformNormal, which uses only the upper 3x3 of
        /// the matrix and ignores translation. w still includes M44, so for an affine matrix it is
        /// 1 and the result is the plain rotated and scaled direction.
        /// </summary>
        public static void TransformNormal(Vector3Class Vector, MatrixClass Matrix, Vector3Class Result)
        {
            //simulate Xbox's odd transform function by matching the result manually 
            float w = Matrix.M14 * Vector.X + Matrix.M24 * Vector.Y + Matrix.M34 * Vector.Z + Matrix.M44 * 1.0f;
            Vector3.TransformNormal(ref Vector.BaseVector, ref Matrix.BaseMatrix, out Result.BaseVector);

            if (w != 1.0f)
            {
                Result.BaseVector.X /= w;
                Result.BaseVector.Y /= w;
                Result.BaseVector.Z /= w;
            }
        }

        /// <summary>
        /// The in-place forms pass this as both input and Result and rely on w being read before
        /// the transform overwrites the components.
        /// </summary>
        public void TransformCoordinate(MatrixClass Matrix)
        {
            TransformCoordinate(this, Matrix, this);
        }

        public void TransformNormal(MatrixClass Matrix)
        {
            TransformNormal(this, Matrix, this);
        }

        public override string ToString()
        {
            return string.Format("({0}, {1}, {2})", X, Y, Z);
        }

        public void Negate()
        {
            this.BaseVector.X = -BaseVector.X;
            this.BaseVector.Y = -BaseVector.Y;
            this.BaseVector.Z = -BaseVector.Z;
        }

        /// <summary>
        /// Returns a new, independent instance, so later changes to either one do not affect the
        /// other.
        /// </summary>
        public Vector3Class Clone()
        {
            return Vector3Class.Create(X,Y,Z);

        }

        public void SetAs_TransformCoordinate(Vector3Class Vector, MatrixClass Matrix)
        {
            TransformCoordinate(Vector, Matrix, this);
        }

        public void SetAs_TransformNormal(Vector3Class Vector, MatrixClass Matrix)
        {
            TransformNormal(Vector, Matrix, this);
        }

        /// <summary>
        /// Multiplies every component by Val in place: Scale(2) turns (1, -2, 3) into (2, -4, 6).
        /// </summary>
        public void Scale(float Val)
        {
            Vector3Class.Multiply(this, ref Val, this);
        }

        /// <summary>
        /// Max and Min work per component: (1, 5, 3) and (4, 2, 6) give a max of (4, 5, 6) and a
        /// min of (1, 2, 3).
        /// </summary>
        public static void Max(Vector3Class VectorA, Vector3Class VectorB, Vector3Class Result)
        {
            Vector3.Max(ref VectorA.BaseVector, ref VectorB.BaseVector, out Result.BaseVector);
        }

        public static void Min(Vector3Class VectorA, Vector3Class VectorB, Vector3Class Result)
        {
            Vector3.Min(ref VectorA.BaseVector, ref VectorB.BaseVector, out Result.BaseVector);
        }

        /// <summary>
        /// A val of 0 yields VectorA and 1 yields VectorB; 0.5 between (0, 0, 0) and (2, 4, 6)
        /// gives (1, 2, 3), and values outside 0..1 extrapolate.
        /// </summary>
        public static void Lerp(Vector3Class VectorA, Vector3Class VectorB, float val, Vector3Class Result)
        {
            Vector3.Lerp(ref VectorA.BaseVector, ref VectorB.BaseVector, val, out Result.BaseVector);
        }

        /// <summary>
        /// Clamps each component to its own range from Min to Max: (5, -1, 2) clamped to (0, 0,
        /// 0)..(3, 3, 3) gives (3, 0, 2).
        /// </summary>
        public static void Clamp(Vector3Class Vector, Vector3Class Min, Vector3Class Max, Vector3Class Result)
        {
            Vector3.Clamp(ref Vector.BaseVector, ref Min.BaseVector, ref Max.BaseVector, out Result.BaseVector);
        }
        public void SetAs_Max(Vector3Class VectorA, Vector3Class VectorB)
        {
            Vector3Class.Max(VectorA, VectorB, this);
        }

        public void SetAs_Min(Vector3Class VectorA, Vector3Class VectorB)
        {
            Vector3Class.Min(VectorA, VectorB, this);
        }

        public void SetAs_Lerp(Vector3Class VectorA, Vector3Class VectorB, float val)
        {
            Vector3Class.Lerp(VectorA, VectorB, val, this);
        }

        public void SetAs_Clamp(Vector3Class Vector, Vector3Class Min, Vector3Class Max)
        {
            Vector3Class.Clamp(Vector, Min, Max, this);
        }
    }
}
