using Base3DWrappers;
using EvteLor.Definitions.MadCamera;

namespace EvteLor.Rendering.MadCamera
{
    /// <summary>
    /// The renderer's camera: the camera values of the frame being drawn, which can be
    /// reflected about a plane (water, mirrors) until the reflection is ended.
    /// </summary>
    public class Camera : CameraInterface
    {
        #region Fields

        private bool reflected = false;
        private MatrixClass TempMatrix = MatrixClass.Create();

        #endregion

        #region Constructor

        public Camera()
            : base(new CameraInfo())
        {
        }

        #endregion

        #region Reflection

        public bool Reflected
        {
            get
            {
                return this.reflected;
            }
        }

        /// <summary>
        /// Pair every call with ReflectEnd, which restores both matrices from the values CameraInfo
        /// kept. While Reflected is true the renderer swaps cull winding, because a mirror reverses
        /// triangle order.
        /// </summary>
        public void Reflect(PlaneClass ReflectPlane)
        {
            this.CameraInfo.Reflect(ReflectPlane, this.TempMatrix);
            this._ViewProjection.SetValue(this.CameraInfo.ReflectedViewProjection);
            // Recomputed from the reflected matrix so that the inverse matches it.
            this._InvViewProjection.SetAs_Inverse(this._ViewProjection);
            this.reflected = true;
        }

        public void ReflectEnd()
        {
            this.CameraInfo.ReflectEnd();
            this._ViewProjection.SetValue(this.CameraInfo.ViewProjection_Temp);
            this._InvViewProjection.SetValue(this.CameraInfo.InvViewProjection_Temp);
            this.reflected = false;
        }

        #endregion
    }
}
