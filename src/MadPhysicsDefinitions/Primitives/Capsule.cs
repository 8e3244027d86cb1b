using Base3DWrappers;
using EvteLor.Definitions.MadMesh;

namespace MadPhysicsDefinitions.Primitives
{
    /// <summary>
    /// A capsule lying along its X axis; Scaling.X is its whole length, end caps included, Scaling.Y its radius.
    /// </summary>
    public class Capsule : Primitive
    {
        /// <summary>
        /// Scaling.X is the full length and Scaling.Y the radius. (4, 0.5, z) draws the cylinder
        /// scaled by (2, 0.5, 0.5); Z is not used for drawing.
        /// </summary>
        public Capsule(Vector3Class Scaling)
        {
            this.Scaling.SetValue(Scaling);
        }

        public override PrimitiveTypes PrimitiveType
        {
            get { return PrimitiveTypes.Capsule; }
        }

        protected override MadPrimitives DebugMesh
        {
            get { return MadPrimitives.Cylinder; }
        }

        protected override void GetDebugMeshScaling(Vector3Class Result)
        {
            // the cylinder mesh is 2 long and 1 wide
            Result.SetValue(Scaling.X * 0.5f, Scaling.Y, Scaling.Y);
        }
    }
}
