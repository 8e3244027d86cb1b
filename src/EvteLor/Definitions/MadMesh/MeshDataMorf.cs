using Base3DWrappers;

namespace EvteLor.Definitions.MadMesh
{
    public partial class MeshData
    {
        #region Morf Targets

        /// <summary>
        /// Adds the positions of a blend mesh (same vertex layout) as one more morf target of each vertex
        /// </summary>
        private void AddMorfTarget(MeshData BlendMesh)
        {
            // BlendMesh must have at least as many vertices as this mesh, in the same order. Each
            // call grows every vertex's blend_positions by one, so the k-th call's positions sit
            // at index k.
            for (int i = 0; i < vertices.Length; i++)
            {
                VertexData vertex = vertices[i];
                int count = vertex.blend_positions == null ? 0 : vertex.blend_positions.Length;
                Vector3Class[] positions = new Vector3Class[count + 1];
                if (count > 0)
                    vertex.blend_positions.CopyTo(positions, 0);
                positions[count] = Vector3Class.Create(BlendMesh.vertices[i].position);
                vertex.blend_positions = positions;
            }
            finalized = false;
        }

        #endregion
    }
}
