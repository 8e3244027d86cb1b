/*
 * An abstract spatial tree of axis-aligned boxes that places items by their bounding boxes.
 * Subclasses store the items and supply node creation, item counts, reinsertion and merging, while
 * this base decides where each box belongs. AddItemCheck descends to the deepest node that fully
 * contains a box. When a full leaf is reached, it is cut along its longest axis and its items are
 * reinserted first. Trim later drops discardable branches and collapses single-child chains, and
 * Lock stops further splitting.
 */
using System;
using System.Collections.Generic;
using Base3DWrappers;

namespace Utilities
{
    public abstract class Quadrant
    {
        protected List<Quadrant> SubQuadrants = new List<Quadrant>();
        protected Vector3Class QuadrantMax = Vector3Class.Create();
        protected Vector3Class QuadrantMin = Vector3Class.Create();
        /// <summary>
        /// The number of slices the longest axis is cut into. The other two axes stay whole.
        /// </summary>
        protected float SubQuadCount = 2;
        /// <summary>
        /// A leaf holding this many items or more splits on the next insertion unless it is locked.
        /// </summary>
        protected int MaxItemsPerQuad = 5;
        private bool Locked = false;
        public bool UseYZPartitioning = false;
        /// <summary>
        /// This is null on the root. ReinsertItemCheck climbs this chain.
        /// </summary>
        public Quadrant ParentQuadrant = null;
        protected int QuadrantLevel = 0;

        protected abstract Quadrant CreateNewQuadrant(Vector3Class QuadrantMin, Vector3Class QuadrantMax);
        protected abstract bool DoTrimQuadrant
        { get; }
        protected abstract void MergeWithSubQuad(Quadrant SubQuad);
        protected abstract int ItemCount
        { get; }
        protected abstract void ReInsertItems();

        public Quadrant(Vector3Class QuadrantMin, Vector3Class QuadrantMax)
        {
            this.QuadrantMax.SetValue(QuadrantMax);
            this.QuadrantMin.SetValue(QuadrantMin);
        }

        /// <summary>
        /// Picks the axis with the largest extent, with ties going to the earlier axis because the
        /// comparison is strict, and cuts it into SubQuadCount equal pieces. For example, extents
        /// (10,4,6) with SubQuadCount 2 give a partition size of (5,4,6).
        /// </summary>
        protected void CreatePartitions()
        {
            Vector3Class FullQuadrantSize = Vector3Class.Create();
            FullQuadrantSize.SetAs_Subtract(QuadrantMax, QuadrantMin);

            int DominantComponent = 0;
            float PartitionSize = FullQuadrantSize[DominantComponent] / SubQuadCount;

            for (int i = 1; i < 3; i++)
            {
                if (FullQuadrantSize[i] > FullQuadrantSize[DominantComponent])
                {
                    DominantComponent = i;
                    PartitionSize = FullQuadrantSize[DominantComponent] / SubQuadCount;
                }
            }

            FullQuadrantSize[DominantComponent] = PartitionSize;
            
            CreatePartitions(FullQuadrantSize);
        }
        private void CreatePartitions(Vector3Class PartitionSize)
        {
            Vector3Class FullQuadrantSize = Vector3Class.Create();
            Vector3Class QuadrantCenter = Vector3Class.Create();
            FullQuadrantSize.SetAs_Subtract(QuadrantMax, QuadrantMin);
            float temp = 0.5f;
            QuadrantCenter.SetAs_Multiply(FullQuadrantSize, ref temp);
            QuadrantCenter.SetAs_Add(QuadrantCenter, QuadrantMin);
            Vector3Class SubQuadStartPos = Vector3Class.Create();
            Vector3Class SubQuadIndex = Vector3Class.Create();

            temp = 0.5f;

            // Each count is the extent divided by the partition size, rounded up. A zero partition
            // size, which comes from a flat box, gives 1. For extents (10,4,6) and partition size
            // (5,4,6), the counts are 2, 1 and 1, so two children are created along X.
            int DivideX = PartitionSize.X > 0 ? (int)Math.Ceiling(FullQuadrantSize.X / PartitionSize.X) : 1;
            int DivideY = PartitionSize.Y > 0 ? (int)Math.Ceiling(FullQuadrantSize.Y / PartitionSize.Y) : 1;
            int DivideZ = PartitionSize.Z > 0 ? (int)Math.Ceiling(FullQuadrantSize.Z / PartitionSize.Z) : 1;

            for (int x = 0; x < DivideX; x++)
            {
                for (int y = 0; y < DivideY; y++)
                {
                    for (int z = 0; z < DivideZ; z++)
                    {
                        temp = 0.5f;
                        
                        SubQuadStartPos.SetAs_Multiply(FullQuadrantSize, ref temp);
                        // The center minus half the size is QuadrantMin, so every child is offset
                        // from this node's min corner.
                        SubQuadStartPos.SetAs_Subtract(QuadrantCenter, SubQuadStartPos);

                        SubQuadIndex.SetValue(x * PartitionSize.X, y * PartitionSize.Y, z * PartitionSize.Z);

                        SubQuadStartPos.SetAs_Add(SubQuadStartPos, SubQuadIndex);
                        
                        // SubQuadIndex now holds the child's max corner. Both vectors are reused
                        // on every iteration, which works because the constructor copies them, as
                        // the base constructor does.
                        SubQuadIndex.SetAs_Add(SubQuadStartPos, PartitionSize);

                        Quadrant NewSub = CreateNewQuadrant(SubQuadStartPos, SubQuadIndex);

                        SubQuadrants.Add(NewSub);

                        NewSub.ParentQuadrant = this;

                        NewSub.UseYZPartitioning = this.UseYZPartitioning;

                        NewSub.QuadrantLevel = QuadrantLevel + 1;
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether this node should be kept, which is true when DoTrimQuadrant is false or
        /// any child is kept. Children that return false are removed from SubQuadrants.
        /// </summary>
        public bool Trim()
        {
            bool Keep = !DoTrimQuadrant;
            List<Quadrant> QuadList = SubQuadrants;
            SubQuadrants = new List<Quadrant>();

            for (int i = 0; i < QuadList.Count; i++)
            {
                bool b = QuadList[i].Trim();
                Keep = Keep || b;
                if (b)
                    SubQuadrants.Add(QuadList[i]);
            }
            // If exactly one child survives, this node absorbs it through MergeWithSubQuad and
            // takes over that child's children. Levels and parents below are then recomputed,
            // while this node keeps its own level and parent.
            if (SubQuadrants.Count == 1)
            {
                MergeWithSubQuad(SubQuadrants[0]);
                SubQuadrants = SubQuadrants[0].SubQuadrants;
                UpdateLevelAndParents(QuadrantLevel, ParentQuadrant);
                
            }
            return Keep;
        }

        private void UpdateLevelAndParents(int Level, Quadrant Parent)
        {
            QuadrantLevel = Level;
            ParentQuadrant = Parent;

            for (int i = 0; i < SubQuadrants.Count; i++)
            {
                SubQuadrants[i].UpdateLevelAndParents(Level + 1, this);
            }
        }

        /// <summary>
        /// Locks this node and every node below it. AddItemCheck never splits a locked leaf.
        /// </summary>
        public void Lock()
        {
            Locked = true;
            for (int i = 0; i < SubQuadrants.Count; i++)
            {
                SubQuadrants[i].Lock();
            }
        }

        public string DebugInfo
        {
            get
            {
                return GetDebugInfo("");
            }
        }

        /// <summary>
        /// Produces one line per node showing its ItemCount, in depth-first order, with one extra
        /// leading space for each level of depth.
        /// </summary>
        private string GetDebugInfo(string tabstr)
        {
            string FullInfo = string.Format("{0}{1}\r\n", tabstr, ItemCount);
            string TabPlus1 = tabstr + " ";

            for (int i = 0; i < SubQuadrants.Count; i++)
            {
                FullInfo += SubQuadrants[i].GetDebugInfo(TabPlus1);
            }
            return FullInfo;
        }

        /// <summary>
        /// Returns the node the item should be stored in, and the caller adds the item there. A
        /// split can happen along the way.
        /// </summary>
        public Quadrant AddItemCheck(Vector3Class Min, Vector3Class Max)
        {
            if (SubQuadrants.Count == 0)
            {
                // A leaf that is locked or holds fewer than MaxItemsPerQuad items takes the item.
                // Otherwise the leaf splits, its own items are spread out through ReInsertItems,
                // and the call repeats on what is now an inner node.
                if (Locked || ItemCount < MaxItemsPerQuad)
                    return this;
                CreatePartitions();
                ReInsertItems();
                return AddItemCheck(Min, Max);
            }

            bool AmbiguousQuadrants = false;
            int Found = -1;
            // Looks for the child that fully contains the box. Containment includes the boundary
            // faces, which neighbouring children share.
            for (int i = 0; i < SubQuadrants.Count; i++)
            {
                if (SubQuadrants[i].ItemIsInQuadrant(Min, Max))
                {
                    if (Found >= 0)
                    {
                        AmbiguousQuadrants = true;
                        break;
                    }
                    else
                    {
                        Found = i;
                    }
                }
            }
            // Finding more than one containing child is treated as an error, and the method
            // throws.
            if (AmbiguousQuadrants)
            {
                throw new Exception("Quadrant Logic Error 9z8dsh98");
            }
            if (Found >= 0)
            {
                return SubQuadrants[Found].AddItemCheck(Min, Max);
            }
            // A box that no single child contains, because it straddles a split, stays in this
            // inner node.
            return this;
        }

        /// <summary>
        /// Boxes that only touch count as overlapping, because each rejection test uses a strict
        /// comparison.
        /// </summary>
        public bool ItemIntersectsQuadrant(Vector3Class AABBMin, Vector3Class AABBMax)
        {
            //            | *****
            //            |
            // *** -----  |       ----- ***
            //            |
            //            | *****          2D case: not overlap
            //            |                x >> not overlap
            //            | *****
            //            |       -----
            // *** -----  |
            //            |
            //            | *****          same for 3D & 1D
            //
            if (AABBMin.X > QuadrantMax.X
                || AABBMax.X < QuadrantMin.X
                || AABBMin.Y > QuadrantMax.Y
                || AABBMax.Y < QuadrantMin.Y
                || AABBMin.Z > QuadrantMax.Z
                || AABBMax.Z < QuadrantMin.Z)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Containment includes the faces, so a box equal to this node's box counts as inside.
        /// </summary>
        public bool ItemIsInQuadrant(Vector3Class AABBMin, Vector3Class AABBMax)
        {
            if (AABBMax.X > QuadrantMax.X
                || AABBMin.X < QuadrantMin.X
                || AABBMax.Y > QuadrantMax.Y
                || AABBMin.Y < QuadrantMin.Y
                || AABBMax.Z > QuadrantMax.Z
                || AABBMin.Z < QuadrantMin.Z)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Climbs parents until one contains the box, then descends from that node with
        /// AddItemCheck. The root returns itself even when the box lies outside it.
        /// </summary>
        public Quadrant ReinsertItemCheck(Vector3Class Min, Vector3Class Max)
        {
            if (ItemIsInQuadrant(Min, Max))
                return AddItemCheck(Min, Max);
            if (ParentQuadrant == null)
                return this;
            return ParentQuadrant.ReinsertItemCheck(Min, Max);
        }
    }
}
