/*
 * Keeps depth-blur settings and moves them through a binary stream as three floats (MaxBlur,
 * Start, End) followed by two booleans (Enable, Exponential). Write and the reading constructor
 * must keep that order, and FocusPoint takes no part in either of them or in CopyFrom.
 */
using System.IO;

using Base3DWrappers;

namespace EvteLor.Definitions.MadDepthBlur
{
    public class DepthBlur
    {
        public DepthBlur()
        {
        }

        public float MaxBlur = 1.0f;
        public Vector3Class FocusPoint = Vector3Class.Create();
        public bool Exponential;
        public float Start;
        public float End;
        public bool Enable;

        /// <summary>
        /// Emits 14 bytes: three 4-byte floats, then two 1-byte booleans.
        /// </summary>
        public void Write(BinaryWriter bwriter)
        {
            bwriter.Write(MaxBlur);
            bwriter.Write(Start);
            bwriter.Write(End);
            bwriter.Write(Enable);
            bwriter.Write(Exponential);
        }

        public DepthBlur(BinaryReader breader)
        {
            MaxBlur = breader.ReadSingle();
            Start = breader.ReadSingle();
            End = breader.ReadSingle();
            Enable = breader.ReadBoolean();
            Exponential = breader.ReadBoolean();
        }

        public void CopyFrom(DepthBlur depthBlur)
        {
            this.MaxBlur = depthBlur.MaxBlur;
            this.Start = depthBlur.Start;
            this.End = depthBlur.End;
            this.Enable = depthBlur.Enable;
            this.Exponential = depthBlur.Exponential;
        }
    }
}
