/*
 * Wraps an XNA Vector4 in a reference type so its components can be changed in place and the
 * vector transformed by a MatrixClass; equality compares all four components.
 */
using Microsoft.Xna.Framework;  

namespace Base3DWrappers
{
    public class Vector4Class
    {
        public Vector4 BaseVector;

        /// <summary>
        /// A default Vector4 is all zeros, W included.
        /// </summary>
        public Vector4Class()
        {
            BaseVector = new Vector4();
        }

        public Vector4Class(float X, float Y, float Z,float W)
        {
            BaseVector = new Vector4(X, Y, Z, W);
        }


        /// <summary>
        /// Internal, so only this assembly can wrap an existing Vector4.
        /// </summary>
        internal Vector4Class(Vector4 BaseVector)
        {
            this.BaseVector = BaseVector;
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

        public float W
        {
            get { return BaseVector.W; }
            set { BaseVector.W = value; }
        }

        /// <summary>
        /// Two nulls are equal and a single null is unequal; otherwise all four components must
        /// match exactly as floats.
        /// </summary>
        public static bool operator ==(Vector4Class VectorA, Vector4Class VectorB)
        {
            if (ReferenceEquals(VectorA, null) || ReferenceEquals(VectorB, null)) return ReferenceEquals(VectorA, VectorB);
            return VectorA.BaseVector == VectorB.BaseVector;
        }

        public static bool operator !=(Vector4Class VectorA, Vector4Class VectorB)
        {
            return !(VectorA == VectorB);
        }


        public override string ToString()
        {
            return string.Format("({0}, {1}, {2}, {3})", X, Y, Z, W);
        }

        public void SetValue(float X, float Y, float Z, float W)
        {
            BaseVector.X = X;
            BaseVector.Y = Y;
            BaseVector.Z = Z;
            BaseVector.W = W;
        }

        /// <summary>
        /// Multiplies the full four-component vector, W included, by the matrix and stores the
        /// result back in BaseVector. Translation applies when W is 1 and does not when W is 0.
        /// </summary>
        public void Transform(MatrixClass transformMatrix)
        {
            Vector4.Transform(ref BaseVector, ref transformMatrix.BaseMatrix, out BaseVector);
        }
    }
}
