/*
 * Describes a body made of a list of primitive shapes and saves it as a 32-bit count followed by
 * each primitive in turn, which the reading constructor reads back the same way.
 */
using System.IO;
using MadPhysicsDefinitions.Primitives;

namespace MadPhysicsDefinitions.Bodies
{
    /// <summary>
    /// A body made of primitive shapes.
    /// </summary>
    public class Compound_CreationInfo : PhysicsBodyCreationInfo
    {
        public Primitive[] Primitives;

        public Compound_CreationInfo(params Primitive[] Primitives)
        {
            this.Primitives = Primitives;
        }

        public Compound_CreationInfo(BinaryReader breader)
        {
            // The array is sized from the saved count, so exactly as many primitives are read as
            // WriteInfo wrote; a count of zero gives a body with no shapes.
            Primitives = new Primitive[breader.ReadInt32()];
            for (int i = 0; i < Primitives.Length; i++)
                Primitives[i] = Primitive.Read(breader);
        }

        public override PhysicsBodyTypes PhysicsBodyType
        {
            get { return PhysicsBodyTypes.Compound; }
        }

        protected override void WriteInfo(BinaryWriter bwriter)
        {
            bwriter.Write(Primitives.Length);
            for (int i = 0; i < Primitives.Length; i++)
                Primitives[i].Write(bwriter);
        }
    }
}
