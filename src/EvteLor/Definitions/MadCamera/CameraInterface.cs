/*
 * Holds a CameraInfo and exposes its state in two ways: the plain properties and the visibility
 * tests read that CameraInfo directly, while the *_Render properties return this object's own
 * vectors, matrices and floats. RenderRefresh fills those fields from the CameraInfo *_Temp
 * members while holding CameraInfo.UpdateLock, then clears the DoUpdate flag. SetCamera swaps in a
 * CameraInfo and refreshes at once, so the render fields never lag behind a newly assigned camera.
 * The constructor also builds a fixed 2D view-projection matrix that no other method changes.
 */
using Base3DWrappers;
using System.IO;
using Utilities;

namespace EvteLor.Definitions.MadCamera
{
    public class CameraInterface
    {
        /// <summary>
        /// Replaced only by SetCamera. It must not be null, since RenderRefresh locks on its
        /// UpdateLock and every live property dereferences it.
        /// </summary>
        protected CameraInfo CameraInfo;
        internal CameraInfo intCameraInfo
        {
            get { return CameraInfo;}
        }

        /// <summary>
        /// These field objects are created once and never reassigned here. RenderRefresh sets
        /// values into them, so a reference taken from a *_Render property sees each later refresh.
        /// </summary>
        public Vector3Class _Position = Vector3Class.Create();
        public Vector3Class _Target = Vector3Class.Create();
        public Vector3Class _DirectionVector = Vector3Class.Create();
        public float _RotationVertical, _RotationHorizantal, _FOV, _AspectRatio, _ZNearPlane, _ZFarPlane;

        public MatrixClass _View = MatrixClass.Create();
        public MatrixClass _Projection = MatrixClass.Create();
        public MatrixClass _ViewProjection = MatrixClass.Create();
        public MatrixClass _ViewProjectionZTest = MatrixClass.Create();
        public MatrixClass _InvViewProjection = MatrixClass.Create();

        public Vector3Class _TangentVector = Vector3Class.Create();
        public Vector3Class _TangentUpVector = Vector3Class.Create();

        /// <summary>
        /// Built once in the constructor; SetCamera and RenderRefresh leave it untouched.
        /// </summary>
        public MatrixClass ViewProj2D = MatrixClass.Create();

        public CameraInterface(CameraInfo CameraInfoStruct)
        {
            // Runs first, so the render fields already hold the camera's values when construction
            // ends.
            SetCamera(CameraInfoStruct);

            // The eye sits at (0, 0, -1), looks at the origin with +Y as up, one unit from the
            // target.
            Vector3Class cameraFloatUp = Vector3Class.Create(0, 0, -1);
            Vector3Class cameraTarget = Vector3Class.Create(0, 0, 0);
            Vector3Class cameraUpVector = Vector3Class.Create(0, 1, 0);

            MatrixClass view = MatrixClass.Create();
            view.SetAs_LookAt(cameraFloatUp, cameraTarget, cameraUpVector);

            MatrixClass projection = MatrixClass.Create();
            projection.SetAs_OrthographicOffCenter(1, -1, -1, 1, 0.1f, 100.0f);
            // View is passed before projection; matrix products do not commute, so swapping them
            // gives a different matrix.
            ViewProj2D.SetAs_Multiply(view, projection);
        }

        public void SetCamera(CameraInfo CameraInfoStruct)
        {
            // Only the reference is stored, so the live properties follow whatever later happens
            // to this CameraInfo.
            this.CameraInfo = CameraInfoStruct;
            RenderRefresh(true); 
        }
        public CameraInfo GetCamera()
        {
            return this.CameraInfo;
        }

        /// <summary>
        /// Reads and writes DoUpdate on the current CameraInfo; RenderRefresh sets it to false
        /// after each snapshot.
        /// </summary>
        public bool Update
        {
            get { return this.CameraInfo.DoUpdate; }
            set { this.CameraInfo.DoUpdate = (value); }
        }

        /// <summary>
        /// Takes the lock so that no writer holding the same lock can change the *_Temp members
        /// partway through. Returns true on every path.
        /// </summary>
        public bool RenderRefresh(bool Force)
        {
            lock (CameraInfo.UpdateLock)
            {
                _RotationVertical = CameraInfo.RotationVertical_Temp;
                _RotationHorizantal = CameraInfo.RotationHorizantal_Temp;
                _FOV = CameraInfo.FOV_Temp;
                _AspectRatio = CameraInfo.AspectRatio_Temp;
                _ZNearPlane = CameraInfo.ZNearPlane_Temp;
                _ZFarPlane = CameraInfo.ZFarPlane_Temp;
                
                _Position.SetValue(CameraInfo.Position_Temp);
                _Target.SetValue(CameraInfo.Target_Temp);
                _DirectionVector.SetValue(CameraInfo.DirectionVector_Temp);
                _View.SetValue(CameraInfo.View_Temp);
                _Projection.SetValue(CameraInfo.Projection_Temp);
                _ViewProjection.SetValue(CameraInfo.ViewProjection_Temp);
                _ViewProjectionZTest.SetValue(CameraInfo.ViewProjectionZTest_Temp);
                _InvViewProjection.SetValue(CameraInfo.InvViewProjection_Temp);
                _TangentVector.SetValue(CameraInfo.TangentVector_Temp);
                _TangentUpVector.SetValue(CameraInfo.TangentUpVector_Temp);
                // Cleared inside the lock, so the flag is reset only together with the snapshot
                // just taken.
                Update = false;
            }
            return true;
        }
        /// <summary>
        /// These return the snapshot objects themselves, not the CameraInfo values, and they change
        /// only on the next RenderRefresh.
        /// </summary>
        public Vector3Class Position_Render{  get { return _Position; } }
        public float RotationVertical_Render{ get { return _RotationVertical; } }
        public float RotationHorizantal_Render{ get { return _RotationHorizantal; } }
        public Vector3Class Target_Render	  { get { return _Target; } }
        public Vector3Class DirectionVector_Render{ get { return _DirectionVector; } } 
        public float FOV_Render	          { get { return _FOV; } }
        public float AspectRatio_Render	  { get { return _AspectRatio; } }
        public float ZNearPlane_Render	  { get { return _ZNearPlane; } }
        public float ZFarPlane_Render	  { get { return _ZFarPlane; } }
        public MatrixClass View_Render {     get { return _View; } }
        public MatrixClass Projection_Render{ get { return _Projection; } }
        public MatrixClass ViewProjection_Render	{     get{return _ViewProjection;} }
        public MatrixClass ViewProjectionZTest_Render {	   get { return _ViewProjectionZTest; } }
        public MatrixClass InvViewProjection_Render{     get{return _InvViewProjection;} }
        public Vector3Class TangentVector_Render{    get{return _TangentVector;} }
        public Vector3Class TangentUpVector_Render{  get{return _TangentUpVector;} }

        /// <summary>
        /// Read without the lock, so they can differ from the *_Render values until the next
        /// RenderRefresh.
        /// </summary>
        public Vector3Class Position { get { return (CameraInfo.Position); } }
        public float RotationVertical { get { return (CameraInfo.RotationVertical); } }
        public float RotationHorizantal { get { return (CameraInfo.RotationHorizantal); } }
        public Vector3Class Target { get { return (CameraInfo.Target); } }
        public Vector3Class DirectionVector { get { return CameraInfo.DirectionVector; } } 
        public float FOV { get { return (CameraInfo.FOV); } }
        public float AspectRatio { get { return (CameraInfo.AspectRatio); } }
        public float ZNearPlane { get { return (CameraInfo.ZNearPlane); } }
        public float ZFarPlane { get { return (CameraInfo.ZFarPlane); } }
        public MatrixClass View { get { return (CameraInfo.View); } }
        public MatrixClass Projection { get { return (CameraInfo.Projection); } }
        public MatrixClass ViewProjection { get { return CameraInfo.ViewProjection; } }
        public MatrixClass ViewProjectionZTest { get { return (CameraInfo.ViewProjectionZTest); } }
        public MatrixClass InvViewProjection { get { return (CameraInfo.InvViewProjection); } }
        public Vector3Class TangentVector { get { return (CameraInfo.TangentVector); } }
        public Vector3Class TangentUpVector { get { return (CameraInfo.TangentUpVector); } }
        /// <summary>
        /// The tests use the CameraInfo's current state, not the render snapshot.
        /// </summary>
        public bool IsInFrontOfCamera(Vector3Class Point){return (CameraInfo.IsInFrontOfCamera(Point));}
        public bool IsVisibleByCamera(Vector3Class Point){ return (CameraInfo.IsVisibleByCamera(Point));}
        public bool IsVisibleByCamera(Vector3Class BBMin, Vector3Class BBMax) { return CameraInfo.IsVisibleByCamera(BBMin, BBMax); }
        public bool IsVisibleByCamera(Vector3Class Center, float Radius) { return CameraInfo.IsVisibleByCamera(Center, Radius); }
        public CameraInfo CloneCameraInfo() { return CameraInfo.Clone(); }




    }
}
