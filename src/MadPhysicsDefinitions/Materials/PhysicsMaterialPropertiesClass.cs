namespace MadPhysicsDefinitions.Materials
{
    /// <summary>
    /// The surface properties of a named physics material. The engine combines those of two touching bodies.
    /// </summary>
    public class PhysicsMaterialPropertiesClass
    {
        public float StaticFriction;
        public float DynamicFriction;
        /// <summary>
        /// Bounciness, from 0 (none) to 1.
        /// </summary>
        public float Elasticity;
        public float CombineFriction;

        /// <summary>
        /// The parameter bounce becomes Elasticity.
        /// </summary>
        public PhysicsMaterialPropertiesClass(float staticFriction, float danamicFriction, float bounce, float combineFriction)
        {
            this.StaticFriction = staticFriction;
            this.DynamicFriction = danamicFriction;
            this.Elasticity = bounce;
            this.CombineFriction = combineFriction;
        }

        /// <summary>
        /// The material of bodies that name none.
        /// </summary>
        public static PhysicsMaterialPropertiesClass DefaultMaterial
        {
            // Every get builds a new instance, so changing the one returned leaves the default as
            // it was for others.
            get { return new PhysicsMaterialPropertiesClass(0.3f, 0.3f, 0.0f, 0.3f); }
        }
    }
}
