/*
 * Draws a debug arrow from a direction vector: a cylinder shaft and a cone head, both tinted with
 * the given colour. One lazily created instance holds the effect and the two mesh IDs, so they
 * load only once. Render derives two angles from the direction and builds each mesh's world matrix
 * in static scratch and GlobalTempValues.RenderThread matrices. It then submits the shaft and then
 * the head, so overlapping calls would overwrite each other's matrices.
 */
using EvteLor.Definitions;
using Base3DWrappers;
using Utilities;
using EvteLor.Definitions.MadShaders;
using EvteLor.Definitions.MadMesh;

namespace GameObjects
{
    public class DrawableVector
    {
        /// <summary>
        /// Created on the first Render call and reused by every later call.
        /// </summary>
        static DrawableVector instance = null;
        static Vector3Class Vector = Vector3Class.Create();
        static MatrixClass tempM = MatrixClass.Create();
        private DrawableVector(RenderControllerInterface RenderController)
        {
            this.RenderController = RenderController;
            initShader();
        }

        private void initShader()
        {
            LineShader = new EvteLor.Definitions.MadShaders.ShaderInfo();
            LineShader.EffectID = RenderController.LoadEffect(EvteLor.Definitions.MadShaders.StandardShaders.DRAWPRIMITIVE);
            LineShader.Pass = (int)PrimitivePassType.Normal;
            LineShader.LightingOn = true;
            LineShader.MaterialStruct = EvteLor.Definitions.MadMaterial.MaterialClass.DefaultMaterial;

            // Render swaps MeshID between these two meshes on the one ShaderInfo.
            lineID = RenderController.LoadMesh(EvteLor.Definitions.MadMesh.MadPrimitives.CYLINDER);
            coneID = RenderController.LoadMesh(EvteLor.Definitions.MadMesh.MadPrimitives.CONE);
        }


        private ShaderInfo LineShader;
        private ColorClass vectorColor = new ColorClass(255, 255, 0, 0);
        private int coneID;
        private int lineID;
        private RenderControllerInterface RenderController;

        /// <summary>
        /// DrawVector gives only the direction. The shaft is length long, and radius sets
        /// thickness: the shaft is 3 × radius across and the head 6 × radius, so radius 0.1 scales
        /// them by 0.3 and 0.6.
        /// </summary>
        public static void Render(ColorClass vectorColor, Vector3Class BasePosition,
            Vector3Class DrawVector, float length, float radius, RenderControllerInterface RenderController,
            bool UseZ)
        {
            Vector.SetValue(DrawVector);
            if (instance == null)
            {
                instance = new DrawableVector(RenderController);
            }
            // The depth mode is stored on the shared shader before the length check, so it is set
            // even when nothing is drawn.
            if (UseZ)
            {
                instance.LineShader.ZBuffer = ZBuffer.NORMAL;
            }
            else
            {
                instance.LineShader.ZBuffer = ZBuffer.NORMAL_ALWAYS_WRITE;
            }
            float lensq = 0;
            Vector3Class.LengthSq(Vector, out lensq);
            // Under 0.01 squared means shorter than 0.1, which draws nothing; for example (0.05,
            // 0.05, 0) has squared length 0.005.
            if (lensq < 0.01f)
            {
                return;
            }
            instance.LineShader.MaterialStruct.Ambient.SetValue(vectorColor);
            instance.LineShader.MaterialStruct.Diffuse.SetValue(vectorColor);
            float VerticalAngle = -Rotation.Vertical_Rotation(Vector, GlobalTempValues.RenderThread.TempVector3_1);
            float HorizontalAngle = Rotation.Horizantal_Rotation(Vector);
            //part 1
            GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Translation(0.0f, 0.0f, 0.5f);
            // Shaft: shift by 0.5 along Z, scale to length along Z, then rotate about X. The next
            // product adds the Y rotation (plus a quarter turn) and the move to BasePosition.
            GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Scaling(3.0f * radius, 3.0f * radius, length);
            GlobalTempValues.RenderThread.TempMatrix_3.SetAs_RotationX(VerticalAngle);

            tempM.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1, GlobalTempValues.RenderThread.TempMatrix_2, GlobalTempValues.RenderThread.TempMatrix_3);

            GlobalTempValues.RenderThread.TempMatrix_1.SetAs_RotationY(HorizontalAngle + FloatMath.PI / 2);
            GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Translation(BasePosition);

            tempM.SetAs_Multiply(tempM, GlobalTempValues.RenderThread.TempMatrix_1, GlobalTempValues.RenderThread.TempMatrix_2);
            instance.LineShader.MeshID = instance.lineID;
            instance.RenderController.Render(instance.LineShader, tempM);

            //part 2

            instance.LineShader.MeshID = instance.coneID;

            GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Translation(0.0f, 0.0f, -0.5f);
            // The negative Z scale flips the cone along its axis. The length shift puts the head
            // at the shaft's far end before it takes the same X rotation, Y rotation and
            // BasePosition move as the shaft.
            GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Scaling(6.0f * radius, 6.0f * radius, -6.0f * radius);
            GlobalTempValues.RenderThread.TempMatrix_3.SetAs_Translation(0.0f, 0.0f, length);

            tempM.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1, GlobalTempValues.RenderThread.TempMatrix_2, GlobalTempValues.RenderThread.TempMatrix_3);

            GlobalTempValues.RenderThread.TempMatrix_1.SetAs_RotationX(VerticalAngle);
            GlobalTempValues.RenderThread.TempMatrix_2.SetAs_RotationY(HorizontalAngle + FloatMath.PI / 2);
            GlobalTempValues.RenderThread.TempMatrix_3.SetAs_Translation(BasePosition);

            tempM.SetAs_Multiply(tempM, GlobalTempValues.RenderThread.TempMatrix_1, GlobalTempValues.RenderThread.TempMatrix_2, GlobalTempValues.RenderThread.TempMatrix_3);
            RenderController.Render(instance.LineShader, tempM);
        }
    }
}
