using System;
using System.IO;

namespace MadPhysicsDefinitions.Bodies
{
    /// <summary>
    /// What a body is made from. It is kept by the body, and written after the body's type (a byte; see PhysicsBody.Write).
    /// </summary>
    public abstract class PhysicsBodyCreationInfo
    {
        public abstract PhysicsBodyTypes PhysicsBodyType { get; }

        /// <summary>
        /// Only the info is written, not the type byte that Read expects first. PhysicsBody.Write
        /// writes that byte before calling this.
        /// </summary>
        public void Write(BinaryWriter bwriter)
        {
            WriteInfo(bwriter);
        }

        protected abstract void WriteInfo(BinaryWriter bwriter);

        public static PhysicsBodyCreationInfo Read(BinaryReader breader)
        {
            // This consumes the type byte written by PhysicsBody.Write.
            PhysicsBodyTypes Type = (PhysicsBodyTypes)breader.ReadByte();
            switch (Type)
            {
                case PhysicsBodyTypes.Compound:
                    return new Compound_CreationInfo(breader);
                case PhysicsBodyTypes.CollisionTree:
                    return new CollisionTree_CreationInfo(breader);
                case PhysicsBodyTypes.LiquidBody:
                    // A liquid info has no stored fields, so no further bytes are read.
                    return new Liquid_CreationInfo();
                case PhysicsBodyTypes.Orphan:
                    return new Empty_CreationInfo(breader);
                // Character and any other byte have no creation info here and throw.
                default:
                    throw new Exception("unknown physics body type : " + Type);
            }
        }
    }
}
