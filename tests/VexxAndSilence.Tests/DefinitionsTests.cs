/*
 * Exercises the mesh and shader definitions without the game fixture. ParserX reads an inline .x
 * text written to a temp file, and MeshData is written and read back to show what finalizing does
 * to its vertices, indices and transform. The result is then flattened for two instances.
 * ShaderInfo is written and read back against a DispatchProxy in the render controller's place,
 * which records every call and hands out fixed ids. Each expected number is traced by hand from
 * these inputs, so changing an input moves several assertions together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Base3DWrappers;
using EvteLor.Definitions;
using EvteLor.Definitions.MadMesh;
using EvteLor.Definitions.MadShaders;
using Utilities;
using Xunit;

namespace VexxAndSilence.Tests
{
    /// <summary>
    /// 007 render definitions: ParserX on a small DirectX .x text file, MeshData finalizing and its files, ShaderInfo files and loading.
    /// </summary>
    public class DefinitionsTests
    {
        /// <summary>
        /// The first three rows of a 4x4 matrix, written row by row as .x writes them. Each
        /// FrameTransformMatrix below appends a fourth row whose first three values are the frame's
        /// translation.
        /// </summary>
        private const string Identity = "1.0,0.0,0.0,0.0,0.0,1.0,0.0,0.0,0.0,0.0,1.0,0.0,";

        // Frame A (moved 2 on X) holds frame A1 (moved 3 on Y) with a quad, whose 4 vertices get one normal per face corner;
        // frame B (moved 5 on Z) is A's sibling.
        private const string MeshFile =
            "xof 0303txt 0032\n" +
            "template Frame {\n <3d82ab46-62da-11cf-ab39-0020af71e433>\n [...]\n}\n" +
            "Frame A {\n FrameTransformMatrix {\n  " + Identity + "2.0,0.0,0.0,1.0;;\n }\n" +
            " Frame A1 {\n  FrameTransformMatrix {\n   " + Identity + "0.0,3.0,0.0,1.0;;\n  }\n" +
            "  Mesh Quad {\n   4;\n   0.0;0.0;0.0;,\n   1.0;0.0;0.0;,\n   0.0;1.0;0.0;,\n   1.0;1.0;0.0;;\n" +
            "   2;\n   3;0,1,2;,\n   3;2,1,3;;\n" +
            "   MeshNormals {\n    1;\n    0.0;0.0;1.0;;\n    2;\n    3;0,0,0;,\n    3;0,0,0;;\n   }\n" +
            "   MeshTextureCoords {\n    4;\n    0.0;1.0;,\n    1.0;1.0;,\n    0.0;0.0;,\n    1.0;0.0;;\n   }\n" +
            "  }\n }\n}\n" +
            "Frame B {\n FrameTransformMatrix {\n  " + Identity + "0.0,0.0,5.0,1.0;;\n }\n}\n";

        [Fact]
        public void ParserXReadsFramesAndSplitsVerticesPerNormal()
        {
            // A unique temp name keeps parallel runs apart, and the finally block deletes the file
            // even if Parse throws.
            string path = Path.Combine(Path.GetTempPath(), "parserx_" + Guid.NewGuid().ToString("N") + ".x");
            File.WriteAllText(path, MeshFile);
            FrameInfo root;
            try
            {
                root = ParserX.Parse(path, true);
            }
            finally
            {
                File.Delete(path);
            }

            // ParserX returns a root frame above the file's top-level frames: A is its first
            // child, and B is reached as A's sibling.
            FrameInfo a = root.first_child;
            Assert.Equal("A", a.name);
            Assert.Equal("B", a.sibling.name);
            Assert.Equal("A1", a.first_child.name);

            MeshData mesh = a.first_child.mesh_data;
            Assert.Equal("A1", mesh.name);
            // Each of the 6 face corners becomes a vertex of its own, so the file's 4 vertices
            // grow to 6 and the indices simply count from 0 to 5.
            Assert.Equal(new short[] { 0, 1, 2, 3, 4, 5 }, mesh.indices);
            Assert.Equal(6, mesh.vertices.Length);
            WrapperTests.AssertVector(0, 1, 0, mesh.vertices[3].position); // the 2nd face's first corner is vertex 2
            WrapperTests.AssertVector(0, 0, 1, mesh.vertices[3].normal);
            // Vertex 2 has texture coordinate (0, 0) in the file, and this carries into the split
            // vertex along with its position.
            Assert.Equal(0, mesh.vertices[3].texCoords.Y);

            // the mesh's transform: A1, then A, then the root's Y-up to Z-up turn; sibling B plays no part
            List<MeshData> meshes = root.ExtractMeshes();
            Assert.Single(meshes);
            Vector3Class origin = Vector3Class.Create();
            origin.TransformCoordinate(meshes[0].CombinedTransform);
            // The origin goes through A1 to (0, 3, 0), then through A to (2, 3, 0), and the root's
            // turn maps that to (2, 0, -3).
            WrapperTests.AssertVector(2, 0, -3, origin);
        }

        /// <summary>
        /// A flat vertex at (X, Y, 0) facing +Z, with U along X and V along Y. Colour, bone and
        /// blend data are left null, and the vertex size counted below has no room for them.
        /// </summary>
        private static VertexData Vertex(float X, float Y)
        {
            VertexData vertex = VertexData.GetVertexData();
            vertex.position.SetValue(X, Y, 0);
            vertex.normal.SetValue(0, 0, 1);
            vertex.texCoords.SetValue(X, Y);
            vertex.color = null;
            vertex.bone_weights = null;
            vertex.bone_indices = null;
            vertex.blend_positions = null;
            return vertex;
        }

        [Fact]
        public void MeshDataFinalizesIntoItsFilesAndInstancedBuffers()
        {
            // two triangles of a quad, with its shared corners twice
            MeshData mesh = new MeshData();
            mesh.name = "Quad";
            mesh.vertices = new[] { Vertex(0, 0), Vertex(1, 0), Vertex(0, 1), Vertex(0, 1), Vertex(1, 0), Vertex(1, 1) };
            mesh.indices = new short[] { 0, 1, 2, 3, 4, 5 };
            MatrixClass move = MatrixClass.Create();
            move.SetAs_Translation(0, 0, 2);
            mesh.CombinedTransform = move;

            MemoryStream file = new MemoryStream();
            mesh.Write(new BinaryWriter(file));
            file.Position = 0;
            MeshData read = new MeshData(new BinaryReader(file), false);

            // Finalizing merges the repeated corners (0,1) and (1,0): 6 vertices become 4, and the
            // second triangle's indices 3, 4, 5 become 2, 1, 3.
            Assert.Equal(new short[] { 0, 1, 2, 2, 1, 3 }, read.Indices);
            Assert.Equal(4, read.VertexCount);
            // The translation of 2 on Z is baked into the positions, turning (1, 1, 0) into (1, 1,
            // 2), and the stored transform becomes identity.
            WrapperTests.AssertVector(1, 1, 2, read.Vertices[3].position);
            Assert.True(read.CombinedTransform.IsIdentity);
            Vector4Class tangent = read.Vertices[0].tangent; // along U, with V on the normal x tangent side
            Assert.Equal(new[] { 1f, 0f, 0f, 1f }, new[] { tangent.X, tangent.Y, tangent.Z, tangent.W });

            // two instances: the second's indices follow the first's vertices, its vertices carry instance id 1
            MemoryStream bytes = new MemoryStream();
            read.WriteAsByteArray(new BinaryWriter(bytes), 2);
            bytes.Position = 0;
            BinaryReader reader = new BinaryReader(bytes);
            Assert.Equal("Quad", reader.ReadString());
            Assert.Equal(new[] { 2, 4, 2 }, new[] { reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32() });
            // Instance 1's indices are instance 0's plus its 4 vertices.
            Assert.Equal(new short[] { 0, 1, 2, 2, 1, 3, 4, 5, 6, 6, 5, 7 }, SerialUtilities.ReadShortArray(reader));
            byte[] vertices = SerialUtilities.ReadByteArray(reader);
            int vertexSize = (3 + 3 + 2 + 2 + 4) * 4; // position, normal, texcoord, instance id, tangent
            // 2 instances of 4 vertices at 56 bytes each come to 448 bytes.
            Assert.Equal(2 * 4 * vertexSize, vertices.Length);
            // Instance 1's first vertex starts at byte 4 * 56, and its instance id comes 8 floats
            // in, after position, normal and texcoord.
            Assert.Equal(1f, BitConverter.ToSingle(vertices, 4 * vertexSize + 8 * 4));
        }

        /// <summary>
        /// Every call through the proxy is logged as "Name:args", with a null argument joining as
        /// empty. Load calls return ids 1 to 4, so the test can see which id lands in which field.
        /// Other methods return 0 if they return int and null otherwise.
        /// </summary>
        public class RenderControllerRecorder : DispatchProxy
        {
            public List<string> Calls = new List<string>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                this.Calls.Add(targetMethod.Name + ":" + string.Join(",", args));
                switch (targetMethod.Name)
                {
                    case "LoadEffect": return 1;
                    case "LoadMesh": return 2;
                    case "LoadFurTexture": return 3;
                    case "LoadStandardTexture": return 4;
                    default: return targetMethod.ReturnType == typeof(int) ? (object)0 : null;
                }
            }
        }

        [Fact]
        public void ShaderInfoFileMapsOldShadersAndLoadsItsResources()
        {
            ShaderInfo written = new ShaderInfo();
            written.Effect = StandardShaders.deprBonedTextured3D;
            written.MeshName = "Hero";
            written.TotalPasses = 8;
            written.Extra_TextureNames = new Dictionary<string, string> { { "FurDensityTextureBase", "Fur" } };
            written.Extra_Floats_Keys = new List<string> { "FurPassOffset", "MaxFurDistance", "MinFurDistance" };
            written.Extra_Floats_Values = new List<float> { 9, 2, 3 };
            written.FurWidth = 0.25f; // the fur offset is written from FurWidth
            written.CullMode = CullMode.CCW;
            MemoryStream file = new MemoryStream();
            written.Write(new BinaryWriter(file));
            file.Position = 0;

            // DispatchProxy.Create routes each interface call to Invoke, and the cast through
            // object reaches the recorder behind it.
            RenderControllerInterface controller = DispatchProxy.Create<RenderControllerInterface, RenderControllerRecorder>();
            List<string> calls = ((RenderControllerRecorder)(object)controller).Calls;
            ShaderInfo read = new ShaderInfo(controller, new BinaryReader(file));

            // On read, the deprecated boned textured effect is mapped to Standard3D, and
            // LoadEffect receives the mapped name.
            Assert.Equal(StandardShaders.Standard3D, read.Effect);
            Assert.Equal(CullMode.CCW, read.CullMode);
            Assert.Equal(0.25f, read.FurWidth);
            Assert.Equal(3, read.Fur_MaxDistance); // raised to the minimum
            // TextureID stays -1, and the calls show that LoadStandardTexture, id 4, never ran.
            Assert.Equal(new[] { 1, 2, 3, -1 }, new[] { read.EffectID, read.MeshID, read.Fur_Textures, read.TextureID });
            // The loads run in the order effect, fur texture with the 8 passes, then mesh.
            Assert.Equal(new[] { "LoadEffect:Standard3D,False,", "LoadFurTexture:Fur,8", "LoadMesh:Hero" }, calls);

            read.Dispose(controller);
            // The first three calls are the loads; Dispose frees the ids in the order effect,
            // mesh, texture.
            Assert.Equal(new[] { "FreeEffect:1", "FreeMesh:2", "FreeTexture:3" }, calls.GetRange(3, 3));
            // deprFur3DColored has no mapping, so DeprShaderMap throws for it.
            Assert.Throws<Exception>(() => ShaderInfo.DeprShaderMap(StandardShaders.deprFur3DColored));
        }
    }
}
