/*
 * Holds one bone's time-ordered keyframes and turns a playback time into a transform, either by
 * taking one keyframe's matrix or by blending it with the next keyframe in the gap between them. A
 * cursor (currentKeyFrame and currentTime) is kept between calls, so rising times scan forward
 * from the last keyframe found, while an earlier time restarts the scan at zero. Optimise drops
 * keyframes equal to their neighbour or implied by the two around them.
 * CreateCompressedKeyFrameArray flattens the relative transforms into 16 floats per keyframe, and
 * the static CompressedBone methods repeat the same cursor-and-blend logic on that flat form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Base3DWrappers;
using Utilities;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure
{
    public class NeoBone
    {
        public int Index = -1;
        public float Weight;
        /// <summary>
        /// Share of the current keyframe in the blend; 1 means its matrix is used alone.
        /// </summary>
        float currentWeight = 1;
        public List<NeoKeyFrame> KeyFrames;
        public float Duration;
        int currentKeyFrame;
        /// <summary>
        /// Starts at -1 so the first call with any time of zero or more is neither treated as
        /// unchanged nor as going backwards.
        /// </summary>
        private float currentTime = -1;
        /// <summary>
        /// Sorts the keyframes and sets Duration to the last one's EndTime, so the list must hold
        /// at least one keyframe.
        /// </summary>
        public NeoBone(int index, List<NeoKeyFrame> keyFrames)
        {
            Index = index;
            KeyFrames = keyFrames;
            sortKeyFrames();
        }
        /// <summary>
        /// Fields are read in the order Write writes them; keyframes are not re-sorted here, so the
        /// stored order is used as is.
        /// </summary>
        public NeoBone(BinaryReader breader)
        {
            Index = breader.ReadInt32();
            Duration = breader.ReadSingle();
            Weight = breader.ReadSingle();
            int KeyCount = breader.ReadInt32();
            KeyFrames = new List<NeoKeyFrame>();
            for (int i = 0; i < KeyCount; i++)
            {
                KeyFrames.Add(new NeoKeyFrame(breader));
            }
        }
        public void Write(BinaryWriter bwriter)
        {
            bwriter.Write(Index);
            bwriter.Write(Duration);
            bwriter.Write(Weight);
            bwriter.Write(KeyFrames.Count);
            foreach(NeoKeyFrame k in KeyFrames)
            {
                k.Write(bwriter);
            }
        }
        private void sortKeyFrames()
        {   
            KeyFrames.Sort();
            Duration = KeyFrames[KeyFrames.Count - 1].EndTime;
        }
        public void Optimise()
        {
            // Merging equal neighbours runs first, then implied middle frames are removed from
            // what remains.
            optimiseKeyframeRepetitions();
            optimiseTest();
        }
        /// <summary>
        /// Equal adjacent frames merge by stretching the earlier one's EndTime and removing the
        /// later. i does not advance after a merge, so A(0-1), A(1-2), A(2-3) collapse into A(0-3).
        /// </summary>
        private void optimiseKeyframeRepetitions()
        {
            int tempc = KeyFrames.Count;
            int i = 0;
            while (i < KeyFrames.Count - 1)
            {
                if (KeyFrames[i].ValueEquals(KeyFrames[i + 1]))
                {
                    KeyFrames[i].EndTime = KeyFrames[i + 1].EndTime;                    
                    KeyFrames.RemoveAt(i + 1);
                }
                else

                {
                    i++;
                }
            }
            if (tempc != KeyFrames.Count)
            {
                Console.WriteLine(String.Format("Valeq reduced key frames from {0} to {1}", tempc, KeyFrames.Count));
            }
        }
        private void optimiseTest()
        {
            int tempc = KeyFrames.Count;
            int i = 0;

            // The bound keeps i+2 valid. After a removal i stays put, so the new triple around the
            // same first frame is checked again.
            while (i < KeyFrames.Count - 2)
            {
                if (KeyFrames[i+1].ValueImplied(KeyFrames[i], KeyFrames[i + 2]))
                {       
                    KeyFrames.RemoveAt(i + 1);
                }
                else

                {
                    i++;
                }
            }
            if (tempc != KeyFrames.Count)
            {
                Console.WriteLine(String.Format("Valimpl reduced key frames from {0} to {1}", tempc, KeyFrames.Count));
            }
        }
        internal void ClipTo1Frame()
        {
            // Keeps only the first keyframe; Duration is left unchanged.
            NeoKeyFrame kf = KeyFrames[0];
            KeyFrames.Clear();
            KeyFrames.Add(kf);
        }
        private void updateCurrentKeyFrame(float timeInSeconds)
        {
            // Same time as the last call: the cached keyframe and weight are reused.
            if (Math.Abs(currentTime - timeInSeconds) <= 0) return;
            // The scan below only moves forward, so going back in time restarts it from the first
            // keyframe.
            if (timeInSeconds < currentTime)
            {
                currentKeyFrame = 0;
            }
            currentTime = timeInSeconds;
            // Leaves currentKeyFrame at the last keyframe whose StartTime is not after the given
            // time.
            for (int i = currentKeyFrame; i < KeyFrames.Count; i++)
            {
                if (KeyFrames[i].StartTime > timeInSeconds)
                {
                    currentKeyFrame = i - 1;
                    break;
                }
                currentKeyFrame = i;
            }
            
            if (currentKeyFrame == KeyFrames.Count - 1)//if at end
            {
                currentWeight = 1;
            }
            else if (KeyFrames[currentKeyFrame].EndTime > timeInSeconds)//if in frame
            {
                currentWeight = 1;
            }
            else// if in blend
            {
                // The weight falls linearly from 1 at the current frame's end to 0 at the next
                // frame's start. For example, EndTime 1.0, next StartTime 1.5 and time 1.2 give
                // (1.5-1.2)/(1.5-1.0) = 0.6.
                currentWeight = (KeyFrames[currentKeyFrame + 1].StartTime - timeInSeconds) / (KeyFrames[currentKeyFrame + 1].StartTime - KeyFrames[currentKeyFrame].EndTime);                
            }
        }
        
        /// <summary>
        /// Result is filled in place; a weight of exactly 1 copies the keyframe's matrix, and
        /// anything else blends it with the next keyframe's.
        /// </summary>
        public void CalculateRelativeTransformation(float timeInSeconds, MatrixClass Result)
        {
            updateCurrentKeyFrame(timeInSeconds);

            if (Math.Abs(1-currentWeight) <= 0)
            {
                Result.SetValue(KeyFrames[currentKeyFrame].RelativeTransform);
            }
            else
            {
                MatrixUtilities.BlendMatrices(KeyFrames[currentKeyFrame].RelativeTransform, KeyFrames[currentKeyFrame + 1].RelativeTransform, currentWeight, Result);
            }
            
        }
        /// <summary>
        /// Same selection as CalculateRelativeTransformation, but on the keyframes' Rotation
        /// matrices.
        /// </summary>
        internal void CalculateRotationTransformation(float timeInSeconds, MatrixClass Result)
        {
            updateCurrentKeyFrame(timeInSeconds);

            if (Math.Abs(1 - currentWeight) <= 0)
            {
                Result.SetValue(KeyFrames[currentKeyFrame].Rotation);
            }
            else
            {
                MatrixUtilities.BlendMatrices(KeyFrames[currentKeyFrame].Rotation, KeyFrames[currentKeyFrame + 1].Rotation, currentWeight, Result);
            }

        }

        /// <summary>
        /// Same selection again, on the Translation matrices.
        /// </summary>
        internal void CalculateTranslateTransformation(float timeInSeconds, MatrixClass Result)
        {
            updateCurrentKeyFrame(timeInSeconds);

            if (Math.Abs(1 - currentWeight) <= 0)
            {
                Result.SetValue(KeyFrames[currentKeyFrame].Translation);
            }
            else
            {
                MatrixUtilities.BlendMatrices(KeyFrames[currentKeyFrame].Translation, KeyFrames[currentKeyFrame + 1].Translation, currentWeight, Result);
            }

        }


        /// <summary>
        /// Only RelativeTransform is copied, so the compressed form has no rotation or translation.
        /// Keyframe k occupies Data[k*16] to Data[k*16+15]; keyframe 2, for example, uses 32 to 47.
        /// </summary>
        public static CompressedBone CreateCompressedKeyFrameArray(NeoBone Bone)
        {
            int keyFrameCount = Bone.KeyFrames.Count;
            CompressedBone cb = new CompressedBone();
            cb.Count = keyFrameCount;
            cb.Weight = Bone.Weight;
            cb.Data = new float[keyFrameCount*16];
            cb.StartTimes = new float[keyFrameCount];
            cb.EndTimes = new float[keyFrameCount];

            for (int index = 0; index < keyFrameCount; index++)
            {
                NeoKeyFrame nkf = Bone.KeyFrames[index];
                for (int i = 0; i < 16; i++)
                {
                    cb.Data[index * 16 + i] = nkf.RelativeTransform[i];
                }
                cb.StartTimes[index] = nkf.StartTime;
                cb.EndTimes[index] = nkf.EndTime;
            }
            return cb;
        }

        /// <summary>
        /// Mirrors updateCurrentKeyFrame, but the cursor lives on CB, so each CompressedBone tracks
        /// its own time.
        /// </summary>
        private static void CompressedBone_updateCurrentKeyFrame(float timeInSeconds, CompressedBone CB)
        {
            if (Math.Abs(CB.currentTime - timeInSeconds) <= 0) return;
            if (timeInSeconds < CB.currentTime)
            {
                CB.currentKeyFrame = 0;
            }
            CB.currentTime = timeInSeconds;
            for (int i = CB.currentKeyFrame; i < CB.Count; i++)
            {
                if (CB.StartTimes[i] > timeInSeconds)
                {
                    CB.currentKeyFrame = i - 1;
                    break;
                }
                CB.currentKeyFrame = i;
            }

            if (CB.currentKeyFrame == CB.Count - 1)//if at end
            {
                CB.currentWeight = 1;
            }
            else if (CB.EndTimes[CB.currentKeyFrame] > timeInSeconds)//if in frame
            {
                CB.currentWeight = 1;
            }
            else// if in blend
            {
                CB.currentWeight = (CB.StartTimes[CB.currentKeyFrame + 1] - timeInSeconds) / (CB.StartTimes[CB.currentKeyFrame + 1] - CB.EndTimes[CB.currentKeyFrame]);
            }
        }

        /// <summary>
        /// Blends element by element over the 16 floats: the current keyframe gets weight w and the
        /// next one 1-w.
        /// </summary>
        public static void VirtualKeyFrame_CalculateRelativeTransformation(
        float timeInSeconds, CompressedBone CB, MatrixClass Result)
        {
            CompressedBone_updateCurrentKeyFrame(timeInSeconds, CB);

            if (Math.Abs(1 - CB.currentWeight) <= 0)
            {
                for (int i = 0; i < 16; i++)
                {
                    Result[i] = CB.Data[ CB.currentKeyFrame * 16 + i];
                }
            }
            else
            {
                for (int i = 0; i < 16; i++)
                {
                    Result[i] = 
                        CB.Data[CB.currentKeyFrame*16+i] * CB.currentWeight + 
                        CB.Data[(CB.currentKeyFrame+1) * 16 + i] * (1-CB.currentWeight);
                }
            }

        }
    }
}
