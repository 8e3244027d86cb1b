/*
 * Turns a text DirectX .x file into a tree of FrameInfo nodes, each holding a transform and at
 * most one MeshData. One StreamReader passes through every helper, so each helper must stop just
 * after the block it consumed. Parse finds frames and follows closing braces to keep their
 * nesting. BuildFrame links each frame into the tree and reads its matrix, and ParseMesh reads a
 * Mesh block, handing sub-blocks to ParseStructureType_A, ParseSkinWeights and ParseMaterials. The
 * static last_good_name carries the latest non-empty frame name from BuildFrame into ParseMesh.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Base3DWrappers;
using Utilities;

namespace EvteLor.Definitions.MadMesh
{
    public static class ParserX
    {
        /// <summary>
        /// Per-vertex skin data gathered by ParseSkinWeights: four weight slots and four bone-index
        /// slots per vertex, plus one name and one matrix per bone.
        /// </summary>
        private class SkinWeightInfo
        {
            public float[][] bone_weights;
            public short[][] bone_indices;
            public string[] bone_names;
            public MatrixClass[] bone_matrices;
        }

        /// <summary>
        /// BuildFrame sets this and ParseMesh reads it. Being static, it survives between Parse
        /// calls, so a mesh under unnamed frames takes the most recent non-empty name seen,
        /// possibly one from an earlier file.
        /// </summary>
        static string last_good_name;

        /// <summary>
        /// Returns a synthetic root whose children are the file's top-level frames. The file needs
        /// at least one Frame line. Reading stops once the stream is exhausted while the current
        /// level is back at the root, and an end of stream inside an open frame throws.
        /// </summary>
        public static FrameInfo Parse(string mesh_file, bool YZ_Switch) // returns root FrameInfo
        {
            StreamReader sr = new StreamReader(mesh_file);
            string line = "";

            FrameInfo rootFrame = new FrameInfo();
            rootFrame.transform.SetAs_Identity();
            // With YZ_Switch the root transform is set to a -π/2 rotation about X instead of
            // identity.
            if (YZ_Switch)
                rootFrame.transform.SetAs_RotationX(-FloatMath.PI / 2.0f);

            FrameInfo frame = rootFrame;
            FrameInfo lastFrame = frame;

            while (line.StartsWith("Frame ") == false)  // skip over all the templates
                line = sr.ReadLine().Trim();

            while (true)
            {
                // Looks for the next frame header; reaching the end of the stream is accepted only
                // when every opened frame has been closed back to the root.
                while (line.StartsWith("Frame ") == false)
                {
                    if (sr.EndOfStream)
                    {
                        if (lastFrame == rootFrame)
                            break;
                        throw new Exception("DrasaTecUtilities 23 : bad file");
                    }

                    line = sr.ReadLine().Trim();
                }

                if (line.StartsWith("Frame ") == false)
                    break;

                // We've got a frame so build it

                string name = "";
                // The header looks like Frame Name {, so skipping the 6-character prefix and the
                // last character leaves the name. For example, Frame Body { (12 characters) gives
                // Body, while the 7-character Frame { gives an empty name.
                if (line.Length > 7)
                    name = line.Substring(6, line.Length - 7).Trim();

                frame = BuildFrame(sr, name, lastFrame);

                // BuildFrame stopped on the matrix block's closing brace, so this scans on to a
                // mesh, a nested frame or this frame's own closing brace.
                line = sr.ReadLine().Trim();
                while ((line.StartsWith("Mesh ") == false) && (line.StartsWith("Frame ") == false) && (line.StartsWith("}") == false))
                    line = sr.ReadLine().Trim();

                if (line.StartsWith("Mesh "))
                {
                    if (frame.mesh_data != null)
                        throw new Exception("DrasaTecUtilities 24 : not supporting multiple meshes");
                    frame.mesh_data = ParseMesh(sr);
                    line = sr.ReadLine().Trim();
                }

                // A Frame line found next becomes a child of this frame, unless closing braces
                // below first move lastFrame back up.
                lastFrame = frame;

                // Each closing brace closes one level. For example, two } lines after a leaf frame
                // move lastFrame from the leaf to its grandparent; blank lines are skipped.
                while (line == "}" || line == "") // to pull up a level
                {
                    if (line == "}")
                        lastFrame = lastFrame.parent;

                    if (sr.EndOfStream && lastFrame == rootFrame)
                        break;

                    line = sr.ReadLine().Trim();
                }

                if (sr.EndOfStream && lastFrame == rootFrame)
                    break;
            }

            sr.Close();

            return rootFrame;
        }

        /// <summary>
        /// Appends the frame at the end of the parent's child chain (first_child, then sibling
        /// links), so children keep file order. Expects all 16 matrix values on the line after
        /// FrameTransformMatrix and returns with the reader on that block's closing brace.
        /// </summary>
        private static FrameInfo BuildFrame(StreamReader sr, string name, FrameInfo parent)
        {
            FrameInfo frame = new FrameInfo();
            frame.parent = parent;
            if (parent.first_child == null)
                parent.first_child = frame;
            else
            {
                FrameInfo sibling = parent.first_child;
                while (sibling.sibling != null)
                    sibling = sibling.sibling;
                sibling.sibling = frame;
            }

            frame.name = name;
            if (name != "")
                last_good_name = name;

            string line = "";
            while (line.StartsWith("FrameTransformMatrix") == false)
                line = sr.ReadLine().Trim();

            line = sr.ReadLine().Trim();
            // Drops the two trailing terminator characters before the 16 comma-separated values
            // are parsed.
            line = line.Substring(0, line.Length - 2);
            frame.transform = ParseMatrix(line);

            while (line != "}")
                line = sr.ReadLine().Trim();

            return frame;
        }

        /// <summary>
        /// Called just past a Mesh header: reads positions and triangle faces, then loops over
        /// sub-blocks until the Mesh block's closing brace, then builds pooled VertexData objects.
        /// Sub-blocks are handled in file order, so a vertex split caused by normals affects only
        /// the blocks that come after them.
        /// </summary>
        private static MeshData ParseMesh(StreamReader sr)
        {
            MeshData meshData = new MeshData();
            meshData.name = last_good_name;

            float[][] verts = ParseStructureType_A(sr, 3);

            float[][] normals = null;
            float[][] colors = null;
            float[][] texCoords = null;

            int[] index_copy = null;
            SkinWeightInfo skinInfo = null;
            int[] material_list = null;

            // indices
            string line = sr.ReadLine().Trim();
            // The count line ends in one separator, which is dropped before parsing. Indices are
            // stored as shorts, so a value above 32767 makes short.Parse throw.
            int face_count = int.Parse(line.Substring(0, line.Length - 1));
            meshData.indices = new short[face_count * 3];
            for (int i = 0; i < face_count; i++)
            {
                line = sr.ReadLine().Trim();
                string[] groups = line.Split(';');
                if (int.Parse(groups[0]) != 3)
                    throw new Exception("DrasaTecUtilities 25 : expecting triangles");
                string[] splits = groups[1].Split(',');
                meshData.indices[i * 3 + 0] = short.Parse(splits[0]);
                meshData.indices[i * 3 + 1] = short.Parse(splits[1]);
                meshData.indices[i * 3 + 2] = short.Parse(splits[2]);
            }

            line = sr.ReadLine().Trim();
            while (line != "}")
            {
                if (line.StartsWith("MeshNormals"))
                {
                    normals = ParseStructureType_A(sr, 3);

                    // When the counts match, normal i belongs to vertex i and the normal face list
                    // is skipped; otherwise every corner gets its own vertex. For example, two
                    // triangles sharing an edge over 4 vertices become 6 vertices with indices 0
                    // to 5. index_copy keeps each corner's original vertex, and the new entries
                    // reference the old position arrays rather than copies.
                    if (normals.Length != verts.Length) // we need to split verts to get separate normals
                    {
                        float[][] old_verts = verts;
                        verts = new float[meshData.indices.Length][];
                        index_copy = new int[meshData.indices.Length];
                        for (int i = 0; i < meshData.indices.Length; i++)
                        {
                            index_copy[i] = meshData.indices[i];
                            verts[i] = old_verts[meshData.indices[i]];
                            meshData.indices[i] = (short)i;
                        }

                        // look up normals as well 
                        line = sr.ReadLine().Trim();
                        int norm_index_count = int.Parse(line.Substring(0, line.Length - 1));
                        // The normal face list must have one entry per triangle. Since indices now
                        // equal corner numbers, corner i*3+j takes the normal named by the j-th
                        // index of face line i.
                        if (norm_index_count != (meshData.indices.Length / 3))
                            throw new Exception("Parser.X : normal count is off");
                        float[][] old_norms = normals;
                        normals = new float[verts.Length][];
                        for (int i = 0; i < meshData.indices.Length / 3; i++)
                        {
                            short[] norm_ind = new short[3];
                            short[] vert_ind = new short[3];

                            line = sr.ReadLine().Trim();
                            string[] groups = line.Split(';');
                            if (int.Parse(groups[0]) != 3)
                                throw new Exception("DrasaTecUtilities 2sd5 : expecting triangles");
                            string[] splits = groups[1].Split(',');
                            norm_ind[0] = short.Parse(splits[0]);
                            norm_ind[1] = short.Parse(splits[1]);
                            norm_ind[2] = short.Parse(splits[2]);

                            vert_ind[0] = meshData.indices[i * 3 + 0];
                            vert_ind[1] = meshData.indices[i * 3 + 1];
                            vert_ind[2] = meshData.indices[i * 3 + 2];
                            for (int j = 0; j < 3; j++)
                                normals[vert_ind[j]] = old_norms[norm_ind[j]];
                        }
                    }

                    // skip the faces
                    while (line != "}")
                        line = sr.ReadLine().Trim();
                }
                else if (line.StartsWith("MeshVertexColors"))
                {
                    // Each color line holds five values, of which only values 1 to 3 are kept per
                    // vertex later. Colors are refused once vertices were split, since nothing
                    // remaps them to the new corners.
                    colors = ParseStructureType_A(sr, 5);
                    if (index_copy != null)
                        throw new Exception("Colors not enabled for optimized mesh");
                    while (line != "}")
                        line = sr.ReadLine().Trim();
                }
                else if (line.StartsWith("MeshTextureCoords"))
                {
                    texCoords = ParseStructureType_A(sr, 2);
                    // After a split, texture coordinates are remapped through index_copy, so
                    // corner i gets the coordinates of its original vertex.
                    if (index_copy != null)
                    {
                        float[][] old_tex = texCoords;
                        texCoords = new float[index_copy.Length][];
                        for (int i = 0; i < index_copy.Length; i++)
                            texCoords[i] = old_tex[index_copy[i]];
                    }
                    while (line != "}")
                        line = sr.ReadLine().Trim();
                }
                else if (line.StartsWith("XSkinMeshHeader"))
                {
                    // Skin weights are read per original vertex and cannot follow a split, so a
                    // split mesh with a skin header throws.
                    if (index_copy != null)
                        throw new Exception("skin weights not enabled for optimized mesh");
                    skinInfo = ParseSkinWeights(sr, verts.Length);
                }
                else if (line.StartsWith("MeshMaterialList"))
                    material_list = ParseMaterials(sr);
                else if (line.StartsWith("FVFData"))
                {
                    while (line != "}")
                        line = sr.ReadLine().Trim();
                }
                else if (line.Length != 0)
                {
                    // Any other named block is skipped by brace counting. Depth starts at 1 for
                    // the brace on its header line, so that header must open the block on the same
                    // line.
                    int depth = 1;
                    while (depth > 0)
                    {
                        line = sr.ReadLine().Trim();
                        foreach (char c in line)
                        {
                            if (c == '{')
                                depth++;
                            else if (c == '}')
                                depth--;
                        }
                    }
                }

                line = sr.ReadLine().Trim();
            }

            meshData.vertices = new VertexData[verts.Length];
            for (int i = 0; i < verts.Length; i++)
            {
                // position is always replaced here; normal and texCoords are replaced only when
                // the file supplied them.
                meshData.vertices[i] = VertexData.GetVertexData();  // reuse a recycled vertex

                meshData.vertices[i].position = Vector3Class.Create(verts[i][0], verts[i][1], verts[i][2]);
                if (normals != null)
                    meshData.vertices[i].normal = Vector3Class.Create(normals[i][0], normals[i][1], normals[i][2]);
                if (texCoords != null)
                    meshData.vertices[i].texCoords = new Vector2Class(texCoords[i][0], texCoords[i][1]);
                if (skinInfo != null)
                {
                    meshData.vertices[i].bone_indices = skinInfo.bone_indices[i];
                    float[] w = skinInfo.bone_weights[i];
                    // Only positive weights are summed, so the -1 placeholders of unused slots are
                    // ignored. For example, slots 0.3, 0.3, -1, -1 give a total of 0.6 and become
                    // 0.5, 0.5, with the unused slots still negative.
                    float total = 0.0f;
                    for (int j = 0; j < 4; j++)
                    {
                        if (w[j] > 0.0f)
                            total += w[j];
                    }
                    // A vertex with no positive weight gets full weight on slot 0.
                    if (total < 0.0001f)
                    {
                        total = 1.0f;
                        w[0] = 1.0f;
                    }
                    for (int j = 0; j < 4; j++)
                        w[j] = w[j] / total;
                    meshData.vertices[i].bone_weights = w;
                }
                if (colors != null)
                    meshData.vertices[i].color = new float[] { colors[i][1], colors[i][2], colors[i][3] }; // the entire set is : colors[i][0], colors[i][1], colors[i][2], colors[i][3]; and we might use it
            }

            if (skinInfo != null)
            {
                meshData.bone_names = skinInfo.bone_names;
                meshData.bone_transforms = skinInfo.bone_matrices;
            }
            // Only single-material meshes are accepted: any face using a material other than 0
            // throws.
            if (material_list != null)
            {
                for (int i = 0; i < material_list.Length; i++)
                {
                    if (material_list[i] != 0)
                        throw new Exception("todo : split meshes on materials");
                }
            }

            return meshData;
        }

        /// <summary>
        /// Called just past the XSkinMeshHeader line. The header's first value caps influences per
        /// vertex at 4, its second line is skipped, and its third gives the number of SkinWeights
        /// blocks. Each block puts its bone index and weight into the next free slot of every
        /// vertex it lists. Returns on the last block's closing brace.
        /// </summary>
        private static SkinWeightInfo ParseSkinWeights(StreamReader sr, int total_vertex_count)
        {
            SkinWeightInfo skinInfo = new SkinWeightInfo();
            skinInfo.bone_weights = new float[total_vertex_count][];
            skinInfo.bone_indices = new short[total_vertex_count][];
            for (int i = 0; i < skinInfo.bone_weights.Length; i++)
            {
                // -1 marks an empty slot in both arrays; slots fill from 0 upward.
                skinInfo.bone_weights[i] = new float[] { -1.0f, -1.0f, -1.0f, -1.0f }; // temp value
                skinInfo.bone_indices[i] = new short[] { -1, -1, -1, -1 }; // invalid value
            }

            string line = sr.ReadLine().Trim();
            int k = int.Parse(line.Substring(0, line.Length - 1));
            if (k > 4)
                throw new Exception("DrasaTecUtilities 27 : too many weighhts");
            line = sr.ReadLine().Trim();
            line = sr.ReadLine().Trim();
            int skin_count = int.Parse(line.Substring(0, line.Length - 1));
            skinInfo.bone_names = new string[skin_count];
            skinInfo.bone_matrices = new MatrixClass[skin_count];

            for (int j = 0; j < skin_count; j++)
            {
                while (line.StartsWith("SkinWeights ") == false)
                    line = sr.ReadLine().Trim();

                line = sr.ReadLine().Trim();
                // Strips the leading quote and the trailing quote plus separator, so a 6-character
                // line holding Hip in quotes with a semicolon becomes Hip.
                skinInfo.bone_names[j] = line.Substring(1, line.Length - 3);
                line = sr.ReadLine().Trim();
                int vertcount = int.Parse(line.Substring(0, line.Length - 1));
                int[] vert_indices = new int[vertcount];
                for (int i = 0; i < vertcount; i++)
                {
                    line = sr.ReadLine().Trim();
                    vert_indices[i] = int.Parse(line.Substring(0, line.Length - 1));
                }
                for (int i = 0; i < vertcount; i++)
                {
                    line = sr.ReadLine().Trim();
                    float w = float.Parse(line.Substring(0, line.Length - 1), System.Globalization.NumberFormatInfo.InvariantInfo);
                    int ver = vert_indices[i];

                    int this_vert_count = 0;
                    // Finds the first free slot: this_vert_count becomes the number of filled
                    // slots, for example 2 when slots 0 and 1 hold bones. A fifth bone on one
                    // vertex would index past the four slots and throw.
                    for (int m = 0; m < 4; m++)
                    {
                        if (skinInfo.bone_indices[ver][m] < 0)
                            break;
                        this_vert_count = m + 1;
                    }
                    skinInfo.bone_indices[ver][this_vert_count] = (short)j;
                    skinInfo.bone_weights[ver][this_vert_count] = w;
                }

                line = sr.ReadLine().Trim();
                skinInfo.bone_matrices[j] = ParseMatrix(line.Substring(0, line.Length - 2));
            }

            while (line != "}")
                line = sr.ReadLine().Trim();

            return skinInfo;
        }


        /// <summary>
        /// Reads a count line, then that many lines of floatsPerLine numbers, and returns one array
        /// per line. Each line is split on ';' with empty pieces dropped. If that gives too few
        /// pieces (for example, 0.5,0.25; yields one), the line is split on ',' as well. Extra
        /// pieces are ignored, and the invariant culture makes '.' the decimal mark.
        /// </summary>
        private static float[][] ParseStructureType_A(StreamReader sr, int floatsPerLine)
        {
            float[][] verts;

            string line = sr.ReadLine().Trim();
            int lineCount = int.Parse(line.Substring(0, line.Length - 1));

            verts = new float[lineCount][];
            for (int i = 0; i < lineCount; i++)
            {
                try
                {
                    verts[i] = new float[floatsPerLine];
                    line = sr.ReadLine().Trim();

                    string[] groups = line.Split(';');

                    List<string> splits = new List<string>();
                    for (int k = 0; k < groups.Length; k++)
                    {
                        if (!string.IsNullOrEmpty(groups[k]))
                            splits.Add(groups[k]);
                    }

                    groups = splits.ToArray();

                    if (groups.Length < floatsPerLine)
                    {
                        string temp = line.Replace(';', ',');
                        groups = temp.Split(',');

                        splits = new List<string>();
                        for (int k = 0; k < groups.Length; k++)
                        {
                            if (!string.IsNullOrEmpty(groups[k]))
                                splits.Add(groups[k]);
                        }

                        groups = splits.ToArray();
                    }

                    for (int j = 0; j < floatsPerLine; j++)
                        verts[i][j] = float.Parse(groups[j], System.Globalization.NumberFormatInfo.InvariantInfo);
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
            return verts;
        }

        /// <summary>
        /// Called just past the MeshMaterialList header: skips the material count line and reads
        /// one material index per face. It then skips the rest of the list, including any nested
        /// Material blocks, by brace counting.
        /// </summary>
        private static int[] ParseMaterials(StreamReader sr)
        {
            string line = sr.ReadLine().Trim();
            line = sr.ReadLine().Trim();
            int i = int.Parse(line.Substring(0, line.Length - 1));
            int[] mats = new int[i];
            for (int j = 0; j < i; j++)
            {
                line = sr.ReadLine().Trim();
                mats[j] = int.Parse(line.Substring(0, line.Length - 1));
            }
            int depth = 1;
            while (depth > 0)
            {
                line = sr.ReadLine().Trim();
                foreach (char c in line)
                {
                    if (c == '{')
                        depth++;
                    else if (c == '}')
                        depth--;
                }
            }
            return mats;
        }

        /// <summary>
        /// Expects 16 comma-separated values, stored in reading order: the first four go to row 1
        /// (M11 to M14), the next four to row 2, and so on. Fewer than 16 values throws.
        /// </summary>
        private static MatrixClass ParseMatrix(string line)
        {
            MatrixClass m = MatrixClass.Create();

            string[] sa = line.Split(',');

            m.M11 = float.Parse(sa[0], System.Globalization.NumberFormatInfo.InvariantInfo);
            m.M12 = float.Parse(sa[1], System.Globalization.NumberFormatInfo.InvariantInfo);
            m.M13 = float.Parse(sa[2], System.Globalization.NumberFormatInfo.InvariantInfo);
            m.M14 = float.Parse(sa[3], System.Globalization.NumberFormatInfo.InvariantInfo);

            m.M21 = float.Parse(sa[4], System.Globalization.NumberFormatInfo.InvariantInfo);
            m.M22 = float.Parse(sa[5], System.Globalization.NumberFormatInfo.InvariantInfo);
            m.M23 = float.Parse(sa[6], System.Globalization.NumberFormatInfo.InvariantInfo);
            m.M24 = float.Parse(sa[7], System.Globalization.NumberFormatInfo.InvariantInfo);

            m.M31 = float.Parse(sa[8], System.Globalization.NumberFormatInfo.InvariantInfo);
            m.M32 = float.Parse(sa[9], System.Globalization.NumberFormatInfo.InvariantInfo);
            m.M33 = float.Parse(sa[10], System.Globalization.NumberFormatInfo.InvariantInfo);
            m.M34 = float.Parse(sa[11], System.Globalization.NumberFormatInfo.InvariantInfo);

            m.M41 = float.Parse(sa[12], System.Globalization.NumberFormatInfo.InvariantInfo);
            m.M42 = float.Parse(sa[13], System.Globalization.NumberFormatInfo.InvariantInfo);
            m.M43 = float.Parse(sa[14], System.Globalization.NumberFormatInfo.InvariantInfo);
            m.M44 = float.Parse(sa[15], System.Globalization.NumberFormatInfo.InvariantInfo);

            return m;
        }
    }
}
