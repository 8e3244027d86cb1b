/*
 * A node of a frame tree, linked through parent, next-sibling and first-child references, carrying
 * a transform matrix, a frame name and a mesh name.
 */
using EvteLor.Definitions.MadMesh;
using Base3DWrappers;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Rendering
{
    // FrameInfo
    public class FrameInfo
    {
        public FrameInfo parent;
        public FrameInfo sibling;
        public FrameInfo first_child;
        public MatrixClass transform;
        public string name;
        public string mesh_name;

        public FrameInfo()
        {

        }
    }
}
