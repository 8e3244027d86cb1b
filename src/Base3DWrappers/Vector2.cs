/*
 * Wraps an XNA Vector2 in a reference type with in-place arithmetic. Unlike the 3D wrapper, Add,
 * Subtract, Multiply and Divide compute each component directly on X and Y and write into a
 * caller-supplied Result. The SetAs_ methods pass this as Result, and public constructors allow
 * direct creation, including a copying one.
 */
using Microsoft.Xna.Framework;  

namespace Base3DWrappers
{
    public class Vector2Class
    {
        public Vector2 BaseVector;

        public Vector2Class(float X, float Y)
        {
            BaseVector = new Vector2(X, Y);
        }

        /// <summary>
        /// Copies the values, so the new instance does not follow later changes to Clone.
        /// </summary>
        public Vector2Class(Vector2Class Clone)
        {
            BaseVector = new Vector2(Clone.X, Clone.Y);
        }

        public Vector2Class()
        {
            BaseVector = new Vector2(0, 0);
        }

        /// <summary>
        /// Internal, so only this assembly can wrap an existing Vector2 directly.
        /// </summary>
        internal Vector2Class(Vector2 BaseVector)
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

        /// <summary>
        /// Two nulls are equal and a single null is unequal; otherwise X and Y must match exactly
        /// as floats.
        /// </summary>
        public static bool operator ==(Vector2Class value1, Vector2Class value2)
        {
            if (ReferenceEquals(value1, null) || ReferenceEquals(value2, null)) return ReferenceEquals(value1, value2);
            return value1.BaseVector == value2.BaseVector;
        }

        public static bool operator !=(Vector2Class value1, Vector2Class value2)
        {
            return !(value1 == value2);
        }

        public void SetValue(Vector2Class Vector)
        {
            this.BaseVector.X = Vector.X;
            this.BaseVector.Y = Vector.Y;
        }

        public void SetValue(float X, float Y)
        {
            this.BaseVector.X = X;
            this.BaseVector.Y = Y;
        }


        public static void SetValue(Vector2Class Result, Vector2Class Vector)
        {
            Result.X = Vector.X;
            Result.Y = Vector.Y;
        }

        /// <summary>
        /// Each component is read and written on its own, so Result may be the same object as
        /// Vector: (2, 3) times 4 gives (8, 12).
        /// </summary>
        public static void Multiply(Vector2Class Vector, ref float val, Vector2Class Result)
        {
            Result.X = Vector.X * val;
            Result.Y = Vector.Y * val;
        }


        /// <summary>
        /// A zero divisor gives infinities or NaN under float rules instead of an exception.
        /// </summary>
        public static void Divide(Vector2Class Vector, ref float val, Vector2Class Result)
        {
            Result.X = Vector.X / val;
            Result.Y = Vector.Y / val;
        }

        public static void Add(Vector2Class VectorA, Vector2Class VectorB, Vector2Class Result)
        {
            Result.X = VectorA.X + VectorB.X;
            Result.Y = VectorA.Y + VectorB.Y;
        }

        public static void Subtract(Vector2Class VectorA, Vector2Class VectorB, Vector2Class Result)
        {
            Result.X = VectorA.X - VectorB.X;
            Result.Y = VectorA.Y - VectorB.Y;
        }

        public override string ToString()
        {
            return string.Format("({0}, {1})", X, Y);
        }

        public void SetAs_Add(Vector2Class VectorA, Vector2Class VectorB)
        {
            Add(VectorA, VectorB, this);
        }

        public void SetAs_Subtract(Vector2Class VectorA, Vector2Class VectorB)
        {
            Subtract(VectorA, VectorB, this);
        }

        public void SetAs_Multiply(Vector2Class VectorA, ref float val)
        {
            Multiply(VectorA, ref val, this);
        }

        public void SetAs_Divide(Vector2Class VectorA, ref float val)
        {
            Divide(VectorA, ref val, this);
        }

        /// <summary>
        /// Uses exact comparison, so only (0, 0) counts as empty.
        /// </summary>
        public bool IsEmpty()
        {
            return X == 0 && Y == 0;
        }

        /// <summary>
        /// Returns sqrt(X*X + Y*Y), for example 5 for (3, 4).
        /// </summary>
        public static float Length(Vector2Class Vector)
        {
            return Vector.BaseVector.Length();
        }
    }
}
