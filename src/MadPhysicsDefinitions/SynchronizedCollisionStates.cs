/*
 * State that Refresh gives a pair: new, ongoing, or ended.
 */
namespace MadPhysicsDefinitions
{
    public enum SynchronizedCollisionStates
    {
        Begin,
        Active,
        End,
    }
}
