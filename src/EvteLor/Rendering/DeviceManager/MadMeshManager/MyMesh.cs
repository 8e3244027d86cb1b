/*
 * Holds one mesh's vertex and index buffers on the device and draws them as an indexed triangle
 * list. The constructor uploads caller-supplied bytes and 16-bit indices. Prep binds both buffers
 * only when a different mesh was bound last, tracked in the static CurrentMesh that all instances
 * share. Draw binds and then draws. For batches, call PrepForGroup once, then RenderGroupItem or
 * RenderInstancedItem, which draw without binding.
 */
using GXVector3 = Microsoft.Xna.Framework.Graphics.VertexElementFormat;
using GXColor = Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4;
using GXTempColor = Microsoft.Xna.Framework.Graphics.PackedVector.Short4;
using EvteLor.Rendering.DeviceManager;
using Utilities;



using VertexBuffer = Microsoft.Xna.Framework.Graphics.VertexBuffer;
using IndexBuffer = Microsoft.Xna.Framework.Graphics.IndexBuffer;
using GraphicsDevice = Microsoft.Xna.Framework.Graphics.GraphicsDevice;
using VertexElement = Microsoft.Xna.Framework.Graphics.VertexElement;
using VertexDeclaration = Microsoft.Xna.Framework.Graphics.VertexDeclaration;

using Microsoft.Xna.Framework.Graphics;

namespace EvteLor.Rendering.DeviceManager.MadMeshManager
{
    class MyMesh
    {
        private int VertexCount;
        private int FaceCount;
        private VertexDeclaration VertexDeclaration;
        private VertexBuffer VertexBuffer;
        private IndexBuffer IndexBuffer;
        private int Stride;
        private static MyMesh CurrentMesh;


        public MyMesh(int InstanceCount, int numFaces, int numVertices, int vertexStride, VertexElement[] VerticeFormat, GraphicsDevice device, byte[] Vertices, int VerticesOffset, int VerticesLength, short[] Indices, int IndicesOffset, int IndicesLength)
        {
            VertexCount = numVertices;
            FaceCount = numFaces;
            Stride = vertexStride;
            VertexDeclaration = null;
            // The loop body runs once, because the constructor either returns a declaration or
            // throws, and the catch rethrows.
            while (VertexDeclaration == null)
            {
                try
                {
                    VertexDeclaration = new VertexDeclaration(vertexStride, VerticeFormat);
                }
                catch
                {
                    throw;
                }
            }
            // The buffer's element count is the byte length divided by stride, so 192 bytes at
            // stride 32 gives 6. VertexCount, which is used when drawing, comes from numVertices
            // instead.
            VertexBuffer = new VertexBuffer(device, VertexDeclaration, VerticesLength / vertexStride, Microsoft.Xna.Framework.Graphics.BufferUsage.WriteOnly);
            VertexBuffer.SetData(Vertices, VerticesOffset, VerticesLength);

            // Space is reserved for InstanceCount × numFaces × 3 indices, while only IndicesLength
            // indices are written.
            IndexBuffer = new IndexBuffer(device, Microsoft.Xna.Framework.Graphics.IndexElementSize.SixteenBits, InstanceCount * numFaces * 3, Microsoft.Xna.Framework.Graphics.BufferUsage.WriteOnly);
            IndexBuffer.SetData(Indices, IndicesOffset, IndicesLength);
        }

        public void Dispose()
        {

            VertexBuffer.Dispose();
            IndexBuffer.Dispose();
        }

        private void Prep()
        {
            if (CurrentMesh != this)
            {
                GraphicsDevice g = VertexBuffer.GraphicsDevice;
                g.Indices = IndexBuffer;
                g.SetVertexBuffer(VertexBuffer);
                CurrentMesh = this;
            }
        }
        public void PrepForGroup()
        {
            Prep();
        }
        public void RenderGroupItem()
        {
            GraphicsDevice graphicsDevice = VertexBuffer.GraphicsDevice;
            graphicsDevice.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, 0, 0, VertexCount, 0, FaceCount);
        }
        public void Draw()
        {
            Prep();
            GraphicsDevice graphicsDevice = VertexBuffer.GraphicsDevice;
            graphicsDevice.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, 0, 0, VertexCount, 0, FaceCount);
        }
        /// <summary>
        /// Draws instance times the base vertex and face counts starting at index 0, so the buffers
        /// must already be bound; instance 3 of a two-face mesh draws six triangles.
        /// </summary>
        internal void RenderInstancedItem(int instance)
        {
            GraphicsDevice graphicsDevice = VertexBuffer.GraphicsDevice;
            graphicsDevice.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, 0, 0, instance*VertexCount, 0, instance*FaceCount);
        }
    }
}
