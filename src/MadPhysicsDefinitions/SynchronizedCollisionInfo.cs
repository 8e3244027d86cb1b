using System.Collections.Generic;
using MadPhysicsDefinitions.Bodies;

namespace MadPhysicsDefinitions
{
    /// <summary>
    /// A pair of touching bodies as reported to the game thread by CollisionSynchronization.Refresh.
    /// </summary>
    public class SynchronizedCollisionInfo
    {
        /// <summary>
        /// The bodies in the order of the first report. Contacts in Info are always turned to face
        /// Body1.
        /// </summary>
        public PhysicsBody Body1;
        public PhysicsBody Body2;
        /// <summary>
        /// End is reported once, after the pair has left CollisionSynchronization. Touching again
        /// creates a new pair that starts at Begin.
        /// </summary>
        public SynchronizedCollisionStates State;
        /// <summary>
        /// The contacts reported since the last refresh, seen from Body1.
        /// </summary>
        public List<CollisionInfoClass> Info = new List<CollisionInfoClass>();

        /// <summary>
        /// Contacts the physics reported since the last refresh; they move to Info on refresh.
        /// </summary>
        internal List<CollisionInfoClass> PendingInfo = new List<CollisionInfoClass>();
        /// <summary>
        /// Whether the physics reported the pair since the last refresh.
        /// </summary>
        internal bool Touched;
        /// <summary>
        /// Whether the game has been told of the pair (Begin was sent).
        /// </summary>
        internal bool Reported;

        /// <summary>
        /// Body order is ignored, so (A, B) and (B, A) are one pair.
        /// </summary>
        internal bool IsPair(PhysicsBody BodyA, PhysicsBody BodyB)
        {
            return (Body1 == BodyA && Body2 == BodyB) || (Body1 == BodyB && Body2 == BodyA);
        }
    }
}
