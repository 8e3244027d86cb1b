/*
 * Holds a MyMesh under a name as a Mad3DObject; Dispose releases the mesh once and nulls it, so
 * repeated calls do nothing, and device loss or reset leaves it untouched.
 */
using Microsoft.Xna.Framework.Graphics;

namespace EvteLor.Rendering.DeviceManager.MadMeshManager
{
    class MadMesh : Mad3DObject
    {
        public MyMesh Mesh;
        public MadMesh(string Name, MyMesh Mesh)
            : base(Name)
        {
            this.Mesh = Mesh;
        }

        public override void Dispose()
        {
            if (Mesh != null)
            {
                Mesh.Dispose();
                Mesh = null;
            }
        }

        public override void OnDeviceLost() { }
        public override void OnDeviceReset(GraphicsDevice device) { }
    }
}
