using Base3DWrappers;
using MadPhysicsDefinitions.Bodies;

namespace MadPhysicsDefinitions
{
    /// <summary>
    /// Result of a ray cast through the physics world. Body is null when nothing was hit.
    /// </summary>
    public class RaytracingInfoClass
    {
        /// <summary>
        /// When Body is null the other fields describe no hit. A hit halfway along the ray gives an
        /// IntersectionValue of 0.25.
        /// </summary>
        public PhysicsBody Body;
        /// <summary>
        /// Squared fraction of the ray's length at which the hit lies (0 = ray start, 1 = ray end).
        /// </summary>
        public float IntersectionValue;
        public Vector3Class GlobalAttatchmentPoint = Vector3Class.Create();
        public Vector3Class LocalAttatchmentPoint = Vector3Class.Create();
        public Vector3Class Normal = Vector3Class.Create();
    }
}
