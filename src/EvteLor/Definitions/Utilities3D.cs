/*
 * Computes billboard rotations that turn an object toward the camera, and tests whether a cursor
 * hits a box or a sphere. The hit tests return the squared camera distance so callers can keep the
 * nearest hit. Rotations come from the yaw and pitch of the camera-to-object offset. Picking
 * transforms geometry by the camera's view-projection and compares the resulting X and Y with the
 * cursor, so the cursor must be given in that space. The Render_ methods use render-thread
 * scratch, the picking methods use animate-thread scratch and static corners, and Billboard uses
 * only scratch passed in by the caller.
 */
using System;
using Base3DWrappers;
using Utilities;
using EvteLor.Definitions.MadCamera;

namespace EvteLor.Definitions
{
    public static class Utilities3D
    {
        public static void Render_Billboard(CameraInterface Camera, Vector3Class Position, MatrixClass Result)
        {
            // Yaw is offset by a quarter turn and pitch is reflected as 2π minus the angle; the X
            // rotation is then combined with the Y rotation into Result.
            Vector3Class.Subtract(Position, Camera.Position, GlobalTempValues.RenderThread.TempVector3_1);
            float a = FloatMath.PI / 2 + Rotation.Horizantal_Rotation(GlobalTempValues.RenderThread.TempVector3_1);
            float b = FloatMath.PI * 2 - Rotation.Vertical_Rotation(GlobalTempValues.RenderThread.TempVector3_1, GlobalTempValues.RenderThread.TempVector3_2);

            GlobalTempValues.RenderThread.TempMatrix_1.SetAs_RotationX(b);
            GlobalTempValues.RenderThread.TempMatrix_2.SetAs_RotationY(a);
            MatrixClass.Multiply(GlobalTempValues.RenderThread.TempMatrix_1, GlobalTempValues.RenderThread.TempMatrix_2, Result);
        }

        /// <summary>
        /// Same rotation as Render_Billboard, but every scratch value comes from the caller, so the
        /// render thread's shared values are untouched.
        /// </summary>
        public static void Billboard(CameraInterface Camera, Vector3Class Position, MatrixClass Result, MatrixClass tempM1, MatrixClass tempM2, Vector3Class tempV1)
        {
            tempV1.SetAs_Subtract(Position, Camera.Position);
            float a = FloatMath.PI / 2 + Rotation.Horizantal_Rotation(tempV1);
            float b = FloatMath.PI * 2 - Rotation.Vertical_Rotation(tempV1, tempV1);

            tempM1.SetAs_RotationX(b);
            tempM2.SetAs_RotationY(a);
            MatrixClass.Multiply(tempM1, tempM2, Result);
        }

        /// <summary>
        /// Yaw only, so the object turns to face the camera but stays upright whatever the camera's
        /// height.
        /// </summary>
        public static void Render_BillboardLevel(CameraInterface Camera, Vector3Class Position, MatrixClass Result)
        {
            Vector3Class.Subtract(Position, Camera.Position, GlobalTempValues.RenderThread.TempVector3_1);
            float a = FloatMath.PI / 2 + Rotation.Horizantal_Rotation(GlobalTempValues.RenderThread.TempVector3_1);
            Result.SetAs_RotationY(a);
        }

        public static float CursorSelectionCheck(MatrixClass World, Vector2Class cursor, CameraInterface camera)
        {
            // float.MaxValue doubles as the miss result; any smaller return is the squared
            // distance to the nearest face that was hit.
            float MinDistSq = float.MaxValue;

            Vector3Class center = GlobalTempValues.AnimateThread.TempVector3_1;
            center.SetValue(0.0f, 0.0f, 0.0f);
            center.TransformCoordinate(World);

            // Only World's transformed origin is tested, so a box whose centre is behind the
            // camera is rejected even if part of it is in front.
            if (!camera.intCameraInfo.IsInFrontOfCamera(center)) { return MinDistSq; }

            // Tests the six faces of a unit cube centred on the origin, in this order: z = -0.5, z
            // = +0.5, x = +0.5, x = -0.5, y = +0.5, y = -0.5. The corners are rewritten before
            // each face because the check transforms them in place.
            scale.SetValue(1.0f, 1.0f, 1.0f);
            corners[0].SetValue(-scale.X / 2.0f, scale.Y / 2.0f, -scale.Z / 2.0f);
            corners[1].SetValue(scale.X / 2.0f, scale.Y / 2.0f, -scale.Z / 2.0f);
            corners[2].SetValue(scale.X / 2.0f, -scale.Y / 2.0f, -scale.Z / 2.0f);
            corners[3].SetValue(-scale.X / 2.0f, -scale.Y / 2.0f, -scale.Z / 2.0f);

            float DistSq = SquareCursorSelectionCheck(World, cursor, camera, corners);
            if (DistSq < MinDistSq)
            {
                MinDistSq = DistSq;
            }

            corners[0].SetValue(-scale.X / 2.0f, scale.Y / 2.0f, scale.Z / 2.0f);
            corners[1].SetValue(scale.X / 2.0f, scale.Y / 2.0f, scale.Z / 2.0f);
            corners[2].SetValue(scale.X / 2.0f, -scale.Y / 2.0f, scale.Z / 2.0f);
            corners[3].SetValue(-scale.X / 2.0f, -scale.Y / 2.0f, scale.Z / 2.0f);

            DistSq = SquareCursorSelectionCheck(World, cursor, camera, corners);
            if (DistSq < MinDistSq)
            {
                MinDistSq = DistSq;
            }

            corners[0].SetValue(scale.X / 2.0f, -scale.Y / 2.0f, scale.Z / 2.0f);
            corners[1].SetValue(scale.X / 2.0f, scale.Y / 2.0f, scale.Z / 2.0f);
            corners[2].SetValue(scale.X / 2.0f, scale.Y / 2.0f, -scale.Z / 2.0f);
            corners[3].SetValue(scale.X / 2.0f, -scale.Y / 2.0f, -scale.Z / 2.0f);

            DistSq = SquareCursorSelectionCheck(World, cursor, camera, corners);
            if (DistSq < MinDistSq)
            {
                MinDistSq = DistSq;
            }

            corners[0].SetValue(-scale.X / 2.0f, -scale.Y / 2.0f, scale.Z / 2.0f);
            corners[1].SetValue(-scale.X / 2.0f, scale.Y / 2.0f, scale.Z / 2.0f);
            corners[2].SetValue(-scale.X / 2.0f, scale.Y / 2.0f, -scale.Z / 2.0f);
            corners[3].SetValue(-scale.X / 2.0f, -scale.Y / 2.0f, -scale.Z / 2.0f);

            DistSq = SquareCursorSelectionCheck(World, cursor, camera, corners);
            if (DistSq < MinDistSq)
            {
                MinDistSq = DistSq;
            }

            corners[0].SetValue(-scale.X / 2.0f, scale.Y / 2.0f, scale.Z / 2.0f);
            corners[1].SetValue(scale.X / 2.0f, scale.Y / 2.0f, scale.Z / 2.0f);
            corners[2].SetValue(scale.X / 2.0f, scale.Y / 2.0f, -scale.Z / 2.0f);
            corners[3].SetValue(-scale.X / 2.0f, scale.Y / 2.0f, -scale.Z / 2.0f);

            DistSq = SquareCursorSelectionCheck(World, cursor, camera, corners);
            if (DistSq < MinDistSq)
            {
                MinDistSq = DistSq;
            }

            corners[0].SetValue(-scale.X / 2.0f, -scale.Y / 2.0f, scale.Z / 2.0f);
            corners[1].SetValue(scale.X / 2.0f, -scale.Y / 2.0f, scale.Z / 2.0f);
            corners[2].SetValue(scale.X / 2.0f, -scale.Y / 2.0f, -scale.Z / 2.0f);
            corners[3].SetValue(-scale.X / 2.0f, -scale.Y / 2.0f, -scale.Z / 2.0f);

            DistSq = SquareCursorSelectionCheck(World, cursor, camera, corners);
            if (DistSq < MinDistSq)
            {
                MinDistSq = DistSq;
            }

            return MinDistSq;
        }

        /// <summary>
        /// Static storage shared by every call, refilled face by face in CursorSelectionCheck.
        /// </summary>
        private static Vector3Class[] corners = new Vector3Class[4] { Vector3Class.Create(0.0f, 0.0f, 0.0f), Vector3Class.Create(0.0f, 0.0f, 0.0f), Vector3Class.Create(0.0f, 0.0f, 0.0f), Vector3Class.Create(0.0f, 0.0f, 0.0f) };
        private static Vector3Class scale = Vector3Class.Create(0.0f, 0.0f, 0.0f);

        /// <summary>
        /// Returns the squared camera distance to the face centre when the cursor lies in the
        /// projected quad, split into triangles 0-1-2 and 2-3-0; otherwise returns float.MaxValue.
        /// </summary>
        private static float SquareCursorSelectionCheck(MatrixClass World, Vector2Class cursor, CameraInterface camera, Vector3Class[] corners)
        {
            // The centre is the average of the untransformed corners, for example (0,0,-0.5) for
            // the first face, and World then places it. This reuses the caller's centre vector,
            // which is no longer needed at this point.
            Vector3Class Centre = GlobalTempValues.AnimateThread.TempVector3_1;
            Vector3Class.Add(corners[0], corners[1], Centre);
            Vector3Class.Add(Centre, corners[2], Centre);
            Vector3Class.Add(Centre, corners[3], Centre);
            float dMul = 0.25f;
            Vector3Class.Multiply(Centre, ref dMul, Centre);
            Centre.TransformCoordinate(World);

            // World and ViewProjection are combined so the corners go from model space to
            // projected space in one transform.
            MatrixClass.Multiply(World, camera.ViewProjection, GlobalTempValues.AnimateThread.TempMatrix_1);

            corners[0].TransformCoordinate(GlobalTempValues.AnimateThread.TempMatrix_1);
            corners[1].TransformCoordinate(GlobalTempValues.AnimateThread.TempMatrix_1);
            corners[2].TransformCoordinate(GlobalTempValues.AnimateThread.TempMatrix_1);
            corners[3].TransformCoordinate(GlobalTempValues.AnimateThread.TempMatrix_1);

            // Only X and Y feed the hit test; depth matters only for the returned distance.
            GlobalTempValues.AnimateThread.TempVector2_1.SetValue(corners[0].X, corners[0].Y);
            GlobalTempValues.AnimateThread.TempVector2_2.SetValue(corners[1].X, corners[1].Y);
            GlobalTempValues.AnimateThread.TempVector2_3.SetValue(corners[2].X, corners[2].Y);
            if (Intersection.IsInTriangle(cursor.X, cursor.Y, GlobalTempValues.AnimateThread.TempVector2_1, GlobalTempValues.AnimateThread.TempVector2_2, GlobalTempValues.AnimateThread.TempVector2_3))
            {
                Vector3Class.DistanceSq(Centre, camera.Position, out dMul);
                return dMul;
            }

            GlobalTempValues.AnimateThread.TempVector2_1.SetValue(corners[2].X, corners[2].Y);
            GlobalTempValues.AnimateThread.TempVector2_2.SetValue(corners[3].X, corners[3].Y);
            GlobalTempValues.AnimateThread.TempVector2_3.SetValue(corners[0].X, corners[0].Y);
            if (Intersection.IsInTriangle(cursor.X, cursor.Y, GlobalTempValues.AnimateThread.TempVector2_1, GlobalTempValues.AnimateThread.TempVector2_2, GlobalTempValues.AnimateThread.TempVector2_3))
            {
                Vector3Class.DistanceSq(Centre, camera.Position, out dMul);
                return dMul;
            }
            return float.MaxValue;
        }

        /// <summary>
        /// Treats the sphere as a camera-facing square of half-width Radius. If the cursor is
        /// strictly inside its projected extents, the result is the squared distance to the near
        /// point, Position minus Radius along the view direction; otherwise it is float.MaxValue.
        /// With Radius 0 the extents are zero, so nothing is hit.
        /// </summary>
        public static float CursorSelectionCheck(Vector3Class Position, float Radius, Vector2Class Cursor, CameraInterface Camera)
        {
            // Rejects the sphere only when even its far point, Position plus Radius along the view
            // direction, lies behind the camera.
            Vector3Class.Multiply(Camera.DirectionVector, ref Radius, GlobalTempValues.AnimateThread.TempVector3_1);
            Vector3Class.Add(GlobalTempValues.AnimateThread.TempVector3_1, Position, GlobalTempValues.AnimateThread.TempVector3_1);
            if (!Camera.intCameraInfo.IsInFrontOfCamera(GlobalTempValues.AnimateThread.TempVector3_1))
            {
                return float.MaxValue;
            }

            Vector3Class Center;
            Vector3Class Right;
            Vector3Class Top;

            // Center reuses TempVector3_1, overwriting the far point once it has been tested.
            Center = GlobalTempValues.AnimateThread.TempVector3_1;
            Center.SetValue(Position);

            Right = GlobalTempValues.AnimateThread.TempVector3_2;
            Vector3Class.Multiply(Camera.TangentVector, ref Radius, Right);
            Vector3Class.Add(Right, Position, Right);

            // The side tangent turned a quarter turn about the view direction; its sign is
            // irrelevant because only absolute differences are used below.
            Top = GlobalTempValues.AnimateThread.TempVector3_3;
            Top.SetValue(Camera.TangentVector);
            GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_RotationAxis(Camera.DirectionVector, FloatMath.PI / 2.0f);
            Top.TransformCoordinate(GlobalTempValues.AnimateThread.TempMatrix_1);
            Vector3Class.Multiply(Top, ref Radius, Top);
            Vector3Class.Add(Top, Position, Top);

            Right.TransformCoordinate(Camera.ViewProjection);
            Top.TransformCoordinate(Camera.ViewProjection);
            Center.TransformCoordinate(Camera.ViewProjection);

            // Projected half-extents of the square along screen X and Y.
            float VsX = System.Math.Abs(Center.X - Right.X);
            float VsY = System.Math.Abs(Center.Y - Top.Y);

            if (System.Math.Abs(Cursor.X - Center.X) < VsX && System.Math.Abs(Cursor.Y - Center.Y) < VsY)
            {
                // For example, a camera at the origin looking along (0,0,1) with Position (0,0,10)
                // and Radius 1 gives the near point (0,0,9) and a result of 81.
                Vector3Class.Multiply(Camera.DirectionVector, ref Radius, GlobalTempValues.AnimateThread.TempVector3_1);
                Vector3Class.Subtract(Position, GlobalTempValues.AnimateThread.TempVector3_1, GlobalTempValues.AnimateThread.TempVector3_1);
                Vector3Class.DistanceSq(Camera.Position, GlobalTempValues.AnimateThread.TempVector3_1, out VsX);
                return VsX;
            }

            return float.MaxValue;
        }
    }
}
