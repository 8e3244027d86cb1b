/*
 * Holds one named animation as per-bone tracks indexed by bone slot, with null for slots that are
 * not animated. Tracks are kept either as NeoBone objects or, when read with LoadAsCompressed, as
 * CompressedBone objects. GetBoneTransform, BoneIsNull and GetBoneWeight choose the array by that
 * flag, while Write, IsValid, UpdateBoneWeights, ClipTo1Frame and CalculateRelative use Bones. The
 * stream holds the name, duration and slot count, then for each slot a presence flag followed by
 * the bone. Duration is the longest bone duration, and lookup times wrap into it.
 */
using System;
using System.IO;
using Base3DWrappers;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Rendering;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure
{
    public class NeoAnimation
    {
        private CompressedBone[] CompressedBones;
        private bool LoadAsCompressed;
        public NeoBone[] Bones;
        public string Name;
        public float Duration;

        /// <summary>
        /// Same layout as Write but with compressed bone payloads, so the result must be read back
        /// with LoadAsCompressed true; the compressed bones are also kept in CompressedBones.
        /// </summary>
        public void SaveAsCompressed(BinaryWriter bwriter)
        {
            bwriter.Write(Name);
            bwriter.Write(Duration);
            bwriter.Write(Bones.Length);
            this.CompressedBones = new CompressedBone[Bones.Length];
            for (int a = 0; a < Bones.Length; a++)
            {
                if (Bones[a] == null)
                {
                    bwriter.Write(false);
                }
                else
                {
                    bwriter.Write(true);
                    CompressedBones[a] = NeoBone.CreateCompressedKeyFrameArray(Bones[a]);
                    CompressedBones[a].Write(bwriter);
                }
            }
        }

        /// <summary>
        /// Both arrays become null, so any later use that indexes Bones or CompressedBones throws
        /// NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            this.CompressedBones = null;
            this.Bones = null;
        }

        /// <summary>
        /// Bones land in the slot given by their own Index, not by their position, and bones with
        /// no keyframes are left out. For example, bones with Index 3 and 1 and boneCount 5 fill
        /// slots 1 and 3, so boneCount must exceed every Index.
        /// </summary>
        public NeoAnimation(string name, NeoBone[] Bones, int boneCount)
        {
            this.Name = name;
            this.Bones = new NeoBone[boneCount];
            foreach (NeoBone b in Bones)
            {
                if (b != null && b.KeyFrames.Count != 0)
                {
                    this.Bones[b.Index] = b;
                }
            }
            
            DetermineDuration();
        }

        public NeoAnimation(BinaryReader breader)
        {
            this.Read(breader, false);
        }

        public NeoAnimation(BinaryReader breader, bool LoadAsCompressed)
        {
            this.Read(breader, LoadAsCompressed);
        }

        private void Read(BinaryReader breader, bool LoadAsCompressed)
        {
            this.LoadAsCompressed = LoadAsCompressed;
            this.Name = breader.ReadString();
            // Duration comes from the stream and is not recomputed from the bones.
            this.Duration = breader.ReadSingle();
            int BoneCount = breader.ReadInt32();
            if (LoadAsCompressed)
            {
                this.CompressedBones = new CompressedBone[BoneCount];
                for (int b = 0; b < BoneCount; b++)
                {
                    bool boneExists = breader.ReadBoolean();
                    if (boneExists)
                    {
                        this.CompressedBones[b] = new CompressedBone(breader);
                    }
                }
            }
            else
            {
                this.Bones = new NeoBone[BoneCount];
                for (int b = 0; b < BoneCount; b++)
                {
                    bool boneExists = breader.ReadBoolean();
                    if (boneExists)
                    {
                        this.Bones[b] = new NeoBone(breader);
                    }
                }
            }
        }

        public void Write(BinaryWriter bwriter)
        {
            bwriter.Write(Name);
            bwriter.Write(Duration);
            bwriter.Write(Bones.Length);
            foreach (NeoBone b in Bones)
            {
                if (b == null)
                {
                    bwriter.Write(false);
                }
                else
                {
                    bwriter.Write(true);
                    b.Write(bwriter);
                }
            }
        }

        public bool IsValid()
        {
            if (this.Bones.Length == 0)
            {
                return false;
            }
            return true;
        }

        private void DetermineDuration()
        {
            this.Duration = 0;
            foreach (NeoBone b in this.Bones)
            {
                if (b != null && this.Duration < b.Duration)
                {
                    this.Duration = b.Duration;
                }
            }
        }

        public void UpdateBoneWeights(float[] boneWeights)
        {
            if (boneWeights.Length != this.Bones.Length)
            {
                throw new Exception("BotSerialize 19 : bone counts don't match");
            }
            for (int a = 0; a < this.Bones.Length; a++)
            {
                // A negative weight marks an absent bone, and a weight of zero or more needs a
                // bone. For example, weights [0.5, -1] fit bones [b, null], while [0.5, 0.2]
                // throws.
                if ((boneWeights[a] < 0 && this.Bones[a] != null) || (boneWeights[a] >= 0 && this.Bones[a] == null))
                {
                    throw new Exception("BotSerialize 20 : bone info doesn't line up");
                }
                if (this.Bones[a] != null)
                {
                    this.Bones[a].Weight = boneWeights[a];
                }
            }
        }

        internal void ClipTo1Frame()
        {
            foreach (NeoBone b in Bones)
            {
                if (b != null)
                {
                    b.ClipTo1Frame();
                }
            }
        }

        private MatrixClass parenttransform;
        private MatrixClass tempM;
        public void GetBoneTransform(int boneIndex, float time, MatrixClass Result)
        {
            // Wraps the time by repeated subtraction: with Duration 2, time 5.5 becomes 3.5 and
            // then 1.5. A zero Duration skips the loop, and negative times clamp to 0.
            while (time > Duration && Duration > 0)
            {
                time -= Duration;
            }
            if (time < 0)
            {
                time = 0;
            }
            if (LoadAsCompressed)
            {
                CompressedBone bone = CompressedBones[boneIndex];
                if (bone != null)
                {
                    NeoBone.VirtualKeyFrame_CalculateRelativeTransformation(time, bone, Result);
                    return;
                }
            }
            else
            {
                NeoBone bone = Bones[boneIndex];
                if (bone != null)
                {
                    bone.CalculateRelativeTransformation(time, Result);
                    return;
                }
            }
            // Slots with no bone, in either storage mode, yield the identity transform.
            Result.SetAs_Identity();
        }

        /// <summary>
        /// Allocates the scratch matrices the recursion reuses, then starts at frame 0 with no
        /// parent (-1).
        /// </summary>
        public void CalculateRelative(BotFrame[] FrameHierarchy)
        {
            this.parenttransform = MatrixClass.Create();
            this.tempM = MatrixClass.Create();
            this.CalculateRelative(FrameHierarchy, 0, -1);
        }

        /// <summary>
        /// Walks the frame tree: -1 ends a sibling or child chain, and siblings are visited first
        /// with the same parent. Only animated bones become the parent for their children; an
        /// unanimated frame passes its own parent down, so Bones[parent] is always non-null here.
        /// </summary>
        void CalculateRelative(BotFrame[] FrameHierarchy, int current, int parent)
        {
            if(current < 0)
            {
                return;
            }

            CalculateRelative(FrameHierarchy, FrameHierarchy[current].Sibling, parent);
            if (this.Bones[current] != null)
            {
                for (int k = 0; k < this.Bones[current].KeyFrames.Count; k++)
                {
                    float time = this.Bones[current].KeyFrames[k].StartTime;
                    // Without an animated ancestor, the parent transform stays identity, and its
                    // inverse is also identity.
                    this.parenttransform.SetAs_Identity();
                    if (parent >= 0)
                    {
                        Bones[parent].CalculateRotationTransformation(time, GlobalTempValues.AnimateThread.TempMatrix_1);
                        Bones[parent].CalculateTranslateTransformation(time, GlobalTempValues.AnimateThread.TempMatrix_2);
                        parenttransform.SetAs_Multiply(GlobalTempValues.AnimateThread.TempMatrix_1, 
                        GlobalTempValues.AnimateThread.TempMatrix_2);
                    }
                    parenttransform.Invert();
                    tempM.SetAs_Multiply(Bones[current].KeyFrames[k].Rotation, Bones[current].KeyFrames[k].Translation, parenttransform);
                    // Stores a new matrix per keyframe because tempM is reused across every
                    // keyframe and bone.
                    Bones[current].KeyFrames[k].RelativeTransform = MatrixClass.Create(tempM);
                }
                
                CalculateRelative(FrameHierarchy, FrameHierarchy[current].FirstChild, current);
                return;
            }
            CalculateRelative(FrameHierarchy, FrameHierarchy[current].FirstChild, parent);
        }

        //hacks for our bone organiser
        public bool BoneIsNull(int Index)
        {
            if (LoadAsCompressed)
            {
                return CompressedBones[Index] == null;
            }
            else
            {
                return Bones[Index] == null;
            }
        }

        /// <summary>
        /// Requires a bone at Index in whichever array the current mode uses.
        /// </summary>
        internal float GetBoneWeight(int Index)
        {
            if (LoadAsCompressed)
            {
                return CompressedBones[Index].Weight;
            }
            else
            {
                return Bones[Index].Weight;
            }
        }
    }
}
