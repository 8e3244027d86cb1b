/*
 * Holds six clip planes taken from a combined view-projection matrix and tests points, boxes and
 * spheres against them. Update must run whenever the matrix changes, because the tests read only
 * the stored planes. Until the first Update every plane is all zeros. Each test treats a positive
 * result from a plane as lying outside it.
 */
using System;

using Base3DWrappers;

namespace Utilities
{
    public class Frustrum
    {
        /// <summary>
        /// ClipPlanes returns this same array, so callers see every Update and any change they make
        /// alters the tests.
        /// </summary>
        private PlaneClass[] Planes = new PlaneClass[6];
        /// <summary>
        /// One scratch plane is reused for all six planes, so Update allocates nothing.
        /// </summary>
        private PlaneClass tempP = new PlaneClass();

        public PlaneClass[] ClipPlanes
        {
            get
            {
                return this.Planes;
            }
        }

        public Frustrum()
        {
            for (int i = 0; i < 6; ++i)
            {
                this.Planes[i] = new PlaneClass(0, 0, 0, 0);
            }
        }

        public void Update(MatrixClass viewProjection)
        {
            // Each plane is column 4 of the matrix plus or minus column 1, 2 or 3, negated so that
            // points inside give a non-positive result. Planes 0 and 1 use plus and minus column
            // 1, planes 2 and 3 use minus and plus column 2, and planes 4 and 5 use plus and minus
            // column 3.
            float left = -(viewProjection.M14 + viewProjection.M11);
            float up = -(viewProjection.M24 + viewProjection.M21);
            float forward = -(viewProjection.M34 + viewProjection.M31);
            float d = -(viewProjection.M44 + viewProjection.M41);
            tempP.SetValue(left, up, forward, d);
            // Each plane is normalised before it is stored, so that SphereInside can compare plane
            // results directly with a radius.
            tempP.Normalize();
            this.Planes[0].SetValue(tempP);

            left = -(viewProjection.M14 - viewProjection.M11);
            up = -(viewProjection.M24 - viewProjection.M21);
            forward = -(viewProjection.M34 - viewProjection.M31);
            d = -(viewProjection.M44 - viewProjection.M41);
            tempP.SetValue(left, up, forward, d);
            tempP.Normalize();
            this.Planes[1].SetValue(tempP);

            left = -(viewProjection.M14 - viewProjection.M12);
            up = -(viewProjection.M24 - viewProjection.M22);
            forward = -(viewProjection.M34 - viewProjection.M32);
            d = -(viewProjection.M44 - viewProjection.M42);
            tempP.SetValue(left, up, forward, d);
            tempP.Normalize();
            this.Planes[2].SetValue(tempP);

            left = -(viewProjection.M14 + viewProjection.M12);
            up = -(viewProjection.M24 + viewProjection.M22);
            forward = -(viewProjection.M34 + viewProjection.M32);
            d = -(viewProjection.M44 + viewProjection.M42);
            tempP.SetValue(left, up, forward, d);
            tempP.Normalize();
            this.Planes[3].SetValue(tempP);

            left = -(viewProjection.M14 + viewProjection.M13);
            up = -(viewProjection.M24 + viewProjection.M23);
            forward = -(viewProjection.M34 + viewProjection.M33);
            d = -(viewProjection.M44 + viewProjection.M43);
            tempP.SetValue(left, up, forward, d);
            tempP.Normalize();
            this.Planes[4].SetValue(tempP);

            left = -(viewProjection.M14 - viewProjection.M13);
            up = -(viewProjection.M24 - viewProjection.M23);
            forward = -(viewProjection.M34 - viewProjection.M33);
            d = -(viewProjection.M44 - viewProjection.M43);
            tempP.SetValue(left, up, forward, d);
            tempP.Normalize();
            this.Planes[5].SetValue(tempP);
        }

        /// <summary>
        /// A point exactly on a plane (result 0) counts as inside. A positive result for any single
        /// plane rejects the point.
        /// </summary>
        public bool PointInside(Vector3Class point)
        {
            foreach (PlaneClass clipPlane in this.Planes)
            {
                if (clipPlane.Dot(point) > 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Every one of the six planes must accept the box, and the test stops at the first plane
        /// that rejects it.
        /// </summary>
        public bool BoundingBoxInside(Vector3Class min, Vector3Class max)
        {
            for (int i = 0; i < this.Planes.Length; i++)
            {
                PlaneClass plane = this.Planes[i];
                if (!plane.BoundingBoxInside(min, max))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A sphere is rejected only when its centre lies more than Radius outside some plane.
        /// Spheres that cross a plane count as inside, and so can some spheres near the frustum's
        /// corners that touch no part of it.
        /// </summary>
        public bool SphereInside(Vector3Class Position, float Radius)
        {
            foreach (PlaneClass clipPlane in this.Planes)
            {
                if (clipPlane.Dot(Position) > Radius)
                    return false;
            }
            return true;
        }
    }
}
