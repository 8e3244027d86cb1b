/*
 * Primitive shape kinds, stored as their int value, so order matters.
 */
namespace MadPhysicsDefinitions.Primitives
{
    public enum PrimitiveTypes
    {
        Box,
        Sphere,
        Capsule,
        Cylinder,
        Plane,
    }
}
