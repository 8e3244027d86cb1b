/*
 * Lets an object report whether it can be locked onto, and where the lock point is.
 */
using GameObjects;
using GameObjectCollections;


namespace GameObjectCollections
{
    public interface SniperLockable
    {
        void GetLockPosition(Base3DWrappers.Vector3Class Result);
        bool IsLockable { get; }
    }
}
