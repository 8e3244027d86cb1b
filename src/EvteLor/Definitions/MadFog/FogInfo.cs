/*
 * Holds fog settings and saves them to and loads them from a binary stream; the reading
 * constructor must consume the fields in exactly the order Write emits them.
 */
using Base3DWrappers;
using System.IO;
using Utilities;

namespace EvteLor.Definitions.MadFog
{
    public class FogInfo
    {
        public ColorClass Color = ColorClass.CreateAs_White();
        public bool Exponential;
        public float MaxDensity;
        public float Start;
        public float End;
        public bool Enable;

        public FogInfo()
        {
        }

        /// <summary>
        /// Stream order is color, MaxDensity, Start, End, Enable, Exponential, which differs from
        /// the field declaration order.
        /// </summary>
        public void Write(BinaryWriter bwriter)
        {
            SerialUtilities.Write(bwriter, Color);
            bwriter.Write(MaxDensity);
            bwriter.Write(Start);
            bwriter.Write(End);
            bwriter.Write(Enable);
            bwriter.Write(Exponential);
        }

        public FogInfo(BinaryReader breader)
        {
            SerialUtilities.ReadColor(breader, Color);
            MaxDensity = breader.ReadSingle();
            Start = breader.ReadSingle();
            End = breader.ReadSingle();
            Enable = breader.ReadBoolean();
            Exponential = breader.ReadBoolean();
        }
    }
}
