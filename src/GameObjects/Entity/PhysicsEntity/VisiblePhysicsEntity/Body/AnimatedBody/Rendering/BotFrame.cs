/*
 * Represents one frame of an animated body's frame tree and its bone data, read from and written
 * to a binary stream in one fixed field order. Frames that own meshes get a BoneMatrices array
 * sized by boneCount. After SetUpLockedBoneUpdate, three arrays rotate under a lock. The physics
 * side fills BoneMatrices and publishes it with BoneMatricesUpdate, and GetRenderBoneMatrices
 * takes the newest published array for rendering. Because of these swaps, the array being filled
 * is never the one handed out for rendering.
 */
using System;
using System.Linq;
using System.IO;
using EvteLor.Definitions;
using EvteLor.Definitions.MadShaders;
using EvteLor.Definitions.MadCamera;
using EvteLor.Definitions.MadMesh;
using Base3DWrappers;
using Utilities;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Rendering
{
    public class BotFrame
    {
        /// <summary>
        /// These are indices into the frame list; -1 means no parent, sibling or child.
        /// </summary>
        public int Parent = -1, Sibling = -1, FirstChild = -1, index;
        private MatrixClass combinedTransformationMatrix = MatrixClass.CreateFromIdentity();
        public int boneCount;
        public MatrixClass[] offsetMatrices = null;

        public int[] frameMatrixIndices = null;
        internal string name;
        public int connectionIndex = -1, damageIndex = -1;
        public int[] meshIndices = null;

        public MatrixClass[] BoneMatrices;
        private MatrixClass[] TempBoneMatrices;
        private MatrixClass[] RenderBoneMatrices;
        private bool BoneMatrixUpdate;                              //Signals that the renderthread version (RenderBoneMatrices) needs to be updated.
        private readonly object BoneMatrixLock = new object();

        public BotFrame(string name, int index)
        {
            this.index = index;
            this.name = name;
        }

        public BotFrame(BinaryReader breader)
        {
            

            this.Sibling = breader.ReadInt32();
            this.FirstChild = breader.ReadInt32();
            this.Parent = breader.ReadInt32();
            this.index = breader.ReadInt32();
            this.boneCount = breader.ReadInt32();

            // A boolean flag precedes the name so that a null name round-trips: Write emits false
            // and no string for null.
            bool NameExists = breader.ReadBoolean();
            if (NameExists)
            {
                this.name = breader.ReadString();
            }
            this.frameMatrixIndices = SerialUtilities.ReadIntArray(breader);

            // A count of zero leaves offsetMatrices null, matching Write, which writes 0 for a
            // null array.
            int offsetCount = breader.ReadInt32();
            if (offsetCount > 0)
            {
                this.offsetMatrices = new MatrixClass[offsetCount];
                for (int j = 0; j < offsetCount; j++)
                {
                    offsetMatrices[j] = SerialUtilities.ReadMatrix(breader);
                }
            }
            this.meshIndices = SerialUtilities.ReadIntArray(breader);
            this.connectionIndex = breader.ReadInt32();
            this.damageIndex = breader.ReadInt32();

            // Bone matrices are allocated only for frames with at least one mesh index; other
            // frames keep BoneMatrices null.
            if (this.meshIndices != null && this.meshIndices.Length > 0)
            {
                this.BoneMatrices = new MatrixClass[this.boneCount];
                for (int i = 0; i < this.BoneMatrices.Length; i++) { this.BoneMatrices[i] = MatrixClass.Create(); }
            }
        }

        public void Write(BinaryWriter bwriter)
        {
            
            bwriter.Write(this.Sibling);
            bwriter.Write(this.FirstChild);
            bwriter.Write(this.Parent);
            bwriter.Write(this.index);

            bwriter.Write(this.boneCount);
            if (this.name == null)
            {
                bwriter.Write(false);
            }
            else
            {
                bwriter.Write(true);
                bwriter.Write(this.name);
            }
            SerialUtilities.Write(bwriter, this.frameMatrixIndices);
            if (this.offsetMatrices == null)
            {
                bwriter.Write(0);
            }
            else
            {
                bwriter.Write(this.offsetMatrices.Length);
                foreach (MatrixClass mat in this.offsetMatrices)
                {
                    SerialUtilities.Write(bwriter, mat);
                }
            }
            SerialUtilities.Write(bwriter, this.meshIndices);
            bwriter.Write(this.connectionIndex);
            bwriter.Write(this.damageIndex);
        }


        public MatrixClass CombinedTransformationMatrix { get { return this.combinedTransformationMatrix; } }

        public void SetCombinedTransformationMatrix(MatrixClass Value)
        {
            // An invalid matrix throws before anything is stored.
            if(!Value.IsValid())
            {
                throw new Exception("ani logic exception a8w9");
            }
            this.combinedTransformationMatrix.SetValue(Value);
        }


        public void Dispose(RenderControllerInterface RenderController)
        {
           
        }

        /// <summary>
        /// Auxillary thread version of this body part used while the physics thread
        /// updates its values.
        /// </summary>
        public void SetUpLockedBoneUpdate()
        {
            // This requires BoneMatrices to exist already, which the stream constructor provides
            // for frames with meshes. Both new arrays are built from the current bone matrices, so
            // the first render has data.
            if (this.meshIndices != null && this.meshIndices.Length > 0)
            {
                this.TempBoneMatrices = new MatrixClass[this.boneCount];
                this.RenderBoneMatrices = new MatrixClass[this.boneCount];
                for(int i=0; i<BoneMatrices.Length; i++)
                {
                    this.TempBoneMatrices[i] = MatrixClass.Create(this.BoneMatrices[i]);
                    this.RenderBoneMatrices[i] = MatrixClass.Create(this.BoneMatrices[i]);
                }
            }
        }

        /// <summary>
        /// The physics thread requests a source to fill with the most
        /// recently updated values. This version is safe from interupting
        /// simultaneous reads/writes from the render thread counterpart.
        /// </summary>
        public void BoneMatricesUpdate()
        {
            if (this.TempBoneMatrices != null)
            {
                MatrixClass[] SwapMatrix;
                lock (this.BoneMatrixLock)
                {
                    // Example: physics has just filled array A. After this swap, BoneMatrices is
                    // the spare B for the next fill, TempBoneMatrices holds A as the newest
                    // complete set, and the flag tells the render side to pick it up.
                    SwapMatrix = this.BoneMatrices;
                    this.BoneMatrices = this.TempBoneMatrices;
                    this.TempBoneMatrices = SwapMatrix;
                    this.BoneMatrixUpdate = true;
                }
            }
        }

        public MatrixClass[] GetRenderBoneMatrices()
        {
            // Without SetUpLockedBoneUpdate there is no spare array, so the live BoneMatrices are
            // returned directly.
            if (this.TempBoneMatrices != null)
            {
                MatrixClass[] SwapMatrix;
                lock (this.BoneMatrixLock)
                {
                    
                    // Swap only when physics has published since the last call; otherwise
                    // TempBoneMatrices holds the render side's old array, not new data, and the
                    // current render array is kept. Continuing the example, A becomes
                    // RenderBoneMatrices and the previous render array becomes the spare.
                    if (this.BoneMatrixUpdate)
                    {
                        SwapMatrix = this.RenderBoneMatrices;
                        this.RenderBoneMatrices = this.TempBoneMatrices;
                        this.TempBoneMatrices = SwapMatrix;
                        this.BoneMatrixUpdate = false;
                    }
                    
                }
                return this.RenderBoneMatrices;
            }
            return this.BoneMatrices;
        }

       
    }
}
