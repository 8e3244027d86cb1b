/*
 * Holds one bone keyframe: start and end times, rotation and translation vectors, and a relative
 * transform matrix. The stream order is matrix, start time, end time, rotation vector, translation
 * vector. Keyframes sort by start time, and ValueImplied tests whether a frame's transform is
 * reproduced, within a small threshold, by blending the frames before and after it.
 */
using System;
using System.IO;
using Base3DWrappers;
using Utilities;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure
{
    public class NeoKeyFrame : IComparable
    {
        public float StartTime;
        public float EndTime;
        private const float ImpliedTransformThreshold = 0.0001f;
        public static float SmallTime = 0.001f;

        public MatrixClass RelativeTransform = MatrixClass.Create();
        public Vector3Class RotationVector = Vector3Class.Create();
        public Vector3Class TranslationVector = Vector3Class.Create();
        /// <summary>
        /// Per-instance scratch for ValueImplied, so calls on the same keyframe must not overlap.
        /// </summary>
        private MatrixClass implied_transl = MatrixClass.Create();

        internal NeoKeyFrame(float time, Vector3Class rotation, Vector3Class translation)
        {
            this.StartTime = time;
            this.EndTime = time;
            this.RotationVector.SetValue(rotation);
            this.TranslationVector.SetValue(translation);
        }

        public NeoKeyFrame(BinaryReader breader)
        {
            SerialUtilities.ReadMatrix(breader, this.RelativeTransform);
            this.StartTime = breader.ReadSingle();
            this.EndTime = breader.ReadSingle();
            SerialUtilities.ReadVector3(breader, RotationVector);
            SerialUtilities.ReadVector3(breader, TranslationVector);
        }

        public void Write(BinaryWriter bwriter)
        {
            SerialUtilities.Write(bwriter, this.RelativeTransform);
            bwriter.Write(StartTime);
            bwriter.Write(EndTime);
            SerialUtilities.Write(bwriter, RotationVector);
            SerialUtilities.Write(bwriter, TranslationVector);
        }

        public MatrixClass Rotation
        {
            get { throw new Exception("Shouldn't be here 0sd98u09"); }
        }

        public MatrixClass Translation
        {
            get { throw new Exception("Shouldn't be here 0sd98u09"); }
        }

        /// <summary>
        /// Start times closer than SmallTime (0.001) count as equal and throw, so sorting a list
        /// with, for example, frames at 1.0 and 1.0005 throws.
        /// </summary>
        public int CompareTo(object obj)
        {
            NeoKeyFrame kf = (NeoKeyFrame)obj;
            if (Math.Abs(StartTime - kf.StartTime) > SmallTime)
            {
                if (StartTime < kf.StartTime)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                throw new Exception("BotSerialize 26 : should 2 key frames have the same time?");
            }
        }

        public bool ValueEquals(NeoKeyFrame keyFrame)
        {
            return RelativeTransform == keyFrame.RelativeTransform;
        }

        /// <summary>
        /// determines whether a keyframe is implied by two others
        /// </summary>
        /// <param name="pre"></param>
        /// <param name="post"></param>
        /// <returns></returns>
        public bool ValueImplied(NeoKeyFrame pre, NeoKeyFrame post)
        {
            // t is how far this frame lies between pre's end and post's start, and 1 - t is the
            // blend weight. For example, pre ending at 0, post starting at 2 and this frame at 0.5
            // give t = 0.25 and weight 0.75. The frame counts as implied when the matrix
            // difference is below 0.0001.
            float t = (StartTime - pre.EndTime) / (post.StartTime - pre.EndTime);
            MatrixUtilities.BlendMatrices(pre.RelativeTransform, post.RelativeTransform,
                1 - t, implied_transl);
            float diff = MatrixClass.Diff(implied_transl, RelativeTransform);
            if (diff < ImpliedTransformThreshold)
            {
                return true;
            }
            return false;
        }

        private void VectorMerge(Vector3Class v_1, Vector3Class v_2, float weight, Vector3Class Result)//not used, but useful
        {
            Result.SetValue(v_1.X * (1 - weight) + v_2.X * weight,
                v_1.Y * (1 - weight) + v_2.Y * weight,
                v_1.Z * (1 - weight) + v_2.Z * weight);
        }
    }
}
