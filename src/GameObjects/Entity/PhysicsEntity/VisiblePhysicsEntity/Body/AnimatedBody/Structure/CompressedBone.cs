/*
 * Holds keyframe data for one bone and reads or writes it with BinaryReader and BinaryWriter in a
 * fixed order: Count, Weight, then the Data, StartTimes and EndTimes arrays. The reading
 * constructor and Write must keep the same order. currentWeight, currentTime and currentKeyFrame
 * are not serialized and keep their defaults after loading.
 */
using System.IO;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure
{
    public class CompressedBone
    {
        public int Count = -1;
        public float[] Data;
        public float[] StartTimes;
        public float[] EndTimes;
        public float Weight;
        public float currentWeight = 1;
        public float currentTime = -1;
        public int currentKeyFrame;

        public CompressedBone()
        {
        }

        public CompressedBone(BinaryReader breader)
        {
            Count = breader.ReadInt32();
            Weight = breader.ReadSingle();
            Data = Utilities.SerialUtilities.ReadFloatArray(breader);
            StartTimes = Utilities.SerialUtilities.ReadFloatArray(breader);
            EndTimes = Utilities.SerialUtilities.ReadFloatArray(breader);
        }

        public void Write(BinaryWriter bwriter)
        {
            bwriter.Write(Count);
            bwriter.Write(Weight);
            Utilities.SerialUtilities.Write(bwriter, Data);
            Utilities.SerialUtilities.Write(bwriter, StartTimes);
            Utilities.SerialUtilities.Write(bwriter, EndTimes);
        }
    }
}
