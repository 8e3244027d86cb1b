/*
 * Sphere shape whose Scaling.X is its radius; its constructors take a radius, a radius with a
 * position, or a whole Scaling.
 */
using Base3DWrappers;
using EvteLor.Definitions.MadMesh;

namespace MadPhysicsDefinitions.Primitives
{
    /// <summary>
    /// A sphere; Scaling.X is its radius.
    /// </summary>
    public class Sphere : Primitive
    {
        public Sphere(float Radius)
        {
            Scaling.SetValue(Radius, Radius, Radius);
        }

        /// <summary>
        /// The position goes into Transform as a translation, after the radius is set.
        /// </summary>
        public Sphere(Vector3Class Position, float Radius)
            : this(Radius)
        {
            Transform.SetAs_Translation(Position);
        }

        /// <summary>
        /// Used by Primitive.Read; all three components are kept.
        /// </summary>
        public Sphere(Vector3Class Scaling)
        {
            this.Scaling.SetValue(Scaling);
        }

        public override PrimitiveTypes PrimitiveType
        {
            get { return PrimitiveTypes.Sphere; }
        }

        protected override MadPrimitives DebugMesh
        {
            get { return MadPrimitives.Sphere; }
        }

        /// <summary>
        /// Only X is used, so the sphere is drawn round even if Y and Z differ.
        /// </summary>
        protected override void GetDebugMeshScaling(Vector3Class Result)
        {
            Result.SetValue(Scaling.X, Scaling.X, Scaling.X);
        }
    }
}
