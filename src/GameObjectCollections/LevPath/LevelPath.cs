/*
 * Holds a path as an ordered set of box-shaped physics volumes, kept in Nodes as a mirror of
 * CollectionNodes that GetNodes rebuilds. Reset arms only the first node as a character trigger.
 * GetPathSection turns a pair of nodes into a vertical plane facing along the path. When
 * SolidOnEnd is set, ActivateFinalNodeBlocking swaps the first node for a solid last node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;
using System.IO;
using GameObjects;
using Utilities;
using GameObjects.Entity;

namespace GameObjectCollections.LevPath
{
    public class LevelPath : BaseCollection
    {
        public List<GameEmptyPhysicsVolume> Nodes=new List<GameEmptyPhysicsVolume>();
        
        public float PathSpeed = 14;
        public bool SolidOnEnd = true;
        
        protected void Init()
        {
            GetNodes(Nodes);
            Reset();
        }

        public LevelPath(GameInstance GameInstance)
            : base(GameInstance)
        {
            Init();
        }

        public LevelPath(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            PathSpeed = breader.ReadSingle();
            SolidOnEnd = breader.ReadBoolean();
            Init();
        }





        public override void Write(System.IO.BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write(PathSpeed);
            bwriter.Write(SolidOnEnd);
        }


        public void Reset()
        {
            // With zero or one node nothing is changed.
            if (Nodes.Count <= 1)
                return;

            foreach(GameEmptyPhysicsVolume epv in Nodes)
                epv.Enabled=false;

            Node(0).Enabled = true;

            // Node 0 becomes a Trigger-typed body allowed against Character bodies, with collision
            // mode none; every other node stays disabled.
            Node(0).PhysicsBody.CollisionMode = MadPhysicsDefinitions.Bodies.CollisionModes.none;
            Node(0).PhysicsBody.ClearAllowedCollision();
            Node(0).PhysicsBody.AddAllowedCollision((int)PhysicsTypes.Character);

            Node(0).PhysicsBody.PhysicsType = (int)PhysicsTypes.Trigger;
        }

        public void GetPathSection(int node, Base3DWrappers.PlaneClass Result)
        {
            // Requires node + 1 < Nodes.Count. From (0,0,0) to (3,5,4) the height is dropped,
            // giving the normal (0.6,0,0.8), and the plane passes through the first node.
            tempV.SetAs_Subtract(Nodes[node + 1].Position, Nodes[node].Position);
            tempV.Y = 0;
            tempV.Normalize();

            Result.SetFromPointNormal(Nodes[node].Position, tempV);
        }




        /// <summary>
        /// Only when SolidOnEnd is set: disables the start trigger and makes the last node a
        /// collidable blocker for characters with its parent reference cleared.
        /// </summary>
        public void ActivateFinalNodeBlocking()
        {
            if (SolidOnEnd)
            {
                Nodes[0].Enabled = false;

                var LastNode = Nodes[Nodes.Count - 1];
                LastNode.Enabled = true;
                LastNode.PhysicsBody.CollisionMode = MadPhysicsDefinitions.Bodies.CollisionModes.AllowCollidable;
                LastNode.PhysicsBody.ClearAllowedCollision();
                LastNode.PhysicsBody.AddAllowedCollision((int)PhysicsTypes.Character);
                LastNode.ParentObject = null;
            }
        }

        public Base3DWrappers.Vector3Class FinalPosition 
        { 
            get
            {
                return this.Nodes[this.Nodes.Count - 1].Position;
            }
        }

        public Base3DWrappers.Vector3Class InitialPosition
        {
            get
            {
                return this.Nodes[0].Position;
            }
        }



        public override CollectionTypes CollectionType
        {
            get
            {
                return CollectionTypes.LevelPath;
            }
        }

        public GameEmptyPhysicsVolume Node(int i)
        {
            return (GameEmptyPhysicsVolume)CollectionNodes[i];
        }

        public void GetNodes(List<GameEmptyPhysicsVolume> Result)
        {
            Result.Clear();

            for (int i = 0; i < CollectionNodes.Length; i++)
                Result.Add(Node(i));
        }

        /// <summary>
        /// Compares by reference and throws when GO is not one of this path's nodes.
        /// </summary>
        public int NodeIndex(GameObject GO)
        {
            for (int i = 0; i < CollectionNodes.Length; i++)
            {
                if (CollectionNodes[i] == GO)
                    return i;
            }

            throw new Exception("logic error skudai988");
        }

        /// <summary>
        /// Disposes the node, rebuilds CollectionNodes without it so later indices shift down by
        /// one, then resyncs Nodes.
        /// </summary>
        public void RemoveNode(GameEmptyPhysicsVolume CurrentNode)
        {
            int index=NodeIndex( CurrentNode );

            List<GameObject> Items=new List<GameObject> (CollectionNodes);
            Items[index].Dispose();
            Items.RemoveAt(index);

            CollectionNodes=Items.ToArray();
            GetNodes(Nodes);
        }

        /// <summary>
        /// Creates a 1x1x1 box volume of the PathNode type and appends it to both the collection
        /// and Nodes, so the two stay in step without GetNodes.
        /// </summary>
        public GameEmptyPhysicsVolume AddPathNode()
        {
            GameEmptyPhysicsVolume pn = new GameEmptyPhysicsVolume(GameInstance, PhysicsTypes.PathNode, GameInstance.PhysicsWorld.PhysicsBodyStorage.LoadCompoundPhysicsBody(
                new MadPhysicsDefinitions.Bodies.Compound_CreationInfo(
                    new MadPhysicsDefinitions.Primitives.Box(1,1,1)
                    )));

            AddObject_Instant(pn);

            Nodes.Add(pn);

            return pn;
        }




    }
}
