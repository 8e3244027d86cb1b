/*
 * Holds one mesh's vertices, triangle indices and bone links, bakes a pending transform into them,
 * and serializes them in two forms. FinalizeMesh merges near-duplicate vertices, applies
 * combined_transform to each vertex and resets it, then rebuilds tangents. The Indices, Vertices
 * and BoneTransforms getters throw until that has run or the data was read from a stream. Write
 * and Read carry the full per-vertex form. WriteAsByteArray and ReadAsByteArray carry an
 * interleaved vertex byte buffer and an index buffer, built by CreateFinalByteArrays and
 * optionally repeated per instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Base3DWrappers;
using Utilities;
using System.IO;

namespace EvteLor.Definitions.MadMesh
{
    public partial class MeshData
    {
        /// <summary>
        /// Shared scratch buffers used by CreateFinalByteArrays when UseGlobalArrays is true. They
        /// are replaced by a larger array when a mesh needs more, so their length can exceed the
        /// valid data, and each such call overwrites what the previous one left there.
        /// </summary>
        protected static byte[] GlobalFinalVertices = new byte[520000];
        protected static short[] GlobalFinalIndices = new short[35000];

        /// <summary>
        /// When true, the four bone indices go into the byte buffer as 4-byte floats; when false,
        /// each takes 2 bytes, and Get_final_mesh_vertex_byte_size sizes the slot the same way.
        /// </summary>
        protected static bool BlendIndexAsFloat = true;

        /// <summary>
        /// Set once duplicates are merged, the transform is baked and tangents are built, or when
        /// data came from Read or ReadAsByteArray; getters that call FinalizeWarn throw while it is
        /// false.
        /// </summary>
        protected bool finalized = false;

        public string name;
        public int index;
        public short[] indices;
        public VertexData[] vertices;

        public string[] bone_names;//bone names of the bones that this mesh is connected to, so this is a number,names to the real bone, which is at the top of the model (this is done to save space, and make it modular, an instance of meshdata can be used over several models)
        public MatrixClass[] bone_transforms;//for the mesh specific bone data

        /// <summary>
        /// Pending transform not yet applied to the vertices; FinalizeMesh bakes it in and resets
        /// it to identity.
        /// </summary>
        protected MatrixClass combined_transform = MatrixClass.CreateFromIdentity();

        public int VertexCount
        {
            get { return vertices.Length; }
        }

        /// <summary>
        /// Integer division: 7 indices give 2 faces, and any leftover indices are ignored.
        /// </summary>
        public int FacesCount
        {
            get { return indices.Length / 3; }
        }

        /// <summary>
        /// Reads only vertices[0], so every vertex is taken to carry the same number of blend
        /// positions; with an empty vertex array this throws.
        /// </summary>
        public int BlendMeshCount
        {
            get
            {
                if (vertices[0].blend_positions == null)
                    return 0;
                return vertices[0].blend_positions.Length;
            }
        }

        /// <summary>
        /// Folds Transform into combined_transform and finalizes at once, so the vertices move now
        /// and combined_transform is identity again afterwards.
        /// </summary>
        public void ApplyTransform(MatrixClass Transform)
        {
            MatrixClass.Multiply(combined_transform,Transform,combined_transform);
            FinalizeMesh(true);
        }
        /// <summary>
        /// Order matters: duplicates are merged before the transform so fewer vertices are
        /// transformed, and tangents are rebuilt afterwards so they match the moved positions and
        /// normals.
        /// </summary>
        protected void FinalizeMesh(bool calctangent)
        {
            EliminateDuplicateVertices();
            ApplyTransform();
            if (calctangent)
                CalculateTangentVectors();
            finalized = true;

        }
        /// <summary>
        /// The early exit skips the vertex loop for identity. The reset at the end stops a later
        /// finalize from applying the same transform twice.
        /// </summary>
        private void ApplyTransform()
        {
            if (combined_transform.IsIdentity)
                return;

            foreach (VertexData v in vertices)
            {
                v.normal.TransformNormal(combined_transform);
                v.position.TransformCoordinate(combined_transform);
                v.tangent.Transform(combined_transform);
                if (v.blend_positions != null)
                {
                    for (int i = 0; i < v.blend_positions.Length; i++)
                    {
                        v.blend_positions[i].TransformCoordinate(combined_transform);
                    }
                }
            }
            combined_transform.SetAs_Identity();
        }
        /// <summary>
        /// Merges vertices whose position and texture coordinates differ by at most 0.0001 in
        /// summed absolute difference; normals and other attributes are not compared, so the
        /// earlier vertex's data is kept. Each vertex is checked against all kept ones, so cost
        /// grows with the square of the count. Example: (0,0,0) uv(0,0), (0,0,0) uv(0,0) and
        /// (1,0,0) uv(0,0) give remapping [0,0,1] and two kept vertices.
        /// </summary>
        private void EliminateDuplicateVertices()
        {
            List<VertexData> newvertices = new List<VertexData>();
            int[] indexremapping = new int[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                indexremapping[i] = -1;
                for (int j = 0; j < newvertices.Count; j++)
                {
                    VertexData OldVertex = newvertices[j], NewVertex = vertices[i];
                    float PosDist = 0, TexDist = 0;
                    PosDist += Math.Abs(OldVertex.position.X - NewVertex.position.X);
                    PosDist += Math.Abs(OldVertex.position.Y - NewVertex.position.Y);
                    PosDist += Math.Abs(OldVertex.position.Z - NewVertex.position.Z);
                    TexDist += Math.Abs(OldVertex.texCoords.X - NewVertex.texCoords.X);
                    TexDist += Math.Abs(OldVertex.texCoords.Y - NewVertex.texCoords.Y);
                    if (PosDist + TexDist <= 0.0001f)
                    {
                        indexremapping[i] = j;
                        break;
                    }
                }
                if (indexremapping[i] == -1)
                {
                    indexremapping[i] = newvertices.Count;
                    newvertices.Add(vertices[i]);
                }
                else
                {
                    // The merged-away vertex is disposed here, so no other reference to it should
                    // still be used.
                    vertices[i].Dispose();
                }


            }
            vertices = newvertices.ToArray();
            for (int i = 0; i < indices.Length; i++)
            {
                // Rewrites every triangle corner to its kept vertex; the result is cast back to
                // short, so this relies on fewer than 32768 kept vertices.
                indices[i] = (short)indexremapping[indices[i]];
            }
        }


        /// <summary>
        /// Adds each mesh as a morph target in array order; a null array throws.
        /// </summary>
        public void AddMorfTargets(MeshData[] blend_meshes)
        {
            foreach (MeshData md in blend_meshes)
            {
                AddMorfTarget(md);

            }
        }

        /// <summary>
        /// Builds a per-vertex tangent. Each triangle's texture-space directions (sdir along U,
        /// tdir along V) are added to its three corners. Each tangent sum is then made
        /// perpendicular to the normal and normalized, and W stores the handedness sign. Every
        /// index must point inside vertices.
        /// </summary>
        private void CalculateTangentVectors()
        {
            Vector3Class[] tangent_vector_list = new Vector3Class[vertices.Length];
            Vector3Class[] bitangent_vector_list = new Vector3Class[vertices.Length];
            for (int i = 0; i < tangent_vector_list.Length; i++)
            {
                tangent_vector_list[i] = Vector3Class.Create(0, 0, 0);
                bitangent_vector_list[i] = Vector3Class.Create(0, 0, 0);
            }
            {
                for (int i = 0; i < indices.Length / 3; i++)
                {
                    int a = indices[i * 3];
                    int b = indices[i * 3 + 1];
                    int c = indices[i * 3 + 2];
                    Vector3Class v1 = vertices[a].position;
                    Vector3Class v2 = vertices[b].position;
                    Vector3Class v3 = vertices[c].position;
                    Vector2Class w1 = vertices[a].texCoords;
                    Vector2Class w2 = vertices[b].texCoords;
                    Vector2Class w3 = vertices[c].texCoords;
                    float x1 = v2.X - v1.X;
                    float x2 = v3.X - v1.X;
                    float y1 = v2.Y - v1.Y;
                    float y2 = v3.Y - v1.Y;
                    float z1 = v2.Z - v1.Z;
                    float z2 = v3.Z - v1.Z;

                    float s1 = w2.X - w1.X;
                    float s2 = w3.X - w1.X;
                    float t1 = w2.Y - w1.Y;
                    float t2 = w3.Y - w1.Y;

                    // Triangles whose UVs have zero area give denom 0, and r becomes 0 so they add
                    // nothing instead of dividing by zero. Example: positions
                    // (0,0,0),(1,0,0),(0,1,0) with UVs (0,0),(1,0),(0,1) give denom 1, sdir
                    // (1,0,0) and tdir (0,1,0).
                    float denom = s1 * t2 - s2 * t1;
                    float r = denom == 0 ? 0 : 1.0f / denom;
                    Vector3Class sdir = Vector3Class.Create((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r,
                            (t2 * z1 - t1 * z2) * r);
                    Vector3Class tdir = Vector3Class.Create((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r,
                            (s1 * z2 - s2 * z1) * r);

                    Vector3Class.Add(tangent_vector_list[a], sdir, tangent_vector_list[a]);
                    Vector3Class.Add(tangent_vector_list[b], sdir, tangent_vector_list[b]);
                    Vector3Class.Add(tangent_vector_list[c], sdir, tangent_vector_list[c]);

                    Vector3Class.Add(bitangent_vector_list[a], tdir, bitangent_vector_list[a]);
                    Vector3Class.Add(bitangent_vector_list[b], tdir, bitangent_vector_list[b]);
                    Vector3Class.Add(bitangent_vector_list[c], tdir, bitangent_vector_list[c]);
                }
            }
            // Scratch vector borrowed from ThreadSafeResourceQueue and given back after the loop.
            Vector3Class temp_normal = ThreadSafeResourceQueue.Instance.GetVector3();
            for (int i = 0; i < vertices.Length; i++)
            {
                Vector3Class vertexnormal = vertices[i].normal;
                Vector3Class tangentpoint = tangent_vector_list[i];
                float dotproduct = 0;
                Vector3Class.Dot(vertexnormal, tangentpoint, out dotproduct);
                // Removes the normal's share of the summed tangent (t minus n times dot(n,t)) so
                // the stored tangent is perpendicular to the normal; a sum that is zero or
                // parallel to the normal leaves a zero vector before Normalize.
                Vector3Class.Multiply(vertexnormal, ref dotproduct, temp_normal);
                Vector3Class.Subtract(tangentpoint, temp_normal, temp_normal);
                temp_normal.Normalize();
                vertices[i].tangent = new Vector4Class(temp_normal.X, temp_normal.Y, temp_normal.Z, 0);
                // Handedness: the cross of the normal with the summed tangent is compared with the
                // summed bitangent, and W is -1 when they point opposite ways, else 1. With normal
                // (0,0,1), tangent (1,0,0) and bitangent (0,1,0) the cross is (0,1,0), the dot is
                // 1 and W is 1.
                Vector3Class.Cross(vertexnormal, tangentpoint, temp_normal);
                Vector3Class.Dot(temp_normal, bitangent_vector_list[i], out dotproduct);
                vertices[i].tangent.W = dotproduct < 0 ? -1 : 1;

            }
            ThreadSafeResourceQueue.Instance.Release(temp_normal);
        }

        public string Name
        {
            get
            {
                return name;
            }
        }
        public int Index
        {
            get
            {
                return index;
            }
        }
        public short[] Indices
        {
            get
            {
                FinalizeWarn();
                return indices;
            }
        }
        public VertexData[] Vertices
        {
            get
            {
                FinalizeWarn();
                return vertices;
            }
        }
        public string[] BoneNames
        {
            get
            {
                return bone_names;
            }
        }
        public MatrixClass[] BoneTransforms
        {
            get
            {
                FinalizeWarn();
                return bone_transforms;
            }
        }
        public MatrixClass CombinedTransform
        {
            get
            {
                return combined_transform;
            }
            // Writes the value into the existing matrix object and clears finalized, so Indices,
            // Vertices and BoneTransforms throw until FinalizeMesh runs again, for example through
            // Write.
            set
            {
                combined_transform.SetValue(value);
                finalized = false;
            }
        }

        /// <summary>
        /// Throws rather than warns, so callers get an exception whenever unbaked data would be
        /// returned.
        /// </summary>
        private void FinalizeWarn()
        {
            if (!finalized)
            {
                throw new System.Exception("Warning Mesh Is Not Finalized");
            }
        }



        public MeshData()
        {
        }
        /// <summary>
        /// The arrays are shared with the clone, not duplicated, so Dispose on one, or the in-place
        /// index rewrite during finalizing, changes what the other sees.
        /// </summary>
        public MeshData(MeshData clone)
        {
            name = clone.name;
            index = clone.index;
            indices = clone.indices;
            vertices = clone.vertices;
            bone_names = clone.bone_names;
            bone_transforms = clone.bone_transforms;
            combined_transform.SetValue(clone.combined_transform);

        }

        /// <summary>
        /// bytemode picks the stream layout. False reads the full per-vertex form written by Write.
        /// True reads the buffer written by WriteAsByteArray and keeps its counts in the byteload
        /// fields.
        /// </summary>
        public MeshData(BinaryReader breader, bool bytemode)
        {
            byteload = bytemode;
            if (!bytemode)
            {
                Read(breader);
            }
            else
            {
                ReadAsByteArray(breader, ref byteload_instancecount, ref byteload_VertexCount, ref byteload_FacesCount);
            }
           
        }

        /// <summary>
        /// Example: Models\Tree becomes Models\Tree.bin and then Models\ByteOnly\Tree.bin. A name
        /// with no backslash makes LastIndexOf return -1, and Insert then throws.
        /// </summary>
        public static string ConvertFilename(string filename)
        {
            filename += ".bin";
            int lindex = filename.LastIndexOf('\\');
            filename = filename.Insert(lindex, "\\ByteOnly");
            return filename;
        }

        /// <summary>
        /// Disposes every vertex and drops all arrays; afterwards any member that reads vertices or
        /// indices throws, and clones sharing these arrays see the cleared slots.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i].Dispose();
                vertices[i] = null;
            }
            vertices = null;
            indices = null;
            bone_transforms = null;
            bone_names = null;
            name = null;
        }

        /// <summary>
        /// Finalizes first so the stored vertices already carry the transform and tangents; field
        /// order must stay in step with Read.
        /// </summary>
        public void Write(BinaryWriter bwriter)
        {
            if (!finalized)
            {
                FinalizeMesh(true);
            }
            
            
            bwriter.Write(name);
            bwriter.Write(index);
            SerialUtilities.Write(bwriter, indices);
            bwriter.Write(vertices.Length);

            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i].Write(bwriter);
            }

            SerialUtilities.Write(bwriter, bone_names);
            SerialUtilities.Write(bwriter, bone_transforms);
            SerialUtilities.Write(bwriter, combined_transform);

        }


        /// <summary>
        /// Set by the byte-mode constructor. The counts come from the stream because vertices then
        /// holds a single template vertex, so VertexCount would report 1.
        /// </summary>
        protected bool byteload;
        protected int byteload_instancecount;
        protected int byteload_VertexCount;
        protected int byteload_FacesCount;
        /// <summary>
        /// Stores the name, the instance count, per-instance vertex and face counts, the index and
        /// byte buffers (built in fresh arrays), then vertices[0]. The layout code reads that
        /// vertex to decide which attributes the buffer holds. index, bone names and transforms are
        /// not written.
        /// </summary>
        public void WriteAsByteArray(BinaryWriter bwriter,int instancecount)
        {
            if (!finalized)
            {
                FinalizeMesh(true);
            }


            bwriter.Write(name);
            bwriter.Write(instancecount);
            CreateFinalByteArrays(instancecount, false);
            bwriter.Write(VertexCount);
            bwriter.Write(FacesCount);
            SerialUtilities.Write(bwriter, FinalIndices);
            SerialUtilities.Write(bwriter, FinalVertices);
            vertices[0].Write(bwriter);

        }
        /// <summary>
        /// Mirrors WriteAsByteArray. The ref parameters receive the counts, and the single vertex
        /// read becomes vertices[0], the layout template; the mesh counts as finalized because the
        /// buffers are already baked.
        /// </summary>
        public void ReadAsByteArray(BinaryReader breader,ref int instancecount,ref int VertexCount,ref int FacesCount)
        {
            name = breader.ReadString();
            instancecount = breader.ReadInt32();
            VertexCount = breader.ReadInt32();
            FacesCount = breader.ReadInt32();
            FinalIndices = SerialUtilities.ReadShortArray(breader);
            FinalVertices = SerialUtilities.ReadByteArray(breader);
            vertices = new VertexData[1];
            vertices[0] = VertexData.Read(breader);
            finalized = true;
        }

        /// <summary>
        /// Marks the mesh finalized because Write stores only baked data; fields are read in the
        /// order Write emits them.
        /// </summary>
        public void Read(BinaryReader breader)
        {
            finalized = true;
            name = breader.ReadString();
            index = breader.ReadInt32();
            indices = SerialUtilities.ReadShortArray(breader);
            vertices = new VertexData[breader.ReadInt32()];

            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = VertexData.Read(breader);

            }

            bone_names = SerialUtilities.ReadStringArray(breader);
            bone_transforms = SerialUtilities.ReadMatrixArray(breader);
            SerialUtilities.ReadMatrix(breader, combined_transform);



        }

        /// <summary>
        /// Bytes per vertex in the interleaved buffer, with optional parts decided from
        /// vertices[0]. Example: position, normal and UV give 32, and a tangent makes 48. Bone data
        /// with float indices adds 32, giving 80. Instancing adds 8, and each blend mesh adds 12.
        /// </summary>
        protected int Get_final_mesh_vertex_byte_size(bool instanced)
        {
            short vertexsize = (short)0;

            vertexsize += 3 * 4;//Position
            vertexsize += 3 * 4;//Normal
            vertexsize += 2 * 4;//TexCoord
            if (instanced)
            {
                vertexsize += 2 * 4;//extra 2 floats for instance id, that will be included into the texcoord for the vertexbuffer data
            }
            if (vertices[0].tangent != null)
                vertexsize += 4 * 4;
            if (vertices[0].color != null)
                vertexsize += 3 * 4;
            if (vertices[0].bone_weights != null)
            {
                if (BlendIndexAsFloat)
                    vertexsize += 4 * 4;
                else
                    vertexsize += 4 * 2;//identified by shorts, easy to read
                vertexsize += 4 * 4;//the float weights

            }
            for (int i = 0; i < BlendMeshCount; i++)
            {
                vertexsize += 3 * 4;//extra 3 floats for meshmorf
            }
            return vertexsize;
        }

        /// <summary>
        /// Valid lengths of FinalVertices and FinalIndices; with global arrays the buffers may be
        /// longer than these.
        /// </summary>
        protected int FinalVerticesLength, FinalIndicesLength;
        protected byte[] FinalVertices;
        protected short[] FinalIndices;

        /// <summary>
        /// Fills FinalVertices with each vertex's fields in the order position, normal, UV,
        /// optional instance slot, tangent, color, bone indices and weights, then morph positions.
        /// The fields are written with BitConverter in machine byte order, and the whole vertex set
        /// is repeated once per instance. The index buffer is the index list repeated per instance,
        /// offset by that copy's first vertex.
        /// </summary>
        protected void CreateFinalByteArrays(int instancecount, bool UseGlobalArrays)
        {

            if (!finalized)
            {
                FinalizeMesh(true);

            }

            int facecount = FacesCount;//having them as local variables greatly reduces dereferencing time
            int vertcount = VertexCount;

            // A single instance gets no instance slot, so its vertices are 8 bytes smaller than
            // instanced ones.
            bool instanced = instancecount >1;
            int vertexsize = Get_final_mesh_vertex_byte_size(instanced);

            FinalVerticesLength = instancecount * vertcount * vertexsize;
            

            // Global arrays avoid an allocation per call, but their contents stay valid only until
            // the next mesh builds into them.
            if (UseGlobalArrays)
            {
                if (FinalVerticesLength > MeshData.GlobalFinalVertices.Length)
                {
                    MeshData.GlobalFinalVertices = new byte[FinalVerticesLength];
                }
                FinalVertices = MeshData.GlobalFinalVertices;
            }
            else
            {
                FinalVertices = new byte[FinalVerticesLength];
            }
            int vertexindex = 0;
            for (int j = 0; j < instancecount; j++)
            {
                for (int i = 0; i < vertcount; i++)
                {
                    VertexData vertexdata = vertices[i];
                    //position
                    BitConverter.GetBytes(vertexdata.position.X).CopyTo(FinalVertices, vertexindex); vertexindex += 4;
                    BitConverter.GetBytes(vertexdata.position.Y).CopyTo(FinalVertices, vertexindex); vertexindex += 4;
                    BitConverter.GetBytes(vertexdata.position.Z).CopyTo(FinalVertices, vertexindex); vertexindex += 4;

                    //normal
                    BitConverter.GetBytes(vertexdata.normal.X).CopyTo(FinalVertices, vertexindex); vertexindex += 4;
                    BitConverter.GetBytes(vertexdata.normal.Y).CopyTo(FinalVertices, vertexindex); vertexindex += 4;
                    BitConverter.GetBytes(vertexdata.normal.Z).CopyTo(FinalVertices, vertexindex); vertexindex += 4;

                    //texcoord
                    BitConverter.GetBytes(vertexdata.texCoords.X).CopyTo(FinalVertices, vertexindex); vertexindex += 4;
                    BitConverter.GetBytes(vertexdata.texCoords.Y).CopyTo(FinalVertices, vertexindex); vertexindex += 4;
                    if (instanced)
                    {
                        // The instance number j goes in as a float, followed by 0, filling the
                        // extra pair of UV floats.
                        BitConverter.GetBytes((float)j).CopyTo(FinalVertices, vertexindex); vertexindex += 4;
                        BitConverter.GetBytes(((float)0)).CopyTo(FinalVertices, vertexindex); vertexindex += 4;
                    }
                    //tangent
                    if (vertices[0].tangent != null)
                    {
                        BitConverter.GetBytes(vertexdata.tangent.X).CopyTo(FinalVertices, vertexindex); vertexindex += 4;
                        BitConverter.GetBytes(vertexdata.tangent.Y).CopyTo(FinalVertices, vertexindex); vertexindex += 4;
                        BitConverter.GetBytes(vertexdata.tangent.Z).CopyTo(FinalVertices, vertexindex); vertexindex += 4;
                        BitConverter.GetBytes(vertexdata.tangent.W).CopyTo(FinalVertices, vertexindex); vertexindex += 4;
                    }
                    //color
                    if (vertices[0].color != null)
                    {
                        BitConverter.GetBytes(vertexdata.color[0]).CopyTo(FinalVertices, vertexindex); vertexindex += 4;
                        BitConverter.GetBytes(vertexdata.color[1]).CopyTo(FinalVertices, vertexindex); vertexindex += 4;
                        BitConverter.GetBytes(vertexdata.color[2]).CopyTo(FinalVertices, vertexindex); vertexindex += 4;
                    }
                    //bones
                    if(vertices[0].bone_indices !=null)
                    {
                        if(BlendIndexAsFloat)
                        {
                            BitConverter.GetBytes((float)vertexdata.bone_indices[0]).CopyTo(FinalVertices, vertexindex); vertexindex += 4;
                            BitConverter.GetBytes((float)vertexdata.bone_indices[1]).CopyTo(FinalVertices, vertexindex); vertexindex += 4;
                            BitConverter.GetBytes((float)vertexdata.bone_indices[2]).CopyTo(FinalVertices, vertexindex); vertexindex += 4;
                            BitConverter.GetBytes((float)vertexdata.bone_indices[3]).CopyTo(FinalVertices, vertexindex); vertexindex += 4;
                        }
                        else
                        {
                            BitConverter.GetBytes(vertexdata.bone_indices[0]).CopyTo(FinalVertices, vertexindex); vertexindex += 2;
                            BitConverter.GetBytes(vertexdata.bone_indices[1]).CopyTo(FinalVertices, vertexindex); vertexindex += 2;
                            BitConverter.GetBytes(vertexdata.bone_indices[2]).CopyTo(FinalVertices, vertexindex); vertexindex += 2;
                            BitConverter.GetBytes(vertexdata.bone_indices[3]).CopyTo(FinalVertices, vertexindex); vertexindex += 2;
                        }
            
                        BitConverter.GetBytes(vertexdata.bone_weights[0]).CopyTo(FinalVertices, vertexindex); vertexindex += 4;
                        BitConverter.GetBytes(vertexdata.bone_weights[1]).CopyTo(FinalVertices, vertexindex); vertexindex += 4;
                        BitConverter.GetBytes(vertexdata.bone_weights[2]).CopyTo(FinalVertices, vertexindex); vertexindex += 4;
                        BitConverter.GetBytes(vertexdata.bone_weights[3]).CopyTo(FinalVertices, vertexindex); vertexindex += 4;
                    }
                    //meshmorfs
                    if(vertices[0].blend_positions !=null)
                    {
                        foreach(Vector3Class Position in vertexdata.blend_positions)
                        {
                            BitConverter.GetBytes(Position.X).CopyTo(FinalVertices, vertexindex); vertexindex += 4;
                            BitConverter.GetBytes(Position.Y).CopyTo(FinalVertices, vertexindex); vertexindex += 4;
                            BitConverter.GetBytes(Position.Z).CopyTo(FinalVertices, vertexindex); vertexindex += 4;
                        }
                    }
                }
            }
            // Checks that the bytes written equal the size from Get_final_mesh_vertex_byte_size,
            // so a layout change made in only one of the two places throws here.
            if(vertexindex != (instancecount * vertcount * vertexsize))
            {
                throw new System.Exception("Morf3DUtilities 32 : bad logic");
            }
        
            short[] indicesdata = indices;


            FinalIndicesLength = instancecount*indicesdata.Length;
            if (UseGlobalArrays)
            {
                if (FinalIndicesLength > GlobalFinalIndices.Length)
                {
                    GlobalFinalIndices = new short[FinalIndicesLength];
                }
                FinalIndices = GlobalFinalIndices;
            }
            else
            {
                FinalIndices = new short[FinalIndicesLength];
            }
            for (int j = 0; j < instancecount; j++)
            {
                for (int jj = 0; jj < indicesdata.Length; jj++)
                {
                    // Example: with 4 vertices, index 3 in instance 1 becomes 7, pointing into the
                    // second copy of the vertex set; the short cast needs instancecount *
                    // vertcount to stay within short range.
                    FinalIndices[j * indicesdata.Length + jj] = (short)((j * vertcount) + indicesdata[jj]);
                }
            }     

        }
    }
}
