namespace MadPhysicsDefinitions.Bodies
{
    /// <summary>
    /// What the physics asks of the game object that owns a body.
    /// </summary>
    public interface ParentInterface
    {
        /// <summary>
        /// The outermost owner; bodies of one owner may be set to ignore each other.
        /// </summary>
        ParentInterface PhysTopLevelParent { get; }
        /// <summary>
        /// Two bodies whose owners are both users do not collide when IgnoreAllOwned is set.
        /// </summary>
        bool IsUser { get; }
        bool IsVisible_Physics { get; }
        /// <summary>
        /// Called when the body leaves the physics world's bounds.
        /// </summary>
        void HitPhysicsBoundary();
    }
}
