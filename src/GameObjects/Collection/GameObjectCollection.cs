/*
 * Groups child game objects under one parent and forwards per-frame work to them. Nodes are read
 * from a stream as a count followed by one container per node, and Write saves them the same way.
 * Most passes, such as animating, the pre and post steps, extra drawing and enabling, loop over
 * the node array and skip disposed children. Drawing uses the VisibleCheckResult left by the last
 * VisibleCheck. Moving the collection applies the change since its last transform to each child.
 * Children can be added at once or queued until the next Animate, and each add or removal rebuilds
 * the array through a shared scratch list.
 */
using System;
using System.Collections.Generic;
using GameObjects.Entity;
using System.IO;
using Base3DWrappers;
using Utilities;
using EvteLor.Definitions.MadShaders;
using GameObjects.EntityStorage;

namespace GameObjects.Collection
{
    public abstract class GameObjectCollection : GameObject
    {

        /// <summary>
        /// Starts empty so loops and bounds work before anything is read or added; every change
        /// replaces the array instead of resizing it.
        /// </summary>
        protected GameObject[] CollectionNodes = new GameObject[0];
        public bool UseMultithreadedLoading= false;
        /// <summary>
        /// Scratch vectors for AxisAlignedBoundingBox, reused on each call.
        /// </summary>
        private Vector3Class temp_min=Vector3Class.Create();
        private Vector3Class temp_max=Vector3Class.Create();
        /// <summary>
        /// The collection's own transform; SetNonScaledTransform needs its old value to work out
        /// how far the children must move.
        /// </summary>
        private MatrixClass nonScaledTransform = MatrixClass.CreateFromIdentity();
        /// <summary>
        /// Update and tempM2 are scratch matrices for SetNonScaledTransform.
        /// </summary>
        private MatrixClass Update = MatrixClass.CreateFromIdentity();
        private MatrixClass tempM2 = MatrixClass.CreateFromIdentity();

        public GameObjectCollection(GameObjectCollection BaseEntity)
            : base(BaseEntity)
        {

            // The array reference itself is taken, so both collections share one node array, and
            // each node's parent becomes the new collection.
            this.CollectionNodes = BaseEntity.CollectionNodes;
            foreach (GameObject GO in this.CollectionNodes) { GO.ParentObject = this; }
            this.nonScaledTransform = BaseEntity.nonScaledTransform;

        }
        public GameObjectCollection(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            // Node data follows what the GameObject base constructor read; this overload does not
            // add the nodes to the scene.
            this.Read(breader,false);

        }

        public GameObjectCollection(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName, bool MultiThreaded, bool LoadIntoScene)
            : base(GameInstance, breader, ItemName)
        {
            this.UseMultithreadedLoading = MultiThreaded;
            // Same as the other reading constructor, except LoadIntoScene decides whether each
            // node goes into the scene as soon as it is created.
            this.Read(breader,LoadIntoScene);

        }
        
        private void Read(BinaryReader breader,bool LoadIntoScene)
        {
          

            this.CollectionNodes = new GameObject[breader.ReadInt32()];
            for (int i = 0; i < this.CollectionNodes.Length; i++)
            {
                // Each container is recycled right after it produces its node, so the container
                // must not be used after Create.
                GameObjectContainer Container = GameObjectContainer.LoadContainer(this.GameInstance,breader);
               
                this.CollectionNodes[i] = Container.Create(this.GameInstance);
                GameObjectContainer.Recycle(Container);


                // The parent is set before the node is added to the scene.
                this.CollectionNodes[i].ParentObject = this;

                if (LoadIntoScene)
                {
                    GameInstance.Scene.AddNode_Instant(this.CollectionNodes[i]);
                }

            }

        }

        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);

            bwriter.Write(this.CollectionNodes.Length);
            for (int i = 0; i < this.CollectionNodes.Length; i++)
            {
                // Each node is written through its default container, mirroring the LoadContainer
                // calls in Read.
                GameObjectContainer Container = GameObjectContainer.GetDefaultContainer(this.CollectionNodes[i]);
                Container.Write(bwriter);

            }
        }
        /// <summary>
        /// Only Use if you know what you are doing ie, you are lowlevel programming with the class
        /// I only added this for a render test, so it individually takes GetDrawableObjects, controlling draw. 
        /// </summary>
        public GameObject[] CollectionNodes_Internal
        {
            // Hands out the live array; AddObject_Instant, RemoveObject and UpdateNewObjects
            // replace it, so a held reference can go stale.
            get { return this.CollectionNodes; }
        }
        public List<GameObject> DebugGetCollectionNodes
        {
            get
            {
                // Returns a copy, so changes to the list leave the collection unchanged.
                return new List<GameObject>(this.CollectionNodes);

            }
        }

        public GameObjectCollection(GameInstance GameInstance)
            : base(GameInstance)
        {
        }

        public override GameItemTypes ItemType
        {
            get
            {
                return GameItemTypes.Collection;
            }
        }

        public override void Animate(float SecondsElapsed)
        {
            // Objects queued by AddObject join first, so they animate in this same call.
            this.UpdateNewObjects();

            foreach (GameObject GO in this.CollectionNodes)
            {
                if (!GO.Disposed)
                {
                    GO.Animate(SecondsElapsed);
                }
            }
        }

        public override void AxisAlignedBoundingBox(Vector3Class Min, Vector3Class Max)
        {
            // Starts with inverted extremes so the first child's box replaces them; with no nodes
            // Min stays at float.MaxValue and Max at float.MinValue.
            Min.SetValue(float.MaxValue, float.MaxValue, float.MaxValue);
            Max.SetValue(float.MinValue, float.MinValue, float.MinValue);

            foreach (GameObject GO in CollectionNodes)
            {

                GO.AxisAlignedBoundingBox(temp_min,temp_max);
                Min.X = Math.Min(Min.X, temp_min.X);
                Min.Y = Math.Min(Min.Y, temp_min.Y);
                Min.Z = Math.Min(Min.Z, temp_min.Z);

                
                Max.X = Math.Max(Max.X, temp_max.X);
                Max.Y = Math.Max(Max.Y, temp_max.Y);
                Max.Z = Math.Max(Max.Z, temp_max.Z);                
            }
        }

        public override bool IsVisibleByCamera
        {
            get
            {
                
                // True as soon as any non-disposed child is visible; an empty collection reports
                // false.
                for (int i = 0; i < CollectionNodes.Length; i++)
                {
                    GameObject GO = CollectionNodes[i];
                    if (!GO.Disposed && GO.IsVisibleByCamera)
                    {
                        return true;
                    }

                }
                return false;
            }
        }
        public override void GetDrawableObjects(ExtendableArray<AlphaMeshClass>[] MeshLevels)
        {

            for (int i = 0; i < CollectionNodes.Length; i++)
            {
                GameObject GO = CollectionNodes[i];

                // Uses the result stored by the last VisibleCheck, so VisibleCheck must run
                // earlier in the frame for this to be current.
                if (GO.VisibleCheckResult)
                {

                    GO.GetDrawableObjects(MeshLevels);
                }
            }
        }
        public override void VisibleCheck()
        {
            bool Result = false;


            for (int i = 0; i < CollectionNodes.Length; i++)
            {
                GameObject GO = CollectionNodes[i];
                // Each child's check runs before the OR, so every child refreshes its
                // VisibleCheckResult even after one has been found visible.
                GO.VisibleCheck();
                Result = Result || GO.VisibleCheckResult;
            }

            VisibleCheckResult = Result;
        }
        public override void Draw(DrawOrder Level)
        {
            // Collections draw through their children via GetDrawableObjects or DrawAll; calling
            // Draw on a collection throws.
            throw new Exception("Collection Logic Error zdoiuj890o");
        }
        public override void DrawExtras(bool DrawPhysics, bool DrawBones, bool DrawWireFrame)
        {
            
            for (int i = 0; i < CollectionNodes.Length; i++)
            {
                GameObject GO = CollectionNodes[i];
                if (!GO.Disposed)
                {
                    GO.DrawExtras(DrawPhysics, DrawBones, DrawWireFrame);
                }
            }
        }
        public override void DrawAll(bool DrawWireFrame)
        {
            
            for (int i = 0; i < CollectionNodes.Length; i++)
            {
                GameObject GO = CollectionNodes[i];
                if (GO.VisibleCheckResult)
                {
                    GO.DrawAll(DrawWireFrame);
                }
            }
        }

        public override void Dispose()
        {
            // Returns early on a second Dispose; children already disposed elsewhere are skipped.
            if (this.Disposed)
            {
                return;
            }
            base.Dispose();
            foreach (GameObject GO in this.CollectionNodes)
            {
                if (!GO.Disposed)
                {

                    GO.Dispose();
                }
            }
        }

        public override MatrixClass NonScaledTransform
        {
            get
            {
                return this.nonScaledTransform;
            }
        }

        public override void SetNonScaledTransform(MatrixClass Value)
        {
            // The single-argument form moves the children along with the collection.
            SetNonScaledTransform(Value,true);
        }
        public virtual void SetNonScaledTransform(MatrixClass Value,bool MoveCollection)
        {
            // Update = inverse(old) × new, the change from the old transform to the new one.
            // Multiplying each child's transform by it keeps the child's placement relative to the
            // collection. Example with translations: old at (1,0,0) and new at (3,0,0) give Update
            // as a (2,0,0) shift, so a child at (5,0,0) moves to (7,0,0).
            Update.SetAs_Inverse(this.nonScaledTransform);
            Update.SetAs_Multiply(Update, Value);

            if (MoveCollection)
            {
                foreach (GameObject GO in this.CollectionNodes)
                {
                    if (!GO.Disposed)
                    {

                        tempM2.SetAs_Multiply(GO.NonScaledTransform, Update);
                        GO.SetNonScaledTransform(tempM2);
                    }
                }
            }

            // Stored last because Update had to be computed from the old value; with
            // MoveCollection false, only this stored transform changes.
            this.nonScaledTransform.SetValue(Value);
        }
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                // Enabling or disabling the collection sets the same flag on every non-disposed
                // child.
                base.Enabled = value;
                foreach (GameObject GO in this.CollectionNodes)
                {
                    if (!GO.Disposed)
                    {
                        GO.Enabled = value;
                    }
                }
            }
        }
        /// <summary>
        /// tempList is scratch space shared by the array rebuilds below; NewObjects holds children
        /// queued by AddObject.
        /// </summary>
        List<GameObject> tempList = new List<GameObject>();
        List<GameObject> NewObjects = new List<GameObject>();
        private void UpdateNewObjects()
        {
            if (NewObjects.Count > 0)
            {
                tempList.Clear();
                tempList.AddRange(CollectionNodes);
                tempList.AddRange(NewObjects);
                // Queued objects are appended after the existing nodes, in the order they were
                // added.
                CollectionNodes = tempList.ToArray();
                NewObjects.Clear();
                return;
            }
        }
        public void AddObject(GameObject NewObject)
        {
            // The parent is set now, but the node only appears in CollectionNodes once Animate
            // runs UpdateNewObjects.
            NewObjects.Add(NewObject);
            NewObject.ParentObject = this;
            return;
        }
        /// <summary>
        /// Returns index of the newly added item
        /// </summary>
        public int AddObject_Instant(GameObject NewObject)
        {
            NewObject.ParentObject = this;

            tempList.Clear();
            tempList.AddRange(CollectionNodes);
            tempList.Add(NewObject);
            CollectionNodes = tempList.ToArray();
            // Index of the appended node: a collection with 3 nodes returns 3.
            return CollectionNodes.Length - 1;
        }
        public GameObject RemoveObject(int Index)
        {
            tempList.Clear();
            tempList.AddRange(CollectionNodes);
            // An index outside 0..Count-1 throws from the List indexer. Later nodes shift down by
            // one, and the removed node keeps its ParentObject and is not disposed.
            GameObject GameItem = tempList[Index];
            tempList.RemoveAt(Index);
            CollectionNodes = tempList.ToArray();
            return GameItem;
        }

        /// <summary>
        /// PreAnimate, PostAnimate, PreEvents, PostEvents, PreRender and ReddoFreddo each forward
        /// the call to every non-disposed child in array order.
        /// </summary>
        public override void PreAnimate()
        {
          

            foreach (GameObject GO in this.CollectionNodes)
            {
                if (!GO.Disposed)
                {
                    GO.PreAnimate();
                }
            }
        }

        public override void PostAnimate()
        {
           

            foreach (GameObject GO in this.CollectionNodes)
            {
                if (!GO.Disposed)
                {
                    GO.PostAnimate();
                }
            }
        }
        public override void PreEvents()
        {
            
            foreach (GameObject GO in this.CollectionNodes)
            {
                if (!GO.Disposed)
                {
                    GO.PreEvents();
                }
            }
        }
        public override void PostEvents()
        {
           

            foreach (GameObject GO in this.CollectionNodes)
            {
                if (!GO.Disposed)
                {
                    GO.PostEvents();
                }
            }
        }
        public override void PreRender()
        {
          
            foreach (GameObject GO in this.CollectionNodes)
            {
                if (!GO.Disposed)
                {
                    GO.PreRender();
                }
            }
        }
        public override void ReddoFreddo(bool RedOn)
        {
            foreach (GameObject GO in this.CollectionNodes)
            {
                if (!GO.Disposed)
                {
                    GO.ReddoFreddo(RedOn);
                }
            }
        }
        public override string DebugFun2(string Str, string Tab)
        {
            
            Str = base.DebugFun2(Str, Tab);
            // Children are printed one tab deeper than the collection, including children that are
            // disposed.
            Tab += "\t";
            foreach (GameObject GO in this.CollectionNodes)
            {
                Str = GO.DebugFun2(Str, Tab);
            }
            return Str;
        }
        
    }
}
