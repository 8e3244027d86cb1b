namespace MadPhysicsDefinitions.Bodies
{
    /// <summary>
    /// Stored as a byte by PhysicsBody.Write, so new members go at the end; reordering changes the
    /// numbers already in saved data.
    /// </summary>
    public enum PhysicsBodyTypes
    {
        Compound,
        CollisionTree,
        LiquidBody,
        /// <summary>
        /// A body that stands in no physics world (an empty body: a transform and a bounding box).
        /// </summary>
        Orphan,
        /// <summary>
        /// Character has no creation info, so reading or loading a body of this type throws.
        /// </summary>
        Character,
    }
}
