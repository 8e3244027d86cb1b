using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using EvteLor.Definitions.MadMesh;
using EvteLor.Rendering.DeviceManager.MadMeshManager;

namespace EvteLor.Rendering.MadMesh3D
{
    /// <summary>
    /// Mesh data as the device draws it: the vertex bytes of MeshData, laid out as its
    /// vertex elements say, handed to the mesh manager.
    /// </summary>
    class MeshData3D : MeshData
    {
        #region Constructors

        public MeshData3D(MeshData MeshData)
            : base(MeshData)
        {
        }

        /// <summary>
        /// The base reads the mesh without tangents, and they are generated only when asked for.
        /// The mesh takes the caller's string as its name.
        /// </summary>
        public MeshData3D(BinaryReader Reader, bool GenerateTangents, ref string MeshName)
            : base(Reader, false)
        {
            this.name = MeshName;
            if (GenerateTangents)
            {
                FinalizeMesh(true);
            }
        }

        #endregion

        #region Add To Device

        public int AddMeshToDeviceManager(EvteLor.Rendering.DeviceManager.DeviceManager DeviceManager)
        {
            return AddMeshToDeviceManager(DeviceManager, 1);
        }

        public int AddMeshToDeviceManager(EvteLor.Rendering.DeviceManager.DeviceManager DeviceManager, int InstanceCount)
        {
            return AddMeshToMeshManager(DeviceManager.MeshManager, InstanceCount);
        }

        /// <summary>
        /// The final arrays are rebuilt for this instance count before CreateMesh reads them. The
        /// vertex size and the element list both follow the same Instanced flag, so they describe
        /// one layout.
        /// </summary>
        public int AddMeshToMeshManager(MeshManager MeshManager, int InstanceCount)
        {
            CreateFinalByteArrays(InstanceCount, false);
            bool Instanced = InstanceCount > 1;

            return MeshManager.CreateMesh(name, InstanceCount, FacesCount, VertexCount,
                Get_final_mesh_vertex_byte_size(Instanced), GetVertexElements(Instanced),
                FinalVertices, 0, FinalVerticesLength, FinalIndices, 0, FinalIndicesLength);
        }

        #endregion

        #region Vertex Elements

        /// <summary>
        /// The vertex elements in the order and sizes that CreateFinalByteArrays writes them.
        /// </summary>
        private VertexElement[] GetVertexElements(bool Instanced)
        {
            List<VertexElement> Elements = new List<VertexElement>();
            // Offset is the running byte position, and each element adds its format's size. For a
            // non-instanced mesh with a tangent and nothing else: position at 0, normal at 12,
            // texcoord at 24, tangent at 32, giving a 48-byte vertex.
            int Offset = 0;

            Elements.Add(new VertexElement(Offset, VertexElementFormat.Vector3, VertexElementUsage.Position, 0)); Offset += 3 * 4;
            Elements.Add(new VertexElement(Offset, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0)); Offset += 3 * 4;
            if (Instanced)
            {
                //the instance id rides in the texcoord's third float
                Elements.Add(new VertexElement(Offset, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 0)); Offset += 4 * 4;
            }
            else
            {
                Elements.Add(new VertexElement(Offset, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0)); Offset += 2 * 4;
            }
            // The first vertex alone decides which optional streams exist. Every vertex must carry
            // the same optional fields, and a mesh with no vertices throws here.
            if (vertices[0].tangent != null)
            {
                Elements.Add(new VertexElement(Offset, VertexElementFormat.Vector4, VertexElementUsage.Tangent, 0)); Offset += 4 * 4;
            }
            if (vertices[0].color != null)
            {
                Elements.Add(new VertexElement(Offset, VertexElementFormat.Vector3, VertexElementUsage.Color, 0)); Offset += 3 * 4;
            }
            if (vertices[0].bone_weights != null)
            {
                if (BlendIndexAsFloat)
                {
                    Elements.Add(new VertexElement(Offset, VertexElementFormat.Vector4, VertexElementUsage.BlendIndices, 0)); Offset += 4 * 4;
                }
                else
                {
                    // Short4 takes 8 bytes against 16 for the float form, so every offset after it
                    // depends on BlendIndexAsFloat.
                    Elements.Add(new VertexElement(Offset, VertexElementFormat.Short4, VertexElementUsage.BlendIndices, 0)); Offset += 4 * 2;
                }
                Elements.Add(new VertexElement(Offset, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 0)); Offset += 4 * 4;
            }
            // Extra blend positions take usage indices from 1 upward, because index 0 is the base
            // position.
            for (int i = 0; i < BlendMeshCount; i++)
            {
                Elements.Add(new VertexElement(Offset, VertexElementFormat.Vector3, VertexElementUsage.Position, i + 1)); Offset += 3 * 4;
            }
            return Elements.ToArray();
        }

        #endregion
    }
}
