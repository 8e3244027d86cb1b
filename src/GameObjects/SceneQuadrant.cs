/*
 * Partitions scene GameObjects in space on top of Utilities.Quadrant; each node keeps its own
 * objects in SceneNodes and may have SubQuadrants. AddItemCheck places an object in the quadrant
 * that the base class picks from the object's bounding box and records that node in the object's
 * MyQuadrant. Each frame, VisibleCheck tests quadrants against the camera, sets IsVisible and each
 * object's VisibleCheckResult, and collects the visible objects. DrawExtras, GatherMeshes and
 * DebugGetActiveQuadrants descend only into sub-quadrants already marked visible, so they rely on
 * VisibleCheck having run first.
 */
using System.Collections.Generic;
using EvteLor.Definitions;
using Utilities;

namespace GameObjects
{
    public class SceneQuadrant : Utilities.Quadrant
    {
        /// <summary>
        /// Counts only this node's own objects, not those held in sub-quadrants.
        /// </summary>
        protected override int ItemCount
        {
            get
            {
                return SceneNodes.Count;
            }
        }

        /// <summary>
        /// Swaps in an empty list first, then re-adds each object through AddItemCheck, so none is
        /// added back into the array being walked.
        /// </summary>
        protected override void ReInsertItems()
        {
            ExtendableArray<Entity.GameObject> nodes = SceneNodes;
            SceneNodes = new ExtendableArray<Entity.GameObject>();
            
            for (int i = 0; i < nodes.Count; i++)
            {
                AddItemCheck(nodes[i]);
            }
        }

        ExtendableArray<Entity.GameObject> SceneNodes = new ExtendableArray<Entity.GameObject>();
        public bool IsVisible;
        private GameInstance GameInstance;

        public SceneQuadrant(GameInstance GameInstance, Base3DWrappers.Vector3Class QuadrantMin,
            Base3DWrappers.Vector3Class QuadrantMax, bool Partition, 
            bool TopLevel) : base(QuadrantMin, QuadrantMax)
        {
            this.GameInstance = GameInstance;

            MaxItemsPerQuad = 15;
            // A quadrant built without partitioning returns before CreatePartitions.
            if (!Partition)
            {
                MaxItemsPerQuad = int.MaxValue; // no partition
                return;
            }

            // Only the top-level quadrant partitions at construction; CreateNewQuadrant passes
            // false for TopLevel.
            if (TopLevel)
            {
                CreatePartitions();
            }
        }
        /// <summary>
        /// Reused buffers for each object's bounding box, so an insert does not allocate.
        /// </summary>
        Base3DWrappers.Vector3Class AddMin = Base3DWrappers.Vector3Class.Create();
        Base3DWrappers.Vector3Class AddMax = Base3DWrappers.Vector3Class.Create();
        public void AddItemCheck(Entity.GameObject GameObject)
        {
            SceneQuadrant queuetoadd = this;
            // Objects flagged TopLevel skip the bounding-box placement and stay in this node.
            if (!GameObject.TopLevel)
            {
                GameObject.AxisAlignedBoundingBox(AddMin, AddMax);
                queuetoadd = (SceneQuadrant)AddItemCheck(AddMin, AddMax);
            }
            queuetoadd.SceneNodes.Add(GameObject);
            // MyQuadrant must name the node that holds the object, because RemoveItem searches
            // only one node.
            GameObject.MyQuadrant = queuetoadd;
        }

        protected override Quadrant CreateNewQuadrant(Base3DWrappers.Vector3Class QuadrantMin,
            Base3DWrappers.Vector3Class QuadrantMax)
        {
            return new SceneQuadrant(this.GameInstance, 
                QuadrantMin, QuadrantMax, 
                true, false);
        }
        
        public void VisibleCheck(ExtendableArray<Entity.GameObject> AnimateObjects)
        {
            VisibleCheck(false, AnimateObjects);
        }

        /// <summary>
        /// AlreadyGone passes a parent's invisibility down, so hidden sub-quadrants skip the camera
        /// test and all their objects are marked not visible.
        /// </summary>
        private void VisibleCheck(bool AlreadyGone, ExtendableArray<Entity.GameObject> AnimateObjects)
        {
            if (AlreadyGone)
            {
                IsVisible = false;
            } else {
                IsVisible = this.GameInstance.RenderController.Camera.IsVisibleByCamera(
                    QuadrantMin, QuadrantMax);
            }
            if (!IsVisible)
            {
                for (int i = 0; i < SceneNodes.Count; i++)
                {
                    SceneNodes.BaseArray[i].VisibleCheckResult = false;
                }
                for (int i = 0; i < SubQuadrants.Count; i++)
			    {
			                 ((SceneQuadrant)SubQuadrants[i]).VisibleCheck(true, AnimateObjects);
			    }
                return;
            }
            // Each object in a visible quadrant runs its own test, and only the objects that pass
            // are added to AnimateObjects.
            for (int i = 0; i < SceneNodes.Count; i++)
            {
                SceneNodes.BaseArray[i].VisibleCheck();
                if (SceneNodes.BaseArray[i].VisibleCheckResult)
                {
                    AnimateObjects.Add(SceneNodes.BaseArray[i]);
                }                
            }
            for (int i = 0; i < SubQuadrants.Count; i++)
			{
			                 ((SceneQuadrant)SubQuadrants[i]).VisibleCheck(false, AnimateObjects);
			    
			}
            
            
        }

        /// <summary>
        /// This node's objects always draw; sub-quadrants are entered only if visible.
        /// </summary>
        public void DrawExtras( bool DrawPhysics, bool DrawBones, bool DrawWireFrame)
        {
            for (int i = 0; i < SceneNodes.Count; i++)
            {
                SceneNodes.BaseArray[i].DrawExtras(DrawPhysics, DrawBones, DrawWireFrame);
            }

            for (int i = 0; i < SubQuadrants.Count; i++)
			{
			                  if(((SceneQuadrant)SubQuadrants[i]).IsVisible)
                                    ((SceneQuadrant)SubQuadrants[i]).DrawExtras(DrawPhysics, DrawBones, DrawWireFrame);
			    
			}
            
        }

        /// <summary>
        /// Only objects that passed the last VisibleCheck add drawables to MeshLevels.
        /// </summary>
        public void GatherMeshes(ExtendableArray<AlphaMeshClass>[] MeshLevels)
        {
            for (int i = 0; i < SceneNodes.Count; i++)
            {
                if (SceneNodes.BaseArray[i].VisibleCheckResult)
                {
                    SceneNodes.BaseArray[i].GetDrawableObjects(MeshLevels);
                }
            }

            for (int i = 0; i < SubQuadrants.Count; i++)
            {
                if (((SceneQuadrant)SubQuadrants[i]).IsVisible)
                    ((SceneQuadrant)SubQuadrants[i]).GatherMeshes(MeshLevels);

            }
            
        }

        /// <summary>
        /// Detaches objects from this node before emptying the list, then recurses; the
        /// sub-quadrants themselves remain.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < SceneNodes.Count; i++)
            {
                SceneNodes[i].MyQuadrant = null;
            }
            SceneNodes.ClearAndNull(null);

            for (int i = 0; i < SubQuadrants.Count; i++)
            {
                ((SceneQuadrant)SubQuadrants[i]).Clear();
            }
        }

        /// <summary>
        /// Searches only this node's list, so call it on the object's MyQuadrant.
        /// </summary>
        public void RemoveItem(Entity.GameObject gameObject)
        {
            SceneNodes.RemoveObj(gameObject);
            gameObject.MyQuadrant = null;
        }

        public void DebugDraw(RenderControllerInterface RenderController, bool Solid)
        {
            Base3DWrappers.Vector3Class extend = Base3DWrappers.Vector3Class.Create();
            // The box size is max minus min and its centre is min plus half of that; min (0,0,0)
            // and max (4,2,2) give a centre of (2,1,1).
            extend.SetAs_Subtract(QuadrantMax, QuadrantMin);
            MadPhysicsDefinitions.Primitives.Box b = new MadPhysicsDefinitions.Primitives.Box(
                extend);
            float hf = .5f;
            extend.SetAs_Multiply(extend, ref hf);
            extend.SetAs_Add(extend, QuadrantMin);
            b.Transform.SetAs_Translation(extend);
            Base3DWrappers.MatrixClass ident = Base3DWrappers.MatrixClass.Create();
            ident.SetAs_Identity();
            b.DebugDraw(ident, new Base3DWrappers.ColorClass(100, 255, 0, 0), !Solid, Solid,
                RenderController);
        }

        /// <summary>
        /// Collects leaf quadrants reached through visible sub-quadrants. A node with no
        /// sub-quadrants adds itself without checking its own IsVisible.
        /// </summary>
        internal void DebugGetActiveQuadrants(List<SceneQuadrant> ret)
        {
            if (SubQuadrants.Count > 0)
            {
                for (int i = 0; i < SubQuadrants.Count; i++)
                {
                    if (((SceneQuadrant)SubQuadrants[i]).IsVisible)
                    {
                        ((SceneQuadrant)SubQuadrants[i]).DebugGetActiveQuadrants(ret);
                    }
                }
            }
            else
            {
                ret.Add(this);
            }
        }

        protected override bool DoTrimQuadrant
        {
            // An empty node reports that it may be trimmed.
            get { return SceneNodes.Count == 0; }
        }
        
        protected override void MergeWithSubQuad(Utilities.Quadrant SubQuad)
        {
            // Repoints each moved object's MyQuadrant to this node so that RemoveItem still finds
            // it.
            for (int i = 0; i < ((SceneQuadrant)SubQuad).SceneNodes.Count; i++)
            {
                ((SceneQuadrant)SubQuad).SceneNodes[i].MyQuadrant = this;
            }
            SceneNodes.AddRange(((SceneQuadrant)SubQuad).SceneNodes);
        }

        /// <summary>
        /// Builds a depth-first text tree with one line per quadrant, "q" followed by its own
        /// object count, indented one tab per level.
        /// </summary>
        public static string RecursiveDebugFun(string currentstr, SceneQuadrant CurrentQuadrant, string CurrentTab)
        {
            currentstr += CurrentTab + "q " + CurrentQuadrant.SceneNodes.Count + "\r\n";
            for (int i = 0; i < CurrentQuadrant.SubQuadrants.Count; i++)
            {
                currentstr = RecursiveDebugFun(currentstr, (SceneQuadrant)CurrentQuadrant.SubQuadrants[i], CurrentTab + "\t");
            }
            return currentstr;
        }
    }
}
