/*
 * Builds meshes and stores them in the inherited collection, returning the slot index that callers
 * pass to the indexer. CreateMesh wraps caller-supplied vertex bytes and 16-bit indices in a
 * MyMesh on the current device. The shape builders each fill a MeshData with one unshared vertex
 * per triangle corner and sequential indices, then register it through
 * MeshData3D.AddMeshToDeviceManager and return that call's result. The sphere and cone builders
 * share the scratch points pt1 to pt4 held in instance fields. DisposalCheck later frees slots
 * nobody references.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GXVector3 = Microsoft.Xna.Framework.Vector3;
using GXColor = Microsoft.Xna.Framework.Color;
using EvteLor.Definitions.MadMesh;
using Utilities;
using EvteLor.Rendering.MadMesh3D;
using VertexElement = Microsoft.Xna.Framework.Graphics.VertexElement;

namespace EvteLor.Rendering.DeviceManager.MadMeshManager
{
    partial class MeshManager : Mad3DCollection
    {
        /// <summary>
        /// Temporary Vector3 Values
        /// </summary>
        private Base3DWrappers.Vector3Class pt1 = Base3DWrappers.Vector3Class.Create();
        /// <summary>
        /// Scratch corners for the sphere and cone builders. Each cell overwrites all four and
        /// copies them into vertices before the next cell, so they carry nothing between calls and
        /// are shared by every build on this instance.
        /// </summary>
        private Base3DWrappers.Vector3Class pt2 = Base3DWrappers.Vector3Class.Create();
        private Base3DWrappers.Vector3Class pt3 = Base3DWrappers.Vector3Class.Create();
        private Base3DWrappers.Vector3Class pt4 = Base3DWrappers.Vector3Class.Create();
        /// <summary>
        /// Mesh Manager Constructor.
        /// </summary>
        public MeshManager(string dir)
            : base(dir)
        {
            // Meshes use the "mom" extension. Unlike EffectManager, this leaves DisposeRefZero at
            // whatever the base class sets, and DisposalCheck depends on that flag.
            FileExtension = "mom";
        }
        /// <summary>
        /// Returns Meshs with a specified index.
        /// </summary>
        /// <param name="index">Mesh index.</param>
        /// <returns>Mesh.</returns>
        public MyMesh this[int index]{get{return ((MadMesh)GetObject(index)).Mesh;}}
        /// <summary>
        /// Creates a Mesh.
        /// </summary>
        /// <param name="name">Name of Mesh.</param>
        /// <param name="numFaces">Number of Faces in Mesh.</param>
        /// <param name="numVertices">Number of Vertices in Mesh.</param>
        /// <param name="vertexStride">Stride of Mesh.</param>
        /// <param name="Vertices">Vertices in Mesh.</param>
        /// <param name="VerticesOffset">Vertices Offset in Mesh.</param>
        /// <param name="VerticesLength">Vertices Length in Mesh.</param>
        /// <param name="Indices">Indices in Mesh.</param>
        /// <param name="IndicesOffset">Indices Offset in Mesh.</param>
        /// <param name="IndicesLength">Indices Length in Mesh.</param>
        /// <returns>Index of New Mesh.</returns>
        public int CreateMesh(string name, int InstanceCount, int numFaces, int numVertices, int vertexStride, VertexElement[] VerticeFormat, byte[] Vertices, int VerticesOffset, int VerticesLength, short[] Indices, int IndicesOffset, int IndicesLength)
        {
            // Every creation method here throws DeviceLostException when no device is held, before
            // any mesh data is built or anything is inserted into the collection.
            if (_device == null)
                throw new Microsoft.Xna.Framework.Graphics.DeviceLostException();

            // VerticesLength is a byte count that MyMesh divides by vertexStride to size its
            // vertex buffer, while InstanceCount × numFaces × 3 sizes its index buffer. The new
            // MyMesh is wrapped as a MadMesh and its slot index is returned.
            MyMesh mesh = new MyMesh(InstanceCount, numFaces, numVertices, vertexStride, VerticeFormat, _device, Vertices, VerticesOffset, VerticesLength, Indices, IndicesOffset, IndicesLength);
            return InsertObject(new MadMesh(name, mesh));
        }
        /// <summary>
        /// Creates a Sphere Mesh.
        /// </summary>
        /// <param name="DeviceManager">Device Manager of Xbox 360 Device.</param>
        /// <param name="name">Name of Mesh.</param>
        /// <param name="radius">Radius of Sphere.</param>
        /// <param name="slices">Horizontal slices.</param>
        /// <param name="stacks">Vertical stacks.</param>
        /// <returns>Index of Sphere Mesh.</returns>
        public int CreateSphereMesh(DeviceManager DeviceManager, string name, float radius, int slices, int stacks)
        {
            if (_device == null)
                throw new Microsoft.Xna.Framework.Graphics.DeviceLostException();

            MeshData mdata = new MeshData();
            mdata.name = name;
            // Each of the stacks × slices cells emits two triangles with six unshared vertices, so
            // both arrays hold exactly 6 × slices × stacks entries; slices 8 and stacks 4 give
            // 192.
            mdata.vertices = new VertexData[6 * slices * stacks];
            mdata.indices = new short[6 * slices * stacks];

            int vertexIndex = 0;

            // vstep walks latitude from the south pole (-π/2) to the north pole (π/2) in stacks
            // steps, and hstep walks longitude once around in slices steps.
            float vstep = FloatMath.PI / stacks;
            float hstep = 2.0f * FloatMath.PI / slices;

            float vrad = -FloatMath.PI / 2.0f;
            // z and ztNextPrev hold the previous ring's height and radius, and zn and ztNext hold
            // the current ring's. Starting them at -radius and 0 collapses the first stack's lower
            // ring to the south pole point.
            float z = -radius;
            float zn = -radius;
            float ztNext = 0;
            float ztNextPrev = 0;
            float htrad = 0;
            float htPrev = 0;

            // Each stack is one band between two consecutive latitude rings.
            for (int i = 0; i < stacks; i++)
            {
                // The angle advances before use, so the last stack reaches π/2, where sin gives
                // radius and cos gives about zero, closing the top at the north pole. Example with
                // radius 1 and stacks 2: stack 0 has its upper ring at angle 0 (height 0, ring
                // radius 1), and stack 1 has it at π/2 (height 1, ring radius about 0).
                vrad += vstep;

                // The current ring becomes the previous one before the new ring is computed.
                // Height goes into Y, so the sphere's poles lie on the Y axis.
                z = zn;
                zn = radius * FloatMath.Sin(vrad);

                ztNextPrev = ztNext;

                ztNext = radius * FloatMath.Cos(vrad);

                // Longitude restarts at 0 for each stack; htPrev and htrad bound the current cell.
                htrad = 0.0f;

                for (int j = 0; j < slices; j++)
                {
                    htPrev = htrad;
                    htrad += hstep;

                    // pt1 and pt2 lie on the upper ring at the cell's end and start longitudes,
                    // and pt3 and pt4 lie on the lower ring at the same longitudes.
                    pt1.SetValue(
                      ztNext * FloatMath.Sin(htrad),
                      zn,
                      ztNext * FloatMath.Cos(htrad)
                      );

                    pt2.SetValue(
                      ztNext * FloatMath.Sin(htPrev),
                      zn,
                      ztNext * FloatMath.Cos(htPrev)
                      );


                    pt3.SetValue(
                        ztNextPrev * FloatMath.Sin(htrad),
                        z,
                        ztNextPrev * FloatMath.Cos(htrad)
                      );

                    pt4.SetValue(
                        ztNextPrev * FloatMath.Sin(htPrev),
                        z,
                        ztNextPrev * FloatMath.Cos(htPrev)
                      );

                    // The triangles pt1-pt2-pt3 and pt3-pt2-pt4 cover the quad between the two
                    // rings. All texture coordinates are zero, and each normal is a copy of the
                    // position, pointing away from the center.
                    mdata.vertices[vertexIndex] = VertexData.GetVertexData();
                    mdata.vertices[vertexIndex].position.SetValue(pt1);
                    mdata.vertices[vertexIndex].texCoords.SetValue(0, 0);
                    mdata.vertices[vertexIndex].normal.SetValue(mdata.vertices[vertexIndex].position);
                    // Indices are vertex positions cast to short, so totals above 32767 wrap to
                    // negatives. 6 × slices × stacks must stay at or below that value; 74 × 74
                    // already gives 32856.
                    mdata.indices[vertexIndex] = (short)vertexIndex;
                    vertexIndex++;

                    mdata.vertices[vertexIndex] = VertexData.GetVertexData();
                    mdata.vertices[vertexIndex].position.SetValue(pt2);
                    mdata.vertices[vertexIndex].texCoords.SetValue(0, 0);
                    mdata.vertices[vertexIndex].normal.SetValue(mdata.vertices[vertexIndex].position);
                    mdata.indices[vertexIndex] = (short)vertexIndex;
                    vertexIndex++;

                    mdata.vertices[vertexIndex] = VertexData.GetVertexData();
                    mdata.vertices[vertexIndex].position.SetValue(pt3);
                    mdata.vertices[vertexIndex].texCoords.SetValue(0, 0);
                    mdata.vertices[vertexIndex].normal.SetValue(mdata.vertices[vertexIndex].position);
                    mdata.indices[vertexIndex] = (short)vertexIndex;
                    vertexIndex++;

                    mdata.vertices[vertexIndex] = VertexData.GetVertexData();
                    mdata.vertices[vertexIndex].position.SetValue(pt3);
                    mdata.vertices[vertexIndex].texCoords.SetValue(0, 0);
                    mdata.vertices[vertexIndex].normal.SetValue(mdata.vertices[vertexIndex].position);
                    mdata.indices[vertexIndex] = (short)vertexIndex;
                    vertexIndex++;

                    mdata.vertices[vertexIndex] = VertexData.GetVertexData();
                    mdata.vertices[vertexIndex].position.SetValue(pt2);
                    mdata.vertices[vertexIndex].texCoords.SetValue(0, 0);
                    mdata.vertices[vertexIndex].normal.SetValue(mdata.vertices[vertexIndex].position);
                    mdata.indices[vertexIndex] = (short)vertexIndex;
                    vertexIndex++;

                    mdata.vertices[vertexIndex] = VertexData.GetVertexData();
                    mdata.vertices[vertexIndex].position.SetValue(pt4);
                    mdata.vertices[vertexIndex].texCoords.SetValue(0, 0);
                    mdata.vertices[vertexIndex].normal.SetValue(mdata.vertices[vertexIndex].position);
                    mdata.indices[vertexIndex] = (short)vertexIndex;
                    vertexIndex++;
                }
            }

            // The filled arrays go to MeshData3D, and the index it reports after registering with
            // the DeviceManager is returned.
            MeshData3D mesh = new MeshData3D(mdata);
            return mesh.AddMeshToDeviceManager(DeviceManager);
        }
        /// <summary>
        /// Creates a Plane Mesh.
        /// </summary>
        /// <param name="DeviceManager">Device Manager of Xbox 360 Device.</param>
        /// <param name="name">Name of Mesh.</param>
        /// <param name="x_size">Width of Plane Mesh.</param>
        /// <param name="y_size">Height of Plane Mesh.</param>
        /// <returns>Index of Plane Mesh.</returns>
        public int CreatePlaneMesh(DeviceManager DeviceManager, string name, float x_size, float y_size)
        {
            if (_device == null)
                throw new Microsoft.Xna.Framework.Graphics.DeviceLostException();

            MeshData mdata = new MeshData();
            mdata.name = name;
            // The plane is centered on the origin in the XY plane at z = 0 and faces +Z; x_size 4
            // and y_size 2 give corners at (±2, ±1).
            float half_x = x_size / 2;
            float half_y = y_size / 2;

            mdata.vertices = new VertexData[6];
            mdata.indices = new short[6];


            // Vertices 0-2 form the lower-left triangle and 3-5 the upper-right one. The two
            // corners on the shared diagonal are stored twice rather than indexed twice.
            mdata.vertices[0] = VertexData.GetVertexData();
            mdata.vertices[0].position.SetValue(-half_x, -half_y, 0);
            mdata.indices[0] = 0;
            // V runs against Y: the bottom edge (-half_y) gets v = 1 and the top edge gets v = 0,
            // while u runs from 0 on the left to 1 on the right.
            mdata.vertices[0].texCoords.SetValue(0.0f, 1.0f);
            mdata.vertices[0].normal.SetValue(0.0f, 0.0f, 1.0f);

            mdata.vertices[1] = VertexData.GetVertexData();
            mdata.vertices[1].position.SetValue(half_x, -half_y, 0);
            mdata.indices[1] = 1;
            mdata.vertices[1].texCoords.SetValue(1.0f, 1.0f);
            mdata.vertices[1].normal.SetValue(0.0f, 0.0f, 1.0f);

            mdata.vertices[2] = VertexData.GetVertexData();
            mdata.vertices[2].position.SetValue(-half_x, half_y, 0);
            mdata.indices[2] = 2;
            mdata.vertices[2].texCoords.SetValue(0.0f, 0.0f);
            mdata.vertices[2].normal.SetValue(0.0f, 0.0f, 1.0f);

            mdata.vertices[3] = VertexData.GetVertexData();
            mdata.vertices[3].position.SetValue(half_x, -half_y, 0);
            mdata.indices[3] = 3;
            mdata.vertices[3].texCoords.SetValue(1.0f, 1.0f);
            mdata.vertices[3].normal.SetValue(0.0f, 0.0f, 1.0f);

            mdata.vertices[4] = VertexData.GetVertexData();
            mdata.vertices[4].position.SetValue(half_x, half_y, 0);
            mdata.indices[4] = 4;
            mdata.vertices[4].texCoords.SetValue(1.0f, 0.0f);
            mdata.vertices[4].normal.SetValue(0.0f, 0.0f, 1.0f);

            mdata.vertices[5] = VertexData.GetVertexData();
            mdata.vertices[5].position.SetValue(-half_x, half_y, 0);
            mdata.indices[5] = 5;
            mdata.vertices[5].texCoords.SetValue(0.0f, 0.0f);
            mdata.vertices[5].normal.SetValue(0.0f, 0.0f, 1.0f);

            MeshData3D mesh = new MeshData3D(mdata);
            return mesh.AddMeshToDeviceManager(DeviceManager);
        }
        /// <summary>
        /// Creates a Grid Mesh.
        /// </summary>
        /// <param name="DeviceManager">Device Manager of Xbox 360 Device.</param>
        /// <param name="name">Name of Mesh.</param>
        /// <param name="x_size">Width of Grid Mesh.</param>
        /// <param name="y_size">Height of Grid Mesh.</param>
        /// <param name="columns">Horizontal Columns.</param>
        /// <param name="rows">Vertical Rows.</param>
        /// <returns>Index of Grid Mesh.</returns>
        public int CreateGridMesh(DeviceManager DeviceManager, string name, float x_size, float y_size, int columns, int rows)
        {
            if (_device == null)
                throw new Microsoft.Xna.Framework.Graphics.DeviceLostException();

            MeshData mdata = new MeshData();
            mdata.name = name;

            // Lists are used because the line count comes from a float loop rather than a formula.
            // cnt is a short that serves as both list position and index value.
            List<short> indices = new List<short>();
            List<VertexData> vertices = new List<VertexData>();
            short cnt = 0;

            // Dividing by columns + 1 and looping until x passes x_size/2 + x_step places vertical
            // lines at both edges plus the interior ones. Example: x_size 2 and columns 1 give
            // x_step 1 and lines at x = -1, 0 and 1. Because x accumulates in float, steps that
            // are not exactly representable can move the final comparison.
            float x_step = x_size / (columns + 1);
            for(float x = -x_size/2; x < x_size/2+x_step;x+= x_step)
            {
                // Each line is one zero-area triangle made of the bottom, top and bottom points at
                // the same x, spanning y = -y_size/2 to y_size/2.
                vertices.Add(VertexData.GetVertexData());
                vertices[cnt].position.SetValue(x, -y_size / 2, 0);
                vertices[cnt].texCoords.SetValue(0, 0);
                vertices[cnt].normal.SetValue(0.0f, 0.0f, 1.0f);
                indices.Add(cnt);
                cnt++;

                vertices.Add(VertexData.GetVertexData());
                vertices[cnt].position.SetValue(x, y_size / 2, 0);
                vertices[cnt].texCoords.SetValue(0, 0);
                vertices[cnt].normal.SetValue(0.0f, 0.0f, 1.0f);
                indices.Add(cnt);
                cnt++;

                vertices.Add(VertexData.GetVertexData());
                vertices[cnt].position.SetValue(x, -y_size / 2, 0);
                vertices[cnt].texCoords.SetValue(0, 0);
                vertices[cnt].normal.SetValue(0.0f, 0.0f, 1.0f);
                indices.Add(cnt);
                cnt++;
            }

            // Horizontal lines are built the same way: y_step = y_size / (rows + 1), and each
            // triangle is left edge, right edge, left edge at one y.
            float y_step = y_size / (rows + 1);
            for(float y = -y_size / 2; y < y_size / 2 + y_step; y += y_step)
            {
                vertices.Add(VertexData.GetVertexData());
                vertices[cnt].position.SetValue(-x_size / 2, y, 0);
                vertices[cnt].texCoords.SetValue(0, 0);
                vertices[cnt].normal.SetValue(0.0f, 0.0f, 1.0f);
                indices.Add(cnt);
                cnt++;

                vertices.Add(VertexData.GetVertexData());
                vertices[cnt].position.SetValue(x_size / 2, y, 0);
                vertices[cnt].texCoords.SetValue(0, 0);
                vertices[cnt].normal.SetValue(0.0f, 0.0f, 1.0f);
                indices.Add(cnt);
                cnt++;

                vertices.Add(VertexData.GetVertexData());
                vertices[cnt].position.SetValue(-x_size / 2, y, 0);
                vertices[cnt].texCoords.SetValue(0, 0);
                vertices[cnt].normal.SetValue(0.0f, 0.0f, 1.0f);
                indices.Add(cnt);
                cnt++;
            }

            // Vertical-line vertices come first and horizontal-line vertices follow, matching the
            // order in which cnt assigned their indices.
            mdata.vertices = vertices.ToArray();
            mdata.indices = indices.ToArray();

            MeshData3D mesh = new MeshData3D(mdata);
            return mesh.AddMeshToDeviceManager(DeviceManager);
        }
        /// <summary>
        /// Builds the same six-vertex plane as CreatePlaneMesh, but forwards InstanceCount to the
        /// AddMeshToDeviceManager overload when registering it.
        /// </summary>
        internal int CreateInstancedPlaneMesh(DeviceManager DeviceManager, string name, float x_size, int y_size, int InstanceCount)
        {
            if (_device == null)
                throw new Microsoft.Xna.Framework.Graphics.DeviceLostException();

            MeshData mdata = new MeshData();
            mdata.name = name;
            float half_x = x_size / 2;
            // y_size is an int here, so dividing by 2f keeps the fraction: y_size 3 gives half_y
            // 1.5, where integer division would give 1.
            float half_y = y_size / 2f;

            mdata.vertices = new VertexData[6];
            mdata.indices = new short[6];
            
            mdata.vertices[0] = VertexData.GetVertexData();
            mdata.vertices[0].position.SetValue(-half_x, -half_y, 0);
            mdata.indices[0] = 0;
            mdata.vertices[0].texCoords.SetValue(0.0f, 1.0f);
            mdata.vertices[0].normal.SetValue(0.0f, 0.0f, 1.0f);

            mdata.vertices[1] = VertexData.GetVertexData();
            mdata.vertices[1].position.SetValue(half_x, -half_y, 0);
            mdata.indices[1] = 1;
            mdata.vertices[1].texCoords.SetValue(1.0f, 1.0f);
            mdata.vertices[1].normal.SetValue(0.0f, 0.0f, 1.0f);

            mdata.vertices[2] = VertexData.GetVertexData();
            mdata.vertices[2].position.SetValue(-half_x, half_y, 0);
            mdata.indices[2] = 2;
            mdata.vertices[2].texCoords.SetValue(0.0f, 0.0f);
            mdata.vertices[2].normal.SetValue(0.0f, 0.0f, 1.0f);

            mdata.vertices[3] = VertexData.GetVertexData();
            mdata.vertices[3].position.SetValue(half_x, -half_y, 0);
            mdata.indices[3] = 3;
            mdata.vertices[3].texCoords.SetValue(1.0f, 1.0f);
            mdata.vertices[3].normal.SetValue(0.0f, 0.0f, 1.0f);

            mdata.vertices[4] = VertexData.GetVertexData();
            mdata.vertices[4].position.SetValue(half_x, half_y, 0);
            mdata.indices[4] = 4;
            mdata.vertices[4].texCoords.SetValue(1.0f, 0.0f);
            mdata.vertices[4].normal.SetValue(0.0f, 0.0f, 1.0f);

            mdata.vertices[5] = VertexData.GetVertexData();
            mdata.vertices[5].position.SetValue(-half_x, half_y, 0);
            mdata.indices[5] = 5;
            mdata.vertices[5].texCoords.SetValue(0.0f, 0.0f);
            mdata.vertices[5].normal.SetValue(0.0f, 0.0f, 1.0f);

            MeshData3D mesh = new MeshData3D(mdata);
            return mesh.AddMeshToDeviceManager(DeviceManager, InstanceCount);
        }
        /// <summary>
        /// Creates a Cone Mesh.
        /// </summary>
        /// <param name="DeviceManager">Device Manager of Xbox 360 Device.</param>
        /// <param name="name">Name of Mesh.</param>
        /// <param name="radius">Radius of Cone.</param>
        /// <param name="length">Length of Cone.</param>
        /// <param name="slices">Horizontal slices.</param>
        /// <param name="stacks">Vertical stacks.</param>
        /// <returns>Index of Cone Mesh.</returns>
        public int CreateConeMesh(DeviceManager DeviceManager, string name, float radius, float length, int slices, int stacks)
        {
            if (_device == null)
                throw new Microsoft.Xna.Framework.Graphics.DeviceLostException();

            MeshData mdata = new MeshData();
            mdata.name = name;
            // There are two parts of stacks × slices cells each, the side and the flat cap, at six
            // vertices per cell; slices 8 and stacks 4 give 384 vertices.
            mdata.vertices = new VertexData[6 * slices * stacks * 2];
            mdata.indices = new short[6 * slices * stacks * 2];

            int vertexIndex = 0;

            // The side runs along Z from -length/2 to length/2 in stacks steps, and htstep divides
            // a full turn into slices.
            float z = -length / 2;
            float zstep = length / stacks;
            float htstep = 2 * FloatMath.PI / slices;
            float radiusn = 0;

            float htrad;
            float htPrev;
            float zmax;
            float zmin;
            float radiusprev;
            for (int i = 0; i < stacks; i++)
            {
                // zmin keeps the lower ring's height before z advances to the upper ring.
                zmin = z;

                z += zstep;

                radiusprev = radiusn;
                // Ring radius grows linearly from 0 at z = -length/2 (the apex) to radius at z =
                // length/2. Example with length 2, radius 1 and stacks 2: zstep is 1. Stack 0
                // spans z from -1 to 0 with ring radius 0 to 0.5, and stack 1 spans 0 to 1 with
                // radius 0.5 to 1.
                radiusn = radius * (length / 2 + z) / length;
                htrad = 0;

                for (int j = 0; j < slices; j++)
                {
                    htPrev = htrad;
                    htrad += htstep;

                    // pt1 and pt3 are the upper ring at the end and start longitudes, and pt2 and
                    // pt4 are the lower ring. The triangles below still split each quad along the
                    // diagonal from the upper start corner to the lower end corner.
                    pt1.SetValue(
                        radiusn * FloatMath.Sin(htrad),
                        radiusn * FloatMath.Cos(htrad),
                        z
                      );

                    pt3.SetValue(
                        radiusn * FloatMath.Sin(htPrev),
                        radiusn * FloatMath.Cos(htPrev),
                        z
                      );


                    pt2.SetValue(
                        radiusprev * FloatMath.Sin(htrad),
                        radiusprev * FloatMath.Cos(htrad),
                        zmin
                      );

                    pt4.SetValue(
                        radiusprev * FloatMath.Sin(htPrev),
                        radiusprev * FloatMath.Cos(htPrev),
                        zmin
                      );


                    // Side normals are copies of the position, as in the sphere.
                    mdata.vertices[vertexIndex] = VertexData.GetVertexData();
                    mdata.vertices[vertexIndex].position.SetValue(pt1);
                    mdata.vertices[vertexIndex].texCoords.SetValue(0, 0);
                    mdata.vertices[vertexIndex].normal.SetValue(mdata.vertices[vertexIndex].position);
                    mdata.indices[vertexIndex] = (short)vertexIndex;
                    vertexIndex++;

                    mdata.vertices[vertexIndex] = VertexData.GetVertexData();
                    mdata.vertices[vertexIndex].position.SetValue(pt2);
                    mdata.vertices[vertexIndex].texCoords.SetValue(0, 0);
                    mdata.vertices[vertexIndex].normal.SetValue(mdata.vertices[vertexIndex].position);
                    mdata.indices[vertexIndex] = (short)vertexIndex;
                    vertexIndex++;

                    mdata.vertices[vertexIndex] = VertexData.GetVertexData();
                    mdata.vertices[vertexIndex].position.SetValue(pt3);
                    mdata.vertices[vertexIndex].texCoords.SetValue(0, 0);
                    mdata.vertices[vertexIndex].normal.SetValue(mdata.vertices[vertexIndex].position);
                    mdata.indices[vertexIndex] = (short)vertexIndex;
                    vertexIndex++;

                    mdata.vertices[vertexIndex] = VertexData.GetVertexData();
                    mdata.vertices[vertexIndex].position.SetValue(pt3);
                    mdata.vertices[vertexIndex].texCoords.SetValue(0, 0);
                    mdata.vertices[vertexIndex].normal.SetValue(mdata.vertices[vertexIndex].position);
                    mdata.indices[vertexIndex] = (short)vertexIndex;
                    vertexIndex++;

                    mdata.vertices[vertexIndex] = VertexData.GetVertexData();
                    mdata.vertices[vertexIndex].position.SetValue(pt2);
                    mdata.vertices[vertexIndex].texCoords.SetValue(0, 0);
                    mdata.vertices[vertexIndex].normal.SetValue(mdata.vertices[vertexIndex].position);
                    mdata.indices[vertexIndex] = (short)vertexIndex;
                    vertexIndex++;

                    mdata.vertices[vertexIndex] = VertexData.GetVertexData();
                    mdata.vertices[vertexIndex].position.SetValue(pt4);
                    mdata.vertices[vertexIndex].texCoords.SetValue(0, 0);
                    mdata.vertices[vertexIndex].normal.SetValue(mdata.vertices[vertexIndex].position);
                    mdata.indices[vertexIndex] = (short)vertexIndex;
                    vertexIndex++;
                }
            }

            // The cap reuses zstep as a radial step of radius / stacks and builds stacks
            // concentric rings in the plane z = length/2, closing the wide end.
            z = length / 2;
            zstep = radius / stacks;
            htstep = 2 * FloatMath.PI / slices;
            radiusn = 0;

            for (int i = 0; i < stacks; i++)
            {
                // zmax equals z on every pass because z is never advanced here, so both rings of
                // each annulus lie in the same plane.
                zmax = z;

                radiusprev = radiusn;
                // The inner radius starts at 0, so the first annulus becomes triangles meeting at
                // the cap's center. With radius 1 and stacks 4, the rings sit at 0.25, 0.5, 0.75
                // and 1.
                radiusn += zstep;
                htrad = 0;

                for (int j = 0; j < slices; j++)
                {
                    htPrev = htrad;
                    htrad += htstep;

                    pt1.SetValue(
                        radiusn * FloatMath.Sin(htrad),
                        radiusn * FloatMath.Cos(htrad),
                        z
                      );

                    pt2.SetValue(
                        radiusn * FloatMath.Sin(htPrev),
                        radiusn * FloatMath.Cos(htPrev),
                        z
                      );

                    pt3.SetValue(
                         radiusprev * FloatMath.Sin(htrad),
                         radiusprev * FloatMath.Cos(htrad),
                         zmax
                      );

                    pt4.SetValue(
                        radiusprev * FloatMath.Sin(htPrev),
                        radiusprev * FloatMath.Cos(htPrev),
                        zmax
                      );

                    // Cap normals are fixed at +Z instead of being copied from the position.
                    mdata.vertices[vertexIndex] = VertexData.GetVertexData();
                    mdata.vertices[vertexIndex].position.SetValue(pt1);
                    mdata.vertices[vertexIndex].texCoords.SetValue(0, 0);
                    mdata.vertices[vertexIndex].normal.SetValue(0.0f, 0.0f, 1.0f);
                    mdata.indices[vertexIndex] = (short)vertexIndex;
                    vertexIndex++;

                    mdata.vertices[vertexIndex] = VertexData.GetVertexData();
                    mdata.vertices[vertexIndex].position.SetValue(pt2);
                    mdata.vertices[vertexIndex].texCoords.SetValue(0, 0);
                    mdata.vertices[vertexIndex].normal.SetValue(0.0f, 0.0f, 1.0f);
                    mdata.indices[vertexIndex] = (short)vertexIndex;
                    vertexIndex++;

                    mdata.vertices[vertexIndex] = VertexData.GetVertexData();
                    mdata.vertices[vertexIndex].position.SetValue(pt3);
                    mdata.vertices[vertexIndex].texCoords.SetValue(0, 0);
                    mdata.vertices[vertexIndex].normal.SetValue(0.0f, 0.0f, 1.0f);
                    mdata.indices[vertexIndex] = (short)vertexIndex;
                    vertexIndex++;

                    mdata.vertices[vertexIndex] = VertexData.GetVertexData();
                    mdata.vertices[vertexIndex].position.SetValue(pt3);
                    mdata.vertices[vertexIndex].texCoords.SetValue(0, 0);
                    mdata.vertices[vertexIndex].normal.SetValue(0.0f, 0.0f, 1.0f);
                    mdata.indices[vertexIndex] = (short)vertexIndex;
                    vertexIndex++;

                    mdata.vertices[vertexIndex] = VertexData.GetVertexData();
                    mdata.vertices[vertexIndex].position.SetValue(pt2);
                    mdata.vertices[vertexIndex].texCoords.SetValue(0, 0);
                    mdata.vertices[vertexIndex].normal.SetValue(0.0f, 0.0f, 1.0f);
                    mdata.indices[vertexIndex] = (short)vertexIndex;
                    vertexIndex++;

                    mdata.vertices[vertexIndex] = VertexData.GetVertexData();
                    mdata.vertices[vertexIndex].position.SetValue(pt4);
                    mdata.vertices[vertexIndex].texCoords.SetValue(0, 0);
                    mdata.vertices[vertexIndex].normal.SetValue(0.0f, 0.0f, 1.0f);
                    mdata.indices[vertexIndex] = (short)vertexIndex;
                    vertexIndex++;
                }
            }

            MeshData3D mesh = new MeshData3D(mdata);
            return mesh.AddMeshToDeviceManager(DeviceManager);
        }

        /// <summary>
        /// Builds one triangle larger than the unit square centered on the origin.
        /// </summary>
        public int CreateScreenTriangleMesh(DeviceManager DeviceManager, string name)
        {
            if (_device == null)
                throw new Microsoft.Xna.Framework.Graphics.DeviceLostException();

            MeshData mdata = new MeshData();
            mdata.name = name;
            // The corners are (-0.5,-0.5), (1.5,-0.5) and (-0.5,1.5). The hypotenuse x + y = 1
            // passes through (0.5,0.5), so the whole square from -0.5 to 0.5 on both axes lies
            // inside this single triangle.
            float half_x = 0.5f;
            float half_y = 0.5f;

            mdata.vertices = new VertexData[3];
            mdata.indices = new short[3];


            mdata.vertices[0] = VertexData.GetVertexData();
            mdata.vertices[0].position.SetValue(-half_x, -half_y, 0);
            mdata.indices[0] = 0;
            mdata.vertices[0].texCoords.SetValue(0.0f, 1.0f);
            mdata.vertices[0].normal.SetValue(0.0f, 0.0f, 1.0f);

            mdata.vertices[1] = VertexData.GetVertexData();
            mdata.vertices[1].position.SetValue(3 * half_x, -half_y, 0);
            mdata.indices[1] = 1;
            mdata.vertices[1].texCoords.SetValue(1.0f, 1.0f);
            mdata.vertices[1].normal.SetValue(0.0f, 0.0f, 1.0f);

            mdata.vertices[2] = VertexData.GetVertexData();
            mdata.vertices[2].position.SetValue(-half_x, 3 * half_y, 0);
            mdata.indices[2] = 2;
            mdata.vertices[2].texCoords.SetValue(0.0f, 0.0f);
            mdata.vertices[2].normal.SetValue(0.0f, 0.0f, 1.0f);

            MeshData3D mesh = new MeshData3D(mdata);
            return mesh.AddMeshToDeviceManager(DeviceManager);
        }

        /// <summary>
        /// Builds a flat tessellated plane of two triangles per cell at z = 0, facing +Z.
        /// </summary>
        public int CreateScreenPlaneMesh(DeviceManager DeviceManager, string name, float width, float height, int complexity)
        {
            if (_device == null)
                throw new Microsoft.Xna.Framework.Graphics.DeviceLostException();

            MeshData mdata = new MeshData();
            mdata.name = name;
           
            // There are complexity + 1 columns by complexity + 1 rows of cells with two triangles
            // each, so complexity 3 gives 32 faces and 96 vertices. Indices are cast to short
            // below, so complexity 73 (32856 vertices) is the first value that wraps.
            int totalFaces = 2 * (complexity + 1) * (complexity + 1);
            int total_vertices = totalFaces * 3;
            mdata.vertices = new VertexData[total_vertices];
            mdata.indices = new short[totalFaces * 3];
            int v_cnt = 0;
            // i steps across width (u) and j across height (v). Each cell runs from step i-1 to
            // step i and from step j-1 to step j, and one step is 2 × width / complexity wide.
            for (int i = 0; i <= complexity; i++)
            {
                for (int j = 0; j <= complexity; j++)
                {
                    float v1 = -height + 2.0f * height * ((float)(j - 1) / (float)complexity);
                    float v2 = -height + 2.0f * height * ((float)j / (float)complexity);
                    float u1 = -width + 2.0f * width * ((float)(i - 1) / (float)complexity);
                    float u2 = -width + 2.0f * width * ((float)i / (float)complexity);

                    // The triangles (u1,v1)-(u1,v2)-(u2,v2) and (u2,v2)-(u2,v1)-(u1,v1) split the
                    // cell along its diagonal. Only position and normal are set here, so texture
                    // coordinates keep whatever GetVertexData gives.
                    mdata.vertices[v_cnt] = VertexData.GetVertexData();
                    mdata.vertices[v_cnt].position.SetValue(u1, v1, 0);
                    mdata.vertices[v_cnt].normal.SetValue(0.0f, 0.0f, 1.0f);
                    v_cnt++;

                    mdata.vertices[v_cnt] = VertexData.GetVertexData();
                    mdata.vertices[v_cnt].position.SetValue(u1, v2, 0);
                    mdata.vertices[v_cnt].normal.SetValue(0.0f, 0.0f, 1.0f);
                    v_cnt++;

                    mdata.vertices[v_cnt] = VertexData.GetVertexData();
                    mdata.vertices[v_cnt].position.SetValue(u2, v2, 0);
                    mdata.vertices[v_cnt].normal.SetValue(0.0f, 0.0f, 1.0f);
                    v_cnt++;

                    mdata.vertices[v_cnt] = VertexData.GetVertexData();
                    mdata.vertices[v_cnt].position.SetValue(u2, v2, 0);
                    mdata.vertices[v_cnt].normal.SetValue(0.0f, 0.0f, 1.0f);
                    v_cnt++;

                    mdata.vertices[v_cnt] = VertexData.GetVertexData();
                    mdata.vertices[v_cnt].position.SetValue(u2, v1, 0);
                    mdata.vertices[v_cnt].normal.SetValue(0.0f, 0.0f, 1.0f);
                    v_cnt++;

                    mdata.vertices[v_cnt] = VertexData.GetVertexData();
                    mdata.vertices[v_cnt].position.SetValue(u1, v1, 0);
                    mdata.vertices[v_cnt].normal.SetValue(0.0f, 0.0f, 1.0f);
                    v_cnt++;
                }
            }
            // Indices are filled afterwards as 0, 1, 2, … in vertex order, because each vertex is
            // used once.
            for (int i = 0; i < mdata.indices.Length; i++)
            {
                mdata.indices[i] = (short)i;
            }
            MeshData3D mesh = new MeshData3D(mdata);
            return mesh.AddMeshToDeviceManager(DeviceManager);
        }

        /// <summary>
        /// Disposes Meshes with 0 references.
        /// </summary>
        /// <param name="Keep_Meshes">Keep Meshs Regardless.</param>
        public void DisposalCheck(List<string> Keep_Meshes)
        {
            // Mad3DList.Count is read again on each pass, and null slots are skipped.
            for (int i = 0; i < Mad3DList.Count; i++)
            {
                // A slot is freed only when DisposeRefZero is on, its RefCount is 0 and its
                // lowercased name is not in Keep_Meshes. List.Contains compares case-sensitively,
                // so entries in Keep_Meshes must be lowercase to protect a mesh. A null
                // Keep_Meshes throws once a slot passes the first three checks.
                if (DisposeRefZero && Mad3DList[i] != null && Mad3DList[i].RefCount == 0 && !Keep_Meshes.Contains(Mad3DList[i].Name.ToLower()))
                    DisposeIndex(i);
            }
        }
    }
}
