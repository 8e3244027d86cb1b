using System;
using System.IO;
using EvteLor.Definitions;

namespace MadPhysicsDefinitions.Bodies
{
    /// <summary>
    /// Makes the bodies of a physics world from their creation infos. The engine makes its own kinds of body;
    /// empty bodies stand in no world and are made here.
    /// </summary>
    public abstract class PhysicsBodyLoading
    {
        public abstract PhysicsBody LoadCompoundPhysicsBody(Compound_CreationInfo CreationInfo);
        public abstract PhysicsBody LoadCollisionTreePhysicsBody(CollisionTree_CreationInfo CreationInfo);
        public abstract PhysicsBody LoadLiquidPhysicsBody(Liquid_CreationInfo CreationInfo);

        public PhysicsBody LoadEmptyPhysicsBody(Empty_CreationInfo CreationInfo)
        {
            return new EmptyPhysicsBody(CreationInfo);
        }

        public PhysicsBody LoadPhysicsBody(PhysicsBodyCreationInfo CreationInfo)
        {
            // Dispatches on the info's own type. If an info reports a type that does not match its
            // class, the cast throws InvalidCastException.
            switch (CreationInfo.PhysicsBodyType)
            {
                case PhysicsBodyTypes.Compound:
                    return LoadCompoundPhysicsBody((Compound_CreationInfo)CreationInfo);
                case PhysicsBodyTypes.CollisionTree:
                    return LoadCollisionTreePhysicsBody((CollisionTree_CreationInfo)CreationInfo);
                case PhysicsBodyTypes.LiquidBody:
                    return LoadLiquidPhysicsBody((Liquid_CreationInfo)CreationInfo);
                case PhysicsBodyTypes.Orphan:
                    return LoadEmptyPhysicsBody((Empty_CreationInfo)CreationInfo);
                // Character bodies cannot be loaded here and throw.
                default:
                    throw new Exception("unknown physics body type : " + CreationInfo.PhysicsBodyType);
            }
        }

        /// <summary>
        /// Reads a body written by PhysicsBody.Write (its type, then its creation info) and loads it.
        /// </summary>
        public PhysicsBody Read(BinaryReader breader, RenderControllerInterface RenderController)
        {
            // The type byte and the info are read in a single call, then loaded as any other info.
            return LoadPhysicsBody(PhysicsBodyCreationInfo.Read(breader));
        }
    }
}
