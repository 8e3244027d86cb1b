/*
 * Moves a point so that it sits under a 2D cursor at the same projected depth. The point is
 * projected with the world-view-projection matrix, its projected X and Y are swapped for the
 * cursor's, and it is then unprojected through the inverse matrix.
 */
using Base3DWrappers;

namespace Utilities
{
    public static class Cursor
    {
        public static void MoveRelativeToCursor(Vector3Class object_position, Vector2Class cursor_position, MatrixClass WorldViewProjection, Vector3Class Result)
        {
            Result.SetValue(object_position);
            Result.TransformCoordinate(WorldViewProjection);
            Result.X = cursor_position.X;
            Result.Y = cursor_position.Y;

            // The inverse is built in the shared AnimateThread temp matrix, so WorldViewProjection
            // is left unchanged and any value held in that temp matrix is overwritten.
            GlobalTempValues.AnimateThread.TempMatrix_1.SetValue(WorldViewProjection);        
            GlobalTempValues.AnimateThread.TempMatrix_1.Invert();

            Result.TransformCoordinate(GlobalTempValues.AnimateThread.TempMatrix_1);
        }
    }
}
