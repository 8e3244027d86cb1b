/*
 * Holds one particle force: a position, a strength, a radius and a Gravity or Dampening kind, read
 * and written in that same field order.
 */
using Base3DWrappers;
using System.IO;
using Utilities;

namespace EvteLor.Definitions.MadParticles
{
    public class ParticleForce
    {
        public enum ForceTypes
        {
            Gravity,
            Dampening
        }
        public Vector3Class Position = Vector3Class.Create(0, 0, 0);
        public float Force;
        public float ForceRadius;
        public ForceTypes ForceType;

        public ParticleForce(ParticleForce BaseForce)
        {
            Position = BaseForce.Position;
            Force = BaseForce.Force;
            ForceRadius = BaseForce.ForceRadius;
            ForceType = BaseForce.ForceType;
        }
        public ParticleForce()
        {
        }
        public ParticleForce(BinaryReader breader)
        {
            SerialUtilities.ReadVector3(breader, Position);
            Force = breader.ReadSingle();
            ForceRadius = breader.ReadSingle();
            // The kind is stored as a single byte, so this reader and Write must both keep the
            // one-byte form.
            ForceType = (ForceTypes)breader.ReadByte();
        }
        public void Write(BinaryWriter bwriter)
        {
            SerialUtilities.Write(bwriter, Position);
            bwriter.Write(Force);
            bwriter.Write(ForceRadius);
            bwriter.Write((byte)ForceType);
        }
    }
}
