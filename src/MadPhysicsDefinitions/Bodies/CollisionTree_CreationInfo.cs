/*
 * Holds what a body built from a mesh is made of, a mesh name and a placement matrix, and writes
 * and reads them in one fixed order: the string first, then the matrix.
 */
using System.IO;
using Base3DWrappers;
using Utilities;

namespace MadPhysicsDefinitions.Bodies
{
    /// <summary>
    /// A static body made of the triangles of a mesh, placed by Transform.
    /// </summary>
    public class CollisionTree_CreationInfo : PhysicsBodyCreationInfo
    {
        public string MeshName;
        public MatrixClass Transform = MatrixClass.CreateFromIdentity();

        public CollisionTree_CreationInfo(string MeshName, MatrixClass Transform)
        {
            this.MeshName = MeshName;
            this.Transform.SetValue(Transform);
        }

        public CollisionTree_CreationInfo(BinaryReader breader)
        {
            MeshName = breader.ReadString();
            // Reads the fields in the same order WriteInfo writes them; changing the order in one
            // place without the other would misread saved data.
            SerialUtilities.ReadMatrix(breader, Transform);
        }

        public override PhysicsBodyTypes PhysicsBodyType
        {
            get { return PhysicsBodyTypes.CollisionTree; }
        }

        /// <summary>
        /// Writes only the mesh name and the matrix; the reading constructor expects exactly these
        /// two values.
        /// </summary>
        protected override void WriteInfo(BinaryWriter bwriter)
        {
            bwriter.Write(MeshName);
            SerialUtilities.Write(bwriter, Transform);
        }
    }
}
