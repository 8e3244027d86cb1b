/*
 * Holds scratch vectors, matrices and colors for reuse, plus a few static flags and values shared
 * program-wide. The two static instances, AnimateThread and RenderThread, each carry their own set
 * of temporaries, so work through one instance never touches the other's scratch values.
 */
using Microsoft.Xna.Framework; 

namespace Base3DWrappers
{
    public class GlobalTempValues
    {
        public static bool GlobalLoadLock = false;
        public static int GlobalLoadLockSleepDuration = -1;
        public static object GlobalTestLockObject = new object();
        public static int GlobalTestInt = -1;
        public Vector2Class TempVector2_1 = new Vector2Class(0, 0);
        public Vector2Class TempVector2_2 = new Vector2Class(0, 0);
        public Vector2Class TempVector2_3 = new Vector2Class(0, 0);

        public Vector3Class TempVector3_1 = Vector3Class.Create(0, 0, 0);
        public Vector3Class TempVector3_2 = Vector3Class.Create(0, 0, 0);
        public Vector3Class TempVector3_3 = Vector3Class.Create(0, 0, 0);

        public MatrixClass TempMatrix_1 = MatrixClass.CreateFromZero();
        public MatrixClass TempMatrix_2 = MatrixClass.CreateFromZero();
        public MatrixClass TempMatrix_3 = MatrixClass.CreateFromZero();

        public ColorClass TempColor_1 = new ColorClass();
        public ColorClass TempColor_2 = new ColorClass();
        public ColorClass TempColor_3 = new ColorClass();

        /// <summary>
        /// Each instance builds fresh objects through its field initializers, so these two share no
        /// temporaries.
        /// </summary>
        public static GlobalTempValues AnimateThread = new GlobalTempValues();
        public static GlobalTempValues RenderThread = new GlobalTempValues();
    }
}
