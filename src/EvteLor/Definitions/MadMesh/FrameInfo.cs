/*
 * Flattens a tree of frames, linked by first_child and sibling, into a list of new MeshData
 * objects. Each object's CombinedTransform also folds in the transforms of the frames above it.
 * The walk starts from identity, passes the incoming transform unchanged to siblings, and passes
 * it combined with the frame's own transform to children.
 */
using Utilities;
using Base3DWrappers;
using System.Collections.Generic;
using System.Xml.Serialization;
using EvteLor.Definitions.MadMaterial;


namespace EvteLor.Definitions.MadMesh
{
    public class FrameInfo
    {
        public MatrixClass transform = MatrixClass.CreateFromIdentity();

        public FrameInfo parent;
        public FrameInfo sibling;
        public FrameInfo first_child;
        public string name;
        public MeshData mesh_data;

        public List<MeshData> ExtractMeshes()
        {
            MatrixClass current_transform = MatrixClass.CreateFromIdentity();
            return ExtractMeshes(this, current_transform);
        }
        private static List<MeshData> ExtractMeshes(FrameInfo current_frame, MatrixClass current_transform)
        {
            List<MeshData> meshes = new List<MeshData>();
            if (current_frame == null)
                return meshes;

            if (current_frame.mesh_data != null)
            {
                // A new MeshData is built from the frame's mesh, and only that new object receives
                // the combined transform.
                MeshData mesh_data = new MeshData(current_frame.mesh_data);
                MatrixClass.Multiply(mesh_data.CombinedTransform, current_frame.transform, current_transform, mesh_data.CombinedTransform);
                meshes.Add(mesh_data);
            }

            // Siblings share this frame's parent, so they receive the incoming transform rather
            // than one that includes this frame's transform.
            meshes.AddRange(ExtractMeshes(current_frame.sibling, current_transform));

            MatrixClass child_transform = MatrixClass.Create();
            // Children inherit this frame's transform combined with everything above it. The
            // result goes into a fresh matrix, so current_transform stays unchanged for the
            // sibling branch.
            MatrixClass.Multiply(current_frame.transform, current_transform, child_transform);
            meshes.AddRange(ExtractMeshes(current_frame.first_child, child_transform));
            return meshes;
        }
    }
}
