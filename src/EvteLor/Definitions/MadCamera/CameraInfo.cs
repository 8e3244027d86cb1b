/*
 * Keeps one camera's position, aim and lens settings, and rebuilds every matrix derived from them
 * whenever a Set method changes them. Each Set method ends in the private Update, which recomputes
 * the side and up tangents, view, projection, view-projection, a depth-scaled variant, the inverse
 * of view-projection, and the frustum used by the visibility tests. Aim is held both as two angles
 * and as a unit direction: the angle setters rebuild the direction, and the target or direction
 * setters rebuild the angles. FinalUpdate copies the live values into the public _Temp fields
 * under UpdateLock. Reflect and ReflectEnd temporarily swap in a mirrored frustum and must be
 * called as a pair.
 */
using System;
using Base3DWrappers;
using Utilities;

namespace EvteLor.Definitions.MadCamera
{
    public class CameraInfo
    {
        /// <summary>
        /// In RotationToDirection the vertical angle is used as a rotation about Z and the
        /// horizontal angle as a rotation about Y, and DirectionToRotation writes both back from
        /// the current direction.
        /// </summary>
        private float rotation_vertical;
        private float rotation_horizantal;

        //temporary values so that elements on the cameraLink
        //can know the automated changes to the camera
        public float RotationVertical_Temp;
        public float RotationHorizantal_Temp;
        public float FOV_Temp;
        public float AspectRatio_Temp;
        public float ZNearPlane_Temp;
        public float ZFarPlane_Temp;

        //used for storing the regular frustrum when an object is reflected
        private Frustrum TempFrustrum;

        /// <summary>
        /// With position (1,1,1) and target at the origin, the constructor's Update has a distinct
        /// eye and target for the look-at. Direction stays zero until a rotation, target or
        /// direction setter runs, so an earlier SetPosition puts target on position.
        /// </summary>
        private Vector3Class position = Vector3Class.Create(1.0f, 1.0f, 1.0f);
        private float aspect_ratio = 1;
        /// <summary>
        /// Public field, so assigning it directly skips Update and the matrices keep the old angle
        /// until another setter runs; the FOV property goes through SetFOV instead.
        /// </summary>
        public float fov = 1;
        private Vector3Class target = Vector3Class.Create(0.0f, 0.0f, 0.0f);
        private Vector3Class direction = Vector3Class.Create(0.0f, 0.0f, 0.0f);

        private MatrixClass view = MatrixClass.Create();
        private MatrixClass projection = MatrixClass.Create();
        private MatrixClass view_projection = MatrixClass.Create();
        /// <summary>
        /// Same as view_projection except that the projection's M33 is first divided by
        /// z_far_plane; see Update.
        /// </summary>
        private MatrixClass view_projectionZTest = MatrixClass.Create();
        private MatrixClass inv_view_projection = MatrixClass.Create();
        /// <summary>
        /// Defaults give a near plane of 10 / 1000 = 0.01 and a far plane of 10000.
        /// </summary>
        private float z_near_plane = 10f / 1000f;
        private float z_far_plane = 10000.0f;

        private Vector3Class up_vector = Vector3Class.Create(0.0f, 1.0f, 0.0f);
        private Vector3Class tangent_vector = Vector3Class.Create(0.0f, 0.0f, 0.0f);
        private Vector3Class tangent_up_vector = Vector3Class.Create(0.0f, 0.0f, 0.0f);

        /// <summary>
        /// Public and replaced as a whole by Reflect and ReflectEnd; the visibility tests and
        /// ClipPlanes read whichever instance it holds at call time.
        /// </summary>
        public Frustrum Frustrum = new Frustrum();

        /// <summary>
        /// Set to true by every FinalUpdate and otherwise changed only through DoUpdate; this class
        /// only stores it.
        /// </summary>
        private bool update = true;

        /// <summary>
        /// Scratch matrices overwritten by Update and RotationToDirection on each call; they carry
        /// nothing from one call to the next.
        /// </summary>
        private MatrixClass TempMatrix_1 = MatrixClass.Create();
        private MatrixClass TempMatrix_2 = MatrixClass.Create();
        private MatrixClass TempMatrix_3 = MatrixClass.Create();

        /// <summary>
        /// Taken only by FinalUpdate while it copies the snapshot; the setters that recompute the
        /// live values do not take it.
        /// </summary>
        public Object UpdateLock = new Object();
        /// <summary>
        /// Within this class these, like the float _Temp fields, are written only in FinalUpdate
        /// while UpdateLock is held, so a reader holding that lock sees values from a single call.
        /// </summary>
        public Vector3Class Position_Temp = Vector3Class.Create();
        public Vector3Class Target_Temp = Vector3Class.Create();
        public Vector3Class DirectionVector_Temp = Vector3Class.Create();

        public MatrixClass View_Temp = MatrixClass.Create();
        public MatrixClass Projection_Temp = MatrixClass.Create();
        public MatrixClass ViewProjection_Temp = MatrixClass.Create();
        public MatrixClass ViewProjectionZTest_Temp = MatrixClass.Create();
        public MatrixClass InvViewProjection_Temp = MatrixClass.Create();

        public Vector3Class TangentVector_Temp = Vector3Class.Create();
        public Vector3Class TangentUpVector_Temp = Vector3Class.Create();

        /// <summary>
        /// Scratch vector used by Update, RotationToDirection, DirectionToRotation, SetTarget,
        /// SetDirectionVector and IsInFrontOfCamera; its value does not survive a call.
        /// </summary>
        private Vector3Class tempV = Vector3Class.Create();

        /// <summary>
        /// Reused by every Reflect call, which refills it from reflectionVP.
        /// </summary>
        private Frustrum Frustrum_Reflected = new Frustrum();
        private MatrixClass reflectionVP = MatrixClass.Create();

        public CameraInfo()
        {
            // Builds all derived matrices and the frustum from the field defaults, so the getters
            // return computed values before any setter runs.
            Update();
        }

        public bool DoUpdate
        {
            get
            {
                return update;
            }
            set
            {
                update = value;
            }
        }

        private void Update()
        {
            // Side tangent: the direction is flattened onto the XZ plane, normalized and given a
            // quarter turn about Y, so it stays horizontal whatever the pitch.
            tempV.SetValue(DirectionVector);
            tempV.Y = 0.0f;
            tempV.Normalize();
            TempMatrix_1.SetAs_RotationY(FloatMath.PI / 2.0f);
            tempV.TransformCoordinate(TempMatrix_1);
            tangent_vector.SetValue(tempV);

            // Up tangent: the side tangent is turned a quarter turn back about the view direction.
            // It stays perpendicular to the direction because the side tangent already was, and
            // the quarter turn makes it perpendicular to the side tangent.
            tempV.SetValue(tangent_vector);
            TempMatrix_1.SetAs_RotationAxis(DirectionVector, -FloatMath.PI / 2.0f);
            tempV.TransformCoordinate(TempMatrix_1);
            tangent_up_vector.SetValue(tempV);

            // The view uses target rather than direction. SetTarget keeps the exact point it was
            // given, while the other aim setters place target one direction length ahead of
            // position.
            view.SetAs_LookAt(position, target, up_vector);
            projection.SetAs_PerspectiveFov(fov, aspect_ratio, z_near_plane, z_far_plane);
            MatrixClass.Multiply(view, projection, view_projection);

            // Only the copy's depth term is scaled, by a factor of 1/10000 with the default far
            // plane, before it is combined with view; projection itself is left unchanged.
            TempMatrix_1.SetValue(projection);
            TempMatrix_1.M33 = TempMatrix_1.M33 / z_far_plane;
            view_projectionZTest.SetAs_Multiply(view, TempMatrix_1);
            
            // The inverse is taken from a copy in TempMatrix_1, so view_projection stays intact as
            // the source for the frustum below.
            TempMatrix_1.SetValue(view_projection);

            inv_view_projection.SetAs_Inverse(TempMatrix_1);

            // Must follow the rebuild of view_projection, because the frustum is updated from it.
            Frustrum.Update(view_projection);
        }

        /// <summary>
        /// Reads the current values through the public getters into the _Temp fields and then
        /// raises the update flag. It recomputes nothing, so the snapshot reflects the most recent
        /// setter call.
        /// </summary>
        public void FinalUpdate()
        {
            lock (UpdateLock)
            {
                RotationVertical_Temp = RotationVertical;
                RotationHorizantal_Temp = RotationHorizantal;
                FOV_Temp = FOV;
                AspectRatio_Temp = AspectRatio;
                ZNearPlane_Temp = ZNearPlane;
                ZFarPlane_Temp = ZFarPlane;

                Position_Temp.SetValue(Position);
                Target_Temp.SetValue(Target);
                DirectionVector_Temp.SetValue(DirectionVector);
                View_Temp.SetValue(View);
                Projection_Temp.SetValue(Projection);
                ViewProjection_Temp.SetValue(ViewProjection);
                ViewProjectionZTest_Temp.SetValue(ViewProjectionZTest);
                InvViewProjection_Temp.SetValue(InvViewProjection);
                TangentVector_Temp.SetValue(TangentVector);
                TangentUpVector_Temp.SetValue(TangentUpVector);
                update = true;
            }
        }

        public Vector3Class Position
        {
            get
            {
                return position;
            }
        }

        public float RotationVertical
        {
            get
            {
                return rotation_vertical;
            }
            set
            {
                SetRotationVertical(value);
            }
        }

        public float RotationHorizantal
        {
            get
            {
                return rotation_horizantal;
            }
            set
            {
                SetRotationHorizantal(value);
            }
        }

        public Vector3Class Target
        {
            get
            {
                return target;
            }
        }

        public Vector3Class UpVector
        {
            get
            {
                return up_vector;
            }
        }

        public float FOV
        {
            get
            {
                return fov;
            }
            set
            {
                SetFOV(value);
            }
        }

        public float ZFarPlane
        {
            get
            {
                return z_far_plane;
            }
            set
            {
                SetZFarPlane(value);
            }
        }

        public float ZNearPlane
        {
            get
            {
                return z_near_plane;
            }
            set
            {
                SetZNearPlane(value);
            }
        }

        public MatrixClass View
        {
            get
            {
                return view;
            }
        }

        public MatrixClass Projection
        {
            get
            {
                return projection;
            }
        }

        public MatrixClass ViewProjection
        {
            get
            {
                return view_projection;
            }
        }

        public MatrixClass ViewProjectionZTest
        {
            get
            {
                return view_projectionZTest;
            }
        }

        public MatrixClass InvViewProjection
        {
            get
            {
                return inv_view_projection;
            }
        }

        public float AspectRatio
        {
            get
            {
                return aspect_ratio;
            }
            set
            {
                SetAspectRatio(value);
            }
        }

        public void SetPosition(Vector3Class Vector)
        {
            SetPosition(Vector.X, Vector.Y, Vector.Z);
        }

        public void SetPosition(float X, float Y, float Z)
        {
            // Target is rebuilt as position plus the stored direction; for example, position
            // (5,0,0) with direction (1,0,0) gives target (6,0,0), replacing any distant target
            // set earlier by SetTarget.
            position.SetValue(X, Y, Z);
            Vector3Class.Add(position, direction, target);
            Update();
        }

        public void SetRotationVertical(float value)
        {
            rotation_vertical = value;
            RotationToDirection();
        }

        public void SetRotationHorizantal(float value)
        {
            rotation_horizantal = value;
            RotationToDirection();
        }

        /// <summary>
        /// The unit X axis is rotated by the combined Z and Y rotations, so the direction stays
        /// unit length. With both angles 0 it remains (1,0,0), and target becomes position plus
        /// (1,0,0).
        /// </summary>
        private void RotationToDirection()
        {
            tempV.SetValue(1.0f, 0.0f, 0.0f);
            TempMatrix_1.SetAs_RotationZ(rotation_vertical);
            TempMatrix_2.SetAs_RotationY(rotation_horizantal);
            MatrixClass.Multiply(TempMatrix_1, TempMatrix_2, TempMatrix_3);
            tempV.TransformCoordinate(TempMatrix_3);
            direction.SetValue(tempV);
            Vector3Class.Add(position, direction, target);

            Update();
        }

        /// <summary>
        /// Reverse of RotationToDirection: reads both angles back from the current direction, so
        /// the rotation properties agree with an aim set by target or vector.
        /// </summary>
        private void DirectionToRotation()
        {
            rotation_horizantal = Rotation.Horizantal_Rotation(direction);
            rotation_vertical = Rotation.Vertical_Rotation(direction, tempV);
            Update();
        }

        public void SetTarget(Vector3Class Vector)
        {
            SetTarget(Vector.X, Vector.Y, Vector.Z);
        }

        public void SetTarget(float X, float Y, float Z)
        {
            // Target keeps the given point while direction becomes the normalized offset from
            // position; for example, position (0,0,0) and target (0,0,4) give direction (0,0,1).
            target.SetValue(X, Y, Z);
            Vector3Class.Subtract(target, position, tempV);
            tempV.Normalize();
            direction.SetValue(tempV);
            DirectionToRotation();
        }

        public void SetDirectionVector(Vector3Class Vector)
        {
            SetDirectionVector(Vector.X, Vector.Y, Vector.Z);
        }

        public void SetDirectionVector(float X, float Y, float Z)
        {
            // The input is normalized first, so only its orientation matters: (0,0,5) and (0,0,1)
            // give the same direction and a target one unit ahead of position.
            tempV.SetValue(X, Y, Z);
            tempV.Normalize();

            direction.SetValue(tempV);

            Vector3Class.Add(position, direction, target);
            DirectionToRotation();
        }

        public void SetUpVector(Vector3Class Vector)
        {
            SetUpVector(Vector.X, Vector.Y, Vector.Z);
        }

        public void SetUpVector(float X, float Y, float Z)
        {
            // Only the look-at reads the up vector; both tangents are derived from the direction
            // alone.
            up_vector.SetValue(X, Y, Z);
            Update();
        }

        public void SetFOV(float value)
        {
            fov = value;
            Update();
        }

        public void SetAspectRatio(float value)
        {
            aspect_ratio = value;
            Update();
        }

        public void SetZNearPlane(float value)
        {
            z_near_plane = value;
            Update();
        }

        public void SetZFarPlane(float value)
        {
            z_far_plane = value;
            Update();
        }

        //just ignores things < Camera.position
        public bool IsInFrontOfCamera(Vector3Class point)
        {
            // The sign of the dot product decides. With the camera at the origin looking along
            // (1,0,0), point (-2,5,0) gives -2 and is rejected, while a point level with the
            // camera gives 0 and counts as in front. Distance and the frustum sides are not
            // checked.
            Vector3Class.Subtract(point, position, tempV);

            float f;
            Vector3Class.Dot(DirectionVector, tempV, out f);
            if (f < 0f)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// These three tests go through the current Frustrum field, so between Reflect and
        /// ReflectEnd they use the mirrored frustum.
        /// </summary>
        public bool IsVisibleByCamera(Vector3Class point)
        {
            return Frustrum.PointInside(point);
        }

        public bool IsVisibleByCamera(Vector3Class Min, Vector3Class Max)
        {
            return Frustrum.BoundingBoxInside(Min, Max);
        }

        public bool IsVisibleByCamera(Vector3Class Center, float Radius)
        {
            return Frustrum.SphereInside(Center, Radius);
        }

        public Vector3Class DirectionVector
        {
            get
            {
                return direction;
            }
        }

        public Vector3Class TangentVector
        {
            get
            {
                return tangent_vector;
            }
        }

        public Vector3Class TangentUpVector
        {
            get
            {
                return tangent_up_vector;
            }
        }

        public MatrixClass ReflectedViewProjection
        {
            get
            {
                return reflectionVP;
            }
        }

        /// <summary>
        /// Combines reflection, view and projection into reflectionVP, refreshes the reflected
        /// frustum from it and swaps it into Frustrum, saving the normal one in TempFrustrum. A
        /// second Reflect before ReflectEnd would save the reflected frustum as the one to restore.
        /// TempMatrix is caller scratch and is overwritten.
        /// </summary>
        public void Reflect(PlaneClass ReflectionPlane, MatrixClass TempMatrix)
        {
            TempMatrix.SetAs_Reflection(ReflectionPlane);
            MatrixClass.Multiply(TempMatrix, view, projection, reflectionVP);
            Frustrum_Reflected.Update(reflectionVP);
            TempFrustrum = Frustrum;
            Frustrum = Frustrum_Reflected;
        }

        /// <summary>
        /// Restores what the matching Reflect saved. TempFrustrum starts null, so calling this
        /// before any Reflect leaves Frustrum null.
        /// </summary>
        public void ReflectEnd()
        {
            Frustrum = TempFrustrum;
        }

        public CameraInfo Clone()
        {
            // The clone starts from defaults and receives the copied inputs. Its Update then
            // recomputes every derived matrix and its frustum from those inputs, and FinalUpdate
            // fills its _Temp snapshot and update flag. A pending Reflect on the source does not
            // carry over.
            CameraInfo out1 = new CameraInfo();
            out1.position.SetValue(position);
            out1.aspect_ratio = aspect_ratio;
            out1.fov = fov;
            out1.target.SetValue(target);
            out1.direction.SetValue(direction);

            out1.rotation_vertical = rotation_vertical;
            out1.rotation_horizantal = rotation_horizantal;

            out1.view.SetValue(view);
            out1.projection.SetValue(projection);
            out1.view_projection.SetValue(view_projection);
            out1.inv_view_projection.SetValue(inv_view_projection);
            out1.z_near_plane = z_near_plane;
            out1.z_far_plane = z_far_plane;

            out1.up_vector.SetValue(up_vector);
            out1.tangent_vector.SetValue(tangent_vector);
            out1.tangent_up_vector.SetValue(tangent_up_vector);

            out1.Update();
            out1.FinalUpdate();
            return out1;
        }

        /// <summary>
        /// Planes of whichever frustum is current, so they are the mirrored ones during a Reflect.
        /// </summary>
        public PlaneClass[] ClipPlanes
        {
            get
            {
                return Frustrum.ClipPlanes;
            }
        }
    }
}
