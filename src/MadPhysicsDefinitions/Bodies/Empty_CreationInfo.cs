/*
 * Describes a body with no shape: a box size and the offset of the box's centre from the body's
 * position. Both are written and read as two vectors, size first, then offset.
 */
using System.IO;
using Base3DWrappers;
using Utilities;

namespace MadPhysicsDefinitions.Bodies
{
    /// <summary>
    /// A body without shape: a box of BoundingDimensions, centred PositionOffset from the body's position.
    /// </summary>
    public class Empty_CreationInfo : PhysicsBodyCreationInfo
    {
        public Vector3Class BoundingDimensions = Vector3Class.Create();
        public Vector3Class PositionOffset = Vector3Class.Create();

        /// <summary>
        /// PositionOffset is left as created here, while the reading constructor restores it from
        /// the stream.
        /// </summary>
        public Empty_CreationInfo(Vector3Class BoundingDimensions)
        {
            this.BoundingDimensions.SetValue(BoundingDimensions);
        }

        public Empty_CreationInfo(BinaryReader breader)
        {
            // Same order as WriteInfo: dimensions first, then offset.
            SerialUtilities.ReadVector3(breader, BoundingDimensions);
            SerialUtilities.ReadVector3(breader, PositionOffset);
        }

        public override PhysicsBodyTypes PhysicsBodyType
        {
            get { return PhysicsBodyTypes.Orphan; }
        }

        protected override void WriteInfo(BinaryWriter bwriter)
        {
            SerialUtilities.Write(bwriter, BoundingDimensions);
            SerialUtilities.Write(bwriter, PositionOffset);
        }
    }
}
