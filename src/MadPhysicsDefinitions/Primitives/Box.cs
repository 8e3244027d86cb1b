/*
 * Box shape whose Scaling holds its side lengths; Primitive.Read builds it with the vector
 * constructor.
 */
using Base3DWrappers;
using EvteLor.Definitions.MadMesh;

namespace MadPhysicsDefinitions.Primitives
{
    /// <summary>
    /// A box; Scaling holds the lengths of its sides.
    /// </summary>
    public class Box : Primitive
    {
        public Box(Vector3Class Sides)
        {
            Scaling.SetValue(Sides);
        }

        public Box(float X, float Y, float Z)
        {
            Scaling.SetValue(X, Y, Z);
        }

        public override PrimitiveTypes PrimitiveType
        {
            get { return PrimitiveTypes.Box; }
        }

        protected override MadPrimitives DebugMesh
        {
            get { return MadPrimitives.Box; }
        }

        /// <summary>
        /// Half of each side fits the 2-wide mesh: sides (4, 2, 6) draw with scaling (2, 1, 3).
        /// </summary>
        protected override void GetDebugMeshScaling(Vector3Class Result)
        {
            // the box mesh is 2 wide
            Result.SetValue(Scaling.X * 0.5f, Scaling.Y * 0.5f, Scaling.Z * 0.5f);
        }
    }
}
