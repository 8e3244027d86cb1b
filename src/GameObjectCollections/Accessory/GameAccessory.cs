/*
 * Defines an accessory collection whose nodes attach to named connection points on a parent game
 * object. ConnectionNames and MeshOffsets run in step with CollectionNodes by index: node i
 * connects to the parent connection named ConnectionNames[i] using offset MeshOffsets[i].
 * ConnectAccessory records the parent, attaches each node and applies the optional decal texture.
 * DisconnectAccessory undoes those steps and clears the parent, and Dispose calls it when the
 * accessory is still attached. The binary reader constructor and Write share one layout: base
 * data, one name and matrix per node, then three flagged optional texture strings.
 */
using System;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody;

using MadPhysicsDefinitions.Bodies;
using MadPhysicsDefinitions.Primitives;

using EvteLor.Definitions.MadShaders;

using Base3DWrappers;

using System.IO;

using Utilities;

namespace GameObjectCollections.Accessory
{
    public class GameAccessory : BaseCollection
    {
        /// <summary>
        /// Indexed in step with CollectionNodes. The read constructor sizes this array and
        /// MeshOffsets from CollectionNodes.Length.
        /// </summary>
        protected String[] ConnectionNames = new string[0];
        protected MatrixClass[] MeshOffsets = new MatrixClass[0];
        protected String Texture, IconTexture, InfoTexture;

        public GameAccessory(GameInstance GameInstance) : base(GameInstance)
        {
          
        }
        /// <summary>
        /// Assigns the array references, so the copy and BaseAcc share the same ConnectionNames and
        /// MeshOffsets arrays.
        /// </summary>
        public GameAccessory(GameAccessory BaseAcc) : base(BaseAcc)
        {
            ConnectionNames = BaseAcc.ConnectionNames;
            MeshOffsets = BaseAcc.MeshOffsets;
            Texture = BaseAcc.Texture;
            IconTexture = BaseAcc.IconTexture;
            InfoTexture = BaseAcc.InfoTexture;
        }


        public override CollectionTypes CollectionType
        {
            get { return CollectionTypes.Accessory; }
        }

        public override void Dispose()
        {
            if (ParentObject != null)
                DisconnectAccessory();

            base.Dispose();
        }

        public void ConnectAccessory(GameObject ParentObject)
        {
            // Set before the nodes are connected, so Dispose can later see that the accessory is
            // attached and detach it.
            this.ParentObject = ParentObject;
            for (int i = 0; i < CollectionNodes.Length; i++)
                CollectionNodes[i].Connect(ParentObject.GetConnection(ConnectionNames[i]), MeshOffsets[i]);

            // The decal is registered with this accessory as the first argument.
            // DisconnectAccessory clears it by passing null for the same accessory.
            if (Texture != null)
                ParentObject.SetDecal(this, Texture);
        }
        public void DisconnectAccessory()
        {
            for (int i = 0; i < CollectionNodes.Length; i++)
                CollectionNodes[i].Disconnect();
            if (Texture != null)
                ParentObject.SetDecal(this, null);
            ParentObject = null;
        }

        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            // Writes one name and one matrix per node, in node order, which is the order the read
            // constructor rebuilds the arrays in.
            for (int i = 0; i < CollectionNodes.Length; i++)
            {
                bwriter.Write(ConnectionNames[i]);
                SerialUtilities.Write(bwriter, MeshOffsets[i]);
            }

            // Each optional string is preceded by a flag: false alone means absent, and true is
            // followed by the string.
            if (Texture == null)
                bwriter.Write(false);
            else
            {
                bwriter.Write(true);
                bwriter.Write(Texture);
            }
            if (String.IsNullOrEmpty(IconTexture))
                bwriter.Write(false);
            else
            {
                bwriter.Write(true);
                bwriter.Write(IconTexture);
            }
            if (String.IsNullOrEmpty(InfoTexture))
                bwriter.Write(false);
            else
            {
                bwriter.Write(true);
                bwriter.Write(InfoTexture);
            }

        }
        public GameAccessory(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            // The node count comes from data that base() has already read, so these arrays line up
            // with CollectionNodes.
            MeshOffsets = new MatrixClass[CollectionNodes.Length];
            ConnectionNames = new string[CollectionNodes.Length];

            for (int i = 0; i < CollectionNodes.Length; i++)
            {
                ConnectionNames[i] = breader.ReadString();
                MeshOffsets[i] = Utilities.SerialUtilities.ReadMatrix(breader);
            }

            if (breader.ReadBoolean())
                Texture = breader.ReadString();
            if (breader.ReadBoolean())
                IconTexture = breader.ReadString();
            if (breader.ReadBoolean())
                InfoTexture = breader.ReadString();
        }

        /// <summary>
        /// Passes the colour only to nodes whose ItemType is RigidBody. Nodes of any other type are
        /// skipped.
        /// </summary>
        internal void MaterialHack(int Red, int Green, int Blue)
        {
            for(int i = 0;i<CollectionNodes.Length;i++)
                if (CollectionNodes[i].ItemType == GameItemTypes.RigidBody)
                    ((GameRigidBody)CollectionNodes[i]).MaterialHack(Red, Green, Blue);
        }
    }
}
