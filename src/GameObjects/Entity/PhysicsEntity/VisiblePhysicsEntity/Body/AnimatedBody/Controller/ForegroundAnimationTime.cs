/*
 * Declares a parameterless delegate type that returns nothing.
 */
namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller
{
    public delegate void ForegroundAnimationTimeDelegateF();
}
