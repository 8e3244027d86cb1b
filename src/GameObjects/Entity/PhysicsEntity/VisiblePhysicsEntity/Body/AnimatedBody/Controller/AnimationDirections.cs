namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller
{
    // This indicates which direction to play the animations in
    public enum AnimationDirections
    {
        /// <summary>
        /// Value 0, so an unset field defaults to forward; keep it first.
        /// </summary>
        forward,
        backward
    }
}
