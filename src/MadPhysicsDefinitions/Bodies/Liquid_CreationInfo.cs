/*
 * Marks a body as a liquid volume; the class has no fields of its own, and its WriteInfo writes
 * nothing.
 */
using System.IO;

namespace MadPhysicsDefinitions.Bodies
{
    /// <summary>
    /// A liquid volume.
    /// </summary>
    public class Liquid_CreationInfo : PhysicsBodyCreationInfo
    {
        public override PhysicsBodyTypes PhysicsBodyType
        {
            get { return PhysicsBodyTypes.LiquidBody; }
        }

        protected override void WriteInfo(BinaryWriter bwriter)
        {
        }
    }
}
