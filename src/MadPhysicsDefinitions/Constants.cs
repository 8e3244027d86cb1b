namespace MadPhysicsDefinitions
{
    /// <summary>
    /// Constants shared by every physics engine that implements these definitions.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Acceleration of gravity, in units per second squared, along a body's GravityDirection.
        /// </summary>
        public const float Gravity = 9.8f;
    }
}
