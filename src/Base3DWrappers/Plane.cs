/*
 * Wraps an XNA Plane and adds plane math over Vector3Class points: evaluating the plane equation
 * at a point, projecting a point onto the plane, and testing an axis-aligned box against it. The
 * struct lives in BasePlane, while Normal holds a separate Vector3Class copy of its normal. Every
 * constructor and mutating method writes BasePlane first and then calls UpdateNormal, so the two
 * agree after each call.
 */
using System;
using Microsoft.Xna.Framework;  

namespace Base3DWrappers
{
    public class PlaneClass
    {
        /// <summary>
        /// Public struct field, so callers can pass it by ref to XNA; writing it directly leaves
        /// Normal stale until a method here next calls UpdateNormal.
        /// </summary>
        public Plane BasePlane;

        public Vector3Class Normal = Vector3Class.Create(0, 0, 0);

        /// <summary>
        /// Holds the scaled normal between the two steps of ClosestPoint.
        /// </summary>
        private Vector3Class tempV = Vector3Class.Create();


        public PlaneClass()
        {
            BasePlane = new Plane();
            UpdateNormal();
        }

        public PlaneClass(float A, float B, float C, float D)
        {
            BasePlane = new Plane(A,B,C,D);
            UpdateNormal();
        }


        public PlaneClass(Vector3Class Normal, float D)
        {
            BasePlane = new Plane(Normal.X, Normal.Y, Normal.Z, D);
            UpdateNormal();
        }

        internal PlaneClass(Plane BasePlane)
        {
            this.BasePlane = BasePlane;
            UpdateNormal();
        }


        /// <summary>
        /// Copies component by component into the existing Normal object, so references to Normal
        /// held elsewhere see the new values.
        /// </summary>
        private void UpdateNormal()
        {
            Normal.X = BasePlane.Normal.X;
            Normal.Y = BasePlane.Normal.Y;
            Normal.Z = BasePlane.Normal.Z;
        }

        public float A
        {
            get { return BasePlane.Normal.X; }
        }

        public float B 
        {
            get { return BasePlane.Normal.Y; }
        }


        public float C
        {
            get { return BasePlane.Normal.Z; }
        }


        public float D
        {
            get { return BasePlane.D; }
        }

        /// <summary>
        /// Evaluates A*x + B*y + C*z + D, which is the true signed distance only when the normal
        /// has unit length. For plane (0, 1, 0, -2) and point (5, 5, 0) it gives 5 - 2 = 3,
        /// positive on the side the normal points to.
        /// </summary>
        public float PointDistance(Vector3Class Point)
        {
            return (this.A * Point.X) + (this.B * Point.Y) + (this.C * Point.Z) + (this.D);
        }

        /// <summary>
        /// Scales Normal by the signed value and subtracts the result from Position. With plane (0,
        /// 1, 0, -2) and point (5, 5, 0) that is (5, 5, 0) - 3*(0, 1, 0) = (5, 2, 0). The result
        /// lies on the plane only when the normal is unit length.
        /// </summary>
        public void ClosestPoint(Vector3Class Position, Vector3Class Result)
        {
            float val = PointDistance(Position);
            Vector3Class.Multiply(this.Normal, ref val, tempV);
            Vector3Class.Subtract(Position, tempV, Result);
        }

        public float Dot(Vector3Class Vector)
        {
            return A * Vector.X + B * Vector.Y + C * Vector.Z + D;
        }

        public void Normalize()
        {
             BasePlane.Normalize();
             UpdateNormal();
        }

        public void Transform(MatrixClass Matrix)
        {
   	        Plane.Transform(ref BasePlane,ref Matrix.BaseMatrix,out BasePlane);
            UpdateNormal();
        }

        /// <summary>
        /// D is the negated dot product of normal and point, so the point satisfies the plane
        /// equation: normal (0, 1, 0) through (0, 2, 0) gives D = -2.
        /// </summary>
        public void SetFromPointNormal(Vector3Class Point, Vector3Class Normal)
        {
            BasePlane.Normal.X = Normal.X;
            BasePlane.Normal.Y = Normal.Y;
            BasePlane.Normal.Z = Normal.Z;

            Vector3Class.Dot(Normal, Point, out BasePlane.D);
            BasePlane.D = -BasePlane.D;
            UpdateNormal();
        }

        /// <summary>
        /// Negating all four coefficients keeps the same plane but swaps which side gives positive
        /// values.
        /// </summary>
        public void Invert()
        {
            BasePlane.Normal.X = -BasePlane.Normal.X;
            BasePlane.Normal.Y = -BasePlane.Normal.Y;
            BasePlane.Normal.Z = -BasePlane.Normal.Z;
            BasePlane.D = -BasePlane.D;
            UpdateNormal();
        }


        public void SetValue(float A, float B, float C, float D)
        {
            BasePlane.Normal.X = A;
            BasePlane.Normal.Y = B;
            BasePlane.Normal.Z = C;
            BasePlane.D = D;
            UpdateNormal();
        }

        public void SetValue(PlaneClass ClipPlane)
        {
            BasePlane.Normal.X = ClipPlane.BasePlane.Normal.X;
            BasePlane.Normal.Y = ClipPlane.BasePlane.Normal.Y;
            BasePlane.Normal.Z = ClipPlane.BasePlane.Normal.Z;
            BasePlane.D = ClipPlane.BasePlane.D;
            UpdateNormal();
        }

        public void SetValue(Vector3Class Vector, ref float Val)
        {
            BasePlane.Normal.X = Vector.BaseVector.X;
            BasePlane.Normal.Y = Vector.BaseVector.Y;
            BasePlane.Normal.Z = Vector.BaseVector.Z;
            BasePlane.D = Val;
            UpdateNormal();
        }

        /// <summary>
        /// Picks the box corner with the smallest plane value by taking min on each axis where the
        /// normal component is positive and max otherwise, zero included. It returns false only
        /// when even that corner is on the positive side, which means the whole box is. For plane x
        /// = 5, that is (1, 0, 0, -5), and a box from (6, 0, 0) to (8, 1, 1), the corner is (6, 1,
        /// 1) with value 1, so the result is false.
        /// </summary>
        public bool BoundingBoxInside(Vector3Class min, Vector3Class max)
        {
            float x = 0f, y = 0f, z = 0f;

            if (BasePlane.Normal.X > 0)
            {

                if (BasePlane.Normal.Y > 0)
                {
                    if (BasePlane.Normal.Z > 0)
                    {
                        x = min.X; y = min.Y; z = min.Z;
                    }
                    else
                    {
                        x = min.X; y = min.Y; z = max.Z;
                    }
                }
                else
                {
                    if (BasePlane.Normal.Z > 0)
                    {
                        x = min.X; y = max.Y; z = min.Z;
                    }
                    else
                    {
                        x = min.X; y = max.Y; z = max.Z;
                    }
                }
            }
            else
            {
                if (BasePlane.Normal.Y > 0)
                {
                    if (BasePlane.Normal.Z > 0)
                    {
                        x = max.X; y = min.Y; z = min.Z;
                    }
                    else
                    {
                        x = max.X; y = min.Y; z = max.Z;
                    }
                }
                else
                {
                    if (BasePlane.Normal.Z > 0)
                    {
                        x = max.X; y = max.Y; z = min.Z;
                    }
                    else
                    {
                        x = max.X; y = max.Y; z = max.Z;
                    }
                }
            }
            
            if ((A * x + B * y + C * z + D) > 0.0f)
            {
                return false;
            }

            return true;
        }
    }
}
