using System.Collections.Generic;
using Base3DWrappers;
using Utilities;

namespace LanbeDex
{
    /// <summary>
    /// The world's tree of boxes that sorts its enabled bodies by place: each body stands in the smallest
    /// quadrant that holds its bounding box, so a body can only touch bodies of its own quadrant, of the
    /// quadrants above it, and of those below it that it overlaps.
    /// </summary>
    public class PhysicsQuadrant : Quadrant
    {
        internal ExtendableArray<Body> Bodies = new ExtendableArray<Body>(10);

        public PhysicsQuadrant(Vector3Class QuadrantMin, Vector3Class QuadrantMax, bool Partition)
            : base(QuadrantMin, QuadrantMax)
        {
            // With the item limit at int.MaxValue the root never goes over it, so all bodies share
            // one quadrant.
            if (!Partition)
                MaxItemsPerQuad = int.MaxValue;
        }

        public List<Quadrant> SubQuads
        {
            get { return SubQuadrants; }
        }

        protected override Quadrant CreateNewQuadrant(Vector3Class QuadrantMin, Vector3Class QuadrantMax)
        {
            // Sub quadrants always partition, whatever the root was built with.
            return new PhysicsQuadrant(QuadrantMin, QuadrantMax, true);
        }

        protected override int ItemCount
        {
            get { return Bodies.Count; }
        }

        protected override bool DoTrimQuadrant
        {
            get { return Bodies.Count == 0; }
        }

        protected override void MergeWithSubQuad(Quadrant SubQuad)
        {
            PhysicsQuadrant Sub = (PhysicsQuadrant)SubQuad;
            for (int i = 0; i < Sub.Bodies.Count; i++)
            {
                // MyQuadrant must name the list that holds the body, because Place and Remove
                // remove it through that reference.
                Sub.Bodies[i].MyQuadrant = this;
                Bodies.Add(Sub.Bodies[i]);
            }
        }

        protected override void ReInsertItems()
        {
            // The list is swapped out and MyQuadrant is cleared first. This keeps Place from
            // removing each body from the list being replaced.
            ExtendableArray<Body> OldBodies = Bodies;
            Bodies = new ExtendableArray<Body>(10);
            for (int i = 0; i < OldBodies.Count; i++)
            {
                OldBodies[i].MyQuadrant = null;
                AddItemCheck(OldBodies[i], false);
            }
        }

        /// <summary>
        /// Puts the body into the smallest quadrant below this one that holds it.
        /// </summary>
        public void AddItemCheck(Body Body, bool Unused)
        {
            Place(Body, (PhysicsQuadrant)AddItemCheck(Body.AxisAlignedBoundingBoxMin, Body.AxisAlignedBoundingBoxMax));
        }

        /// <summary>
        /// Moves a body that moved into the quadrant that now holds it.
        /// </summary>
        public void ReinsertItemCheck(Body Body)
        {
            // A body that is not yet placed starts its search at this quadrant.
            PhysicsQuadrant Start = Body.MyQuadrant != null ? Body.MyQuadrant : this;
            Place(Body, (PhysicsQuadrant)Start.ReinsertItemCheck(Body.AxisAlignedBoundingBoxMin, Body.AxisAlignedBoundingBoxMax));
        }

        private static void Place(Body Body, PhysicsQuadrant Target)
        {
            // This keeps each body in exactly one Bodies list: it leaves the old quadrant before
            // it joins the new one.
            if (Body.MyQuadrant == Target)
                return;
            if (Body.MyQuadrant != null)
                Body.MyQuadrant.Bodies.RemoveObj(Body);
            Target.Bodies.Add(Body);
            Body.MyQuadrant = Target;
        }

        public void Remove(Body Body)
        {
            Bodies.RemoveObj(Body);
            Body.MyQuadrant = null;
        }

        public void Clear()
        {
            // Cleared bodies get a null MyQuadrant, so a later ReinsertItemCheck searches from the
            // quadrant it is called on.
            for (int i = 0; i < Bodies.Count; i++)
                Bodies[i].MyQuadrant = null;
            Bodies.Clear();
            for (int i = 0; i < SubQuadrants.Count; i++)
                ((PhysicsQuadrant)SubQuadrants[i]).Clear();
        }
    }
}
