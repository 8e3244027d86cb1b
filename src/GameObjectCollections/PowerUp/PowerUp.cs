/*
 * Represents a collectible power-up whose node 0 is the item body, with optional idle and use
 * particle machines found in CollectionNodes by PMIndex and UsePMIndex (-1 for none). Init sets
 * the body's collisions and attaches both machines to it. Use hides the item and idle effect while
 * playing the use sound and use particles. Reset re-enables the collection, and the Enabled setter
 * switches the use particles off again.
 */
using System.Collections.Generic;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using System.IO;
using Utilities;
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;

namespace GameObjectCollections.PowerUp
{
    public class GamePowerUp : BaseCollection
    {

        public enum PowerUpTypes
        {
            None,
            OneUp,
            Shield,
            Rage,
            PoisonMushroom
        }


        public PowerUpTypes PowerUpType;

        public int PMIndex = -1;
        public int UsePMIndex = -1;
        
        public GameObjects.SoundWrapper UseSound;

        public Base3DWrappers.MatrixClass PMOffset;
        public Base3DWrappers.MatrixClass UsePMOffset;

        /// <summary>
        /// Reads, in the order Write emits them, the type byte, each particle index with its
        /// optional offset, and the flagged use sound.
        /// </summary>
        public GamePowerUp(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            // Read as one byte and cast, so a byte outside the declared members still yields an
            // enum value, just one with no name.
            this.PowerUpType = (PowerUpTypes)breader.ReadByte();

            this.PMIndex = breader.ReadInt32();
            if (this.PMIndex >= 0)
            {
                PMOffset = SerialUtilities.ReadMatrix(breader);
            }

            this.UsePMIndex = breader.ReadInt32();
            if (this.UsePMIndex >= 0)
            {
                UsePMOffset = SerialUtilities.ReadMatrix(breader);
            }

            if (breader.ReadBoolean())
            {
                this.UseSound = new SoundWrapper(breader, GameInstance);
            }

            Init();
        }




        public override void Write(System.IO.BinaryWriter bwriter)
        {
            base.Write(bwriter);

            bwriter.Write((byte)PowerUpType);

            bwriter.Write(PMIndex);
            if (this.PMIndex >= 0)
            {
                SerialUtilities.Write(bwriter, PMOffset);
            }

            bwriter.Write(UsePMIndex);
            if (this.UsePMIndex >= 0)
            {
                SerialUtilities.Write(bwriter, UsePMOffset);
            }

            if (this.UseSound == null)
                bwriter.Write(false);
            else
            {
                bwriter.Write(true);
                UseSound.Write(bwriter);
            }
        }



        /// <summary>
        /// Node 0 is the given body, which the Item accessor assumes; the name is fixed to PowerUp.
        /// </summary>
        public GamePowerUp(GameInstance GameInstance, GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.GameBody Item, PowerUpTypes PowerUpType)
            : base(GameInstance)
        {
            this.PowerUpType = PowerUpType;

            this.ItemName.Name = "PowerUp";

            AddObject_Instant(Item);
            Init();
        }

        public GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine.GameParticleMachine PM
        {
            get
            {
                if (PMIndex < 0)
                    return null;
                return (GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine.GameParticleMachine)CollectionNodes[this.PMIndex];
            }
        }

        public GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine.GameParticleMachine UsePM
        {
            get
            {
                if (UsePMIndex < 0)
                    return null;
                return (GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine.GameParticleMachine)CollectionNodes[this.UsePMIndex];
            }
        }


        public void Reset()
        {
            Enabled = true;
        }

        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {

                // Every assignment, including the true set by Reset, switches the use particles
                // off so no leftover use effect shows.
                base.Enabled = value;

                if (UsePM != null)
                    UsePM.Enabled = false;
            }
        }

        public GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.GameBody Item
        {
            get
            {
                return (GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.GameBody)CollectionNodes[0];
            }
        }


        public override CollectionTypes CollectionType
        {
            get
            {
                
                return CollectionTypes.PowerUp;
            }
        }

        /// <summary>
        /// Hides the body and idle particles, then restarts the use sound and the use particle
        /// machine; the collection itself stays enabled.
        /// </summary>
        public void Use()
        {
            Item.Enabled = false;
            if (PM != null)
                PM.Enabled = false;

            if (UseSound != null)
            {
                UseSound.Reset();
                UseSound.Play(false);
            }
            
            if (UsePM != null)
            {
                UsePM.Reset();
                UsePM.Enabled = true;
            }
        }

        /// <summary>
        /// Sets the body's XZConstraint to the unit Z vector and makes it raise notifications and
        /// collide with Character and Default bodies. It then attaches both particle machines at
        /// their offsets, with the use machine starting disabled.
        /// </summary>
        public void Init()
        {
            tempV.SetValue(0,0,1);
            Item.PhysicsBody.XZConstraint = tempV;
            Item.PhysicsBody.CollisionMode = MadPhysicsDefinitions.Bodies.CollisionModes.AllowCollidable | MadPhysicsDefinitions.Bodies.CollisionModes.RaiseNotification;
            Item.PhysicsBody.ClearAllowedCollision();
            Item.PhysicsBody.AddAllowedCollision((int)PhysicsTypes.Character);
            Item.PhysicsBody.AddAllowedCollision((int)PhysicsTypes.Default);

            if (PM != null)
            {
                PM.Connect(Item.GlobalConnectionSphere, PMOffset);
            }

            if (UsePM != null)
            {
                UsePM.Connect(Item.GlobalConnectionSphere, UsePMOffset);
                UsePM.Enabled = false;
            }
        }



        public override void OnCollisionBegin(MadPhysicsDefinitions.Bodies.PhysicsBody HitBody, GameObjects.Entity.GameObject GameObject, List<MadPhysicsDefinitions.CollisionInfoClass> Info)
        {
            // Adds nothing beyond the base handling.
            base.OnCollisionBegin(HitBody, GameObject, Info);
        }
         
    }
}
