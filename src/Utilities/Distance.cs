/*
 * Turns a 2D projected position into a 3D point. The point lies Dist units along the view ray,
 * measured from where the ray leaves the near plane, found by unprojecting at depths 0 and 1 with
 * the inverse view-projection matrix.
 */
using System;
using Base3DWrappers;

namespace Utilities
{
    public static class Distance
    {
        /// <summary>
        /// These are shared scratch vectors, and each call to Get3DPosition overwrites them.
        /// </summary>
        static Vector3Class posClose = Vector3Class.Create();
        static Vector3Class posFar = Vector3Class.Create();
        static Vector3Class dir = Vector3Class.Create();
        public static void Get3DPosition(Vector2Class Pos2D, float Dist, MatrixClass InvViewProj, Vector3Class Result)
        {
            posClose.SetValue(Pos2D.X, Pos2D.Y, 0f);
            posClose.TransformCoordinate(InvViewProj);

            posFar.SetValue(Pos2D.X, Pos2D.Y, 1f);
            posFar.TransformCoordinate(InvViewProj);

            dir.SetAs_Subtract(posFar, posClose);
            dir.Normalize();
            dir.SetAs_Multiply(dir, ref Dist);
            Result.SetAs_Add(posClose, dir);
        }
    }
}
