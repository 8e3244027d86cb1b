/*
 * Radian angle helpers for headings on the XZ plane and for 3D rotations. Most results are
 * normalized to [0, 2π). Angle and GetXZFacingVector both use the mirrored 2π − angle convention,
 * so a facing vector built for a heading reads back as that heading through Horizantal_Rotation.
 * Several methods write into the GlobalTempValues.AnimateThread temp vectors, so each call
 * overwrites what those vectors held.
 */
using System;
using Base3DWrappers;

namespace Utilities
{
    public static class Rotation
    {
        /// <summary>
        /// Adds or subtracts 2π one step at a time until the angle is in [0, 2π). For example, -π/2
        /// becomes 3π/2, and 7 becomes about 0.717.
        /// </summary>
        public static float NormalizeAngle(float angle)
        {
            while (angle >= 2 * FloatMath.PI)
            {
                angle -= 2 * FloatMath.PI;
            }
            while (angle < 0)
            {
                angle += 2 * FloatMath.PI;
            }
            return angle;
        }

        /// <summary>
        /// Returns the smaller gap between the two angles, in [0, π], whichever order they are
        /// passed in. For example, 0.1 and 6.2 give about 0.183.
        /// </summary>
        public static float DifferenceOfAngles(float angle_a, float angle_b)
        {
            float res = NormalizeAngle(angle_a - angle_b);
            if (res > FloatMath.PI)
                res = 2 * FloatMath.PI - res;
            return res;
        }

        public static float UpdateRotation(float timeStepInSeconds,
            float radians_per_second, float current_rotation, float final_rotation)
        {
            float angle_step = timeStepInSeconds * radians_per_second;
            float difference = NormalizeAngle(final_rotation - current_rotation);

            // Snaps straight to the target when the remaining turn in either direction is within
            // one step. For example, with current 0, final 6.0 and step 0.5, 2π − 6.0 ≈ 0.283 is
            // less than 0.5, so the method returns 6.0.
            if ((difference < angle_step) || (2 * FloatMath.PI - difference < angle_step))
                return NormalizeAngle(final_rotation);

            // Turns whichever way is shorter, and a difference above π means going negative. For
            // example, with current 0, final 3.0 and step 0.5, the result is 0.5.
            if (difference > FloatMath.PI)
                current_rotation -= angle_step;
            else
                current_rotation += angle_step;

            return NormalizeAngle(current_rotation);
        }

        private static float GetLeftHandedAngle(float angle)
        {
            return 2 * FloatMath.PI - angle;
        }

        /// <summary>
        /// Because of the mirroring, the result is (r·cos a, 0, −r·sin a). For a = π/4,
        /// Horizantal_Rotation of this vector gives π/4 back.
        /// </summary>
        public static void GetXZFacingVector(float angle, float radius, Vector3Class Result)
        {
            angle = GetLeftHandedAngle(angle);
            Result.SetValue(
                radius * FloatMath.Cos(angle),
                0,
                radius * FloatMath.Sin(angle)
            );
        }

        public static float Horizantal_Rotation(Vector3Class vector)
        {
            return Angle(vector.X, vector.Z);
        }

        public static float Angle(Vector2Class vector)
        {
            return Angle(vector.X, vector.Y);
        }

        public static float Angle(float X, float Y)
        {
            float angle;
            float finder = 0.001f;
            // Takes the atan of Y/X and corrects it by quadrant, with a 0.001 dead zone around
            // both axes. When both components are inside the dead zone, 0 is returned directly and
            // not mirrored. For example, (1,1) gives π/4, mirrored to 7π/4, and (1,0) gives 0,
            // mirrored to 2π.
            if (X > finder && Y >= 0)
                angle = FloatMath.Atan(Y / X);
            else if (X > finder)
                angle = FloatMath.Atan(Y / X) + 2 * FloatMath.PI;
            else if (X < -finder)
                angle = FloatMath.Atan(Y / X) + FloatMath.PI;
            else if (Y > finder)
                angle = FloatMath.PI / 2;
            else if (Y < -finder)
                angle = 3 * FloatMath.PI / 2;
            else
                return 0;
            return GetLeftHandedAngle(angle);
        }


        /// <summary>
        /// The asin of the normalized Y gives a pitch in [−π/2, π/2], and normalizing moves
        /// negative values up. For example, pointing straight down gives 3π/2. The caller's tempV
        /// is overwritten.
        /// </summary>
        public static float Vertical_Rotation(Vector3Class vector, Vector3Class tempV)
        {
            tempV.SetValue(vector);
            tempV.Normalize();
            float angle = FloatMath.Asin(tempV.Y);
            return NormalizeAngle(angle);
        }

        public static float XZ_AngleBetweenVectors(Vector3Class vector1, Vector3Class vector2)
        {
            GlobalTempValues.AnimateThread.TempVector3_1.SetValue(vector1);
            GlobalTempValues.AnimateThread.TempVector3_2.SetValue(vector2);
            GlobalTempValues.AnimateThread.TempVector3_1.Y = 0;
            GlobalTempValues.AnimateThread.TempVector3_2.Y = 0;
            GlobalTempValues.AnimateThread.TempVector3_1.Normalize();
            GlobalTempValues.AnimateThread.TempVector3_2.Normalize();
            float angle = 0;
            Vector3Class.Dot(GlobalTempValues.AnimateThread.TempVector3_1, GlobalTempValues.AnimateThread.TempVector3_2, out angle);
            // A dot product of unit vectors can drift just past ±1 from rounding, and Acos would
            // then return NaN. Clamping keeps the result in [0, π].
            angle = Math.Max(-1f, Math.Min(1f, angle));
            return FloatMath.Acos(angle);
        }

        public static float AngleBetweenVectors(Vector3Class vector1, Vector3Class vector2)
        {
            GlobalTempValues.AnimateThread.TempVector3_1.SetValue(vector1);
            GlobalTempValues.AnimateThread.TempVector3_2.SetValue(vector2);
            GlobalTempValues.AnimateThread.TempVector3_1.Normalize();
            GlobalTempValues.AnimateThread.TempVector3_2.Normalize();
            float angle = 0;
            Vector3Class.Dot(GlobalTempValues.AnimateThread.TempVector3_1, GlobalTempValues.AnimateThread.TempVector3_2, out angle);
            angle = Math.Max(-1f, Math.Min(1f, angle));
            return FloatMath.Acos(angle);
        }

        /// <summary>
        /// Pitch goes in X as the asin of −M32, clamped into the range Asin accepts. When the
        /// cosine of pitch is above 0.26, yaw (Y) and roll (Z) come from atan2 of the matrix
        /// entries. Otherwise yaw is fixed at 0 and roll is read from M21 and M11 alone.
        /// </summary>
        public static void DecomposeYawPitchRoll(MatrixClass Matrix, Vector3Class Result)
        {
            Result.SetValue(0, 0, 0);
            Result.X = FloatMath.Asin(-Math.Min(1, Math.Max(-1, Matrix.M32)));

            float delta = 0.26f;
            if (FloatMath.Cos(Result.X) > delta)
            {
                Result.Z = FloatMath.Atan2(Matrix.M12, Matrix.M22);
                Result.Y = FloatMath.Atan2(Matrix.M31, Matrix.M33);
            }
            else
            {
                Result.Z = FloatMath.Atan2(-Matrix.M21, Matrix.M11);
                Result.Y = 0;
            }
        }

        public static void GetYawPitchRollMatrix(Vector3Class RotVector, MatrixClass Result)
        {
            // The Y, X, Z components are passed as yaw, pitch and roll, the same layout
            // DecomposeYawPitchRoll writes.
            Result.SetAs_RotationYawPitchRoll(RotVector.Y, RotVector.X, RotVector.Z);
        }

        /// <summary>
        /// Does the same calculation as DifferenceOfAngles and returns a value in [0, π].
        /// </summary>
        public static float FindMinimumDifference(float Rotation1, float Rotation2)
        {
            float res = NormalizeAngle(Rotation1 - Rotation2);
            if (res > FloatMath.PI)
                res = 2f * FloatMath.PI - res;
            return res;
        }

        /// <summary>
        /// Projects Vector onto the direction of Constraint. For example, Vector (3,4,0) with
        /// Constraint (2,0,0) gives the unit vector (1,0,0) and a dot product of 3, so the result
        /// is (3,0,0).
        /// </summary>
        public static void GetVectorPortion(Vector3Class Vector, Vector3Class Constraint, Vector3Class Result)
        {
            GlobalTempValues.AnimateThread.TempVector3_1.SetValue(Constraint);
            GlobalTempValues.AnimateThread.TempVector3_1.Normalize();
            float Dot = 0;
            Vector3Class.Dot(Vector, GlobalTempValues.AnimateThread.TempVector3_1, out Dot);
            Result.X = Dot * GlobalTempValues.AnimateThread.TempVector3_1.X;
            Result.Y = Dot * GlobalTempValues.AnimateThread.TempVector3_1.Y;
            Result.Z = Dot * GlobalTempValues.AnimateThread.TempVector3_1.Z;
        }

        public static void XZAlignVector(Vector3Class Vector, Vector3Class XZConstraint, Vector3Class Result)
        {
            // A constraint with no XZ direction cannot be normalized, so only the vertical
            // component is kept.
            if (Math.Abs(XZConstraint.X) < float.Epsilon && Math.Abs(XZConstraint.Z) < float.Epsilon)
            {
                Result.SetValue(0, Vector.Y, 0);
                return;
            }

            GlobalTempValues.AnimateThread.TempVector3_1.SetValue(XZConstraint);
            GlobalTempValues.AnimateThread.TempVector3_1.Y = 0;
            GlobalTempValues.AnimateThread.TempVector3_1.Normalize();

            GlobalTempValues.AnimateThread.TempVector3_2.SetValue(Vector);
            float YValBackup = GlobalTempValues.AnimateThread.TempVector3_2.Y;
            // Y is zeroed before the dot product so that only the horizontal part is projected.
            // The original Y is restored into the result afterwards.
            GlobalTempValues.AnimateThread.TempVector3_2.Y = 0;
            float Dot = 0;
            Vector3Class.Dot(GlobalTempValues.AnimateThread.TempVector3_2, GlobalTempValues.AnimateThread.TempVector3_1, out Dot);
            Result.X = Dot * GlobalTempValues.AnimateThread.TempVector3_1.X;
            Result.Z = Dot * GlobalTempValues.AnimateThread.TempVector3_1.Z;
            Result.Y = YValBackup;
        }
    }
}
