/*
 * Wraps an XNA Quaternion in a class so it can be shared by reference and updated in place,
 * starting from identity.
 */
using System;
using Microsoft.Xna.Framework;  

namespace Base3DWrappers
{
    public class QuaternionClass
    {
        public Quaternion BaseQuaternion;

        /// <summary>
        /// Identity is (0, 0, 0, 1), the quaternion for no rotation.
        /// </summary>
        public QuaternionClass()
        {
            BaseQuaternion = Quaternion.Identity;
        }

        internal QuaternionClass(Quaternion BaseQuaternion)
        {
            this.BaseQuaternion = BaseQuaternion;
        }

        public float W
        {
            get { return BaseQuaternion.W; }
            set { BaseQuaternion.W = value; }
        }

        public float X
        {
            get { return BaseQuaternion.X; }
            set { BaseQuaternion.X = value; }
        }

        public float Y
        {
            get { return BaseQuaternion.Y; }
            set { BaseQuaternion.Y = value; }
        }

        public float Z
        {
            get { return BaseQuaternion.Z; }
            set { BaseQuaternion.Z = value; }
        }


        public void Normalize()
        {
            BaseQuaternion.Normalize();
        }

        /// <summary>
        /// Overwrites BaseQuaternion with the rotation taken from M; XNA reads only the upper 3x3
        /// part, so translation in M plays no part.
        /// </summary>
        public void SetAs_RotationMatrix(MatrixClass M)
        {
            Quaternion.CreateFromRotationMatrix(ref M.BaseMatrix,out BaseQuaternion);
        }
    }
}
