/*
 * Shape kinds; Capsule is 3, making Plane 4, Ray 5, TriMesh 6.
 */
namespace LanbeDex
{
    public enum CollisionTypes
    {
        Sphere,
        Box,
        Capsule = 3,
        Plane,
        Ray,
        TriMesh,
    }
}
