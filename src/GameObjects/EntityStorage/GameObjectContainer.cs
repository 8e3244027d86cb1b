/*
 * Stores the saved form of a game object: its name, unique name, item type, translation and
 * rotation. Four concrete container kinds decide, by item or collection type, whether an object is
 * saved as a reference or as a value. Write puts the kind byte first. LoadContainer reads that
 * byte, takes an instance of the matching kind from a static pool or makes a new one, and then
 * lets the subclass Load fill it. Recycle returns a container to its kind's pool, and every access
 * to a pool is made under a lock on that pool.
 */
using System;
using System.IO;
using GameObjects.Entity;
using GameObjects;
using GameObjectCollections;
using Base3DWrappers;
using Utilities;

namespace GameObjects.EntityStorage
{
    public abstract class GameObjectContainer
    {
        /// <summary>
        /// There is one pool per concrete kind; a pooled instance keeps its old field values until
        /// its Load overwrites them.
        /// </summary>
        private static ExtendableArray<GameObjectContainer_Value> RecycledContainer_Value = new ExtendableArray<GameObjectContainer_Value>();
        private static ExtendableArray<GameObjectContainer_Reference> RecycledContainer_Reference = new ExtendableArray<GameObjectContainer_Reference>();
        private static ExtendableArray<GameObjectContainer_CollectionReference> RecycledContainer_CollectionReference = new ExtendableArray<GameObjectContainer_CollectionReference>();
        private static ExtendableArray<GameObjectContainer_CollectionValue> RecycledContainer_CollectionValue = new ExtendableArray<GameObjectContainer_CollectionValue>();

        public EntityNameStruct ObjectName;
        public GameItemTypes ObjectType;
        public string UniqueName;

        public Vector3Class Translation = Vector3Class.Create();
        public Vector3Class Rotation = Vector3Class.Create();

        protected GameObjectContainer() { }
        /// <summary>
        /// Builds the live game object that this container describes.
        /// </summary>
        public abstract GameObject Create(GameInstance GameInstance);
        protected abstract ConatinerTypes ConatinerType { get; }

        protected abstract void Load(GameInstance GameInstance, BinaryReader breader);
        #region static

        /// <summary>
        /// Chooses the container kind used for saving. Unlisted objects throw: a collection throws
        /// NotImplementedException and any other item type throws Exception.
        /// </summary>
        public static GameObjectContainer GetDefaultContainer(GameObject GameObject)
        {
            switch (GameObject.ItemType)
            {
                case GameItemTypes.Accessory:
                case GameItemTypes.Character:
                case GameItemTypes.Gun:
                    // Accessories, characters and guns are saved as references; bullet shells, hit
                    // sparks, attacks and levels are saved by value.
                    return new GameObjectContainer_Reference(GameObject);
                case GameItemTypes.BulletShell:
                case GameItemTypes.HitSpark:
                case GameItemTypes.MeleeAttack:
                case GameItemTypes.Projectile_Attack:
                case GameItemTypes.Level:
                    return new GameObjectContainer_Value(GameObject);
                case GameItemTypes.Collection:
                    switch (((BaseCollection)GameObject).CollectionType)
                    {
                        case CollectionTypes.Accessory:
                        case CollectionTypes.Level:
                        case CollectionTypes.Character:
                        case CollectionTypes.Gun:
                        case CollectionTypes.ProjectileAttack:
                        case CollectionTypes.BombAttack:
                        case CollectionTypes.DestroyableObject:
                        case CollectionTypes.Turret:
                        case CollectionTypes.Zombie:
                        case CollectionTypes.MeleeAttack:
                        case CollectionTypes.BotBoss:
                        case CollectionTypes.PowerUp:
                            // Collection types fall into the same two groups, and a type missing
                            // from both lists cannot be saved.
                            return new GameObjectContainer_CollectionReference((BaseCollection)GameObject);

                        case CollectionTypes.CutScene:
                        case CollectionTypes.LevelPath:
                        case CollectionTypes.EnemyWrapper:
                        case CollectionTypes.LevelCamera:
                        case CollectionTypes.MovingPlatform:
                        case CollectionTypes.MasterMind:
                        case CollectionTypes.LevelMusic:
                        case CollectionTypes.BossZombie:
                        case CollectionTypes.DeathVolume:
                            return new GameObjectContainer_CollectionValue((BaseCollection)GameObject);

                        default:
                            throw new NotImplementedException("Cannot Save Collection Type : " + ((BaseCollection)GameObject).CollectionType.ToString());
                    }
                default:
                    throw new Exception("No default for " + GameObject.ItemType);
            }
        }

        public static GameObjectContainer LoadContainer(GameInstance GameInstance, BinaryReader breader)
        {
            // The kind byte is consumed here, so Read and the subclasses' Load start at the object
            // name.
            ConatinerTypes ContainerType = (ConatinerTypes)breader.ReadByte();

            return Load(ContainerType, GameInstance, breader);
        }
        /// <summary>
        /// Reads the shared fields in the order Write wrote them after the kind byte.
        /// </summary>
        protected void Read(BinaryReader breader)
        {
            ObjectName = new EntityNameStruct(breader);
            UniqueName = breader.ReadString();
            ObjectType = (GameItemTypes)breader.ReadByte();
            Utilities.SerialUtilities.ReadVector3(breader, Translation);
            Utilities.SerialUtilities.ReadVector3(breader, Rotation);
        }
        public virtual void Write(BinaryWriter bwriter)
        {
            // The kind goes first as a byte, so LoadContainer can pick the kind before reading any
            // other field.
            bwriter.Write((byte)ConatinerType);
            ObjectName.Write(bwriter);
            // BinaryWriter cannot write a null string, so an empty one is stored instead and also
            // kept in the field.
            if (UniqueName == null)
                UniqueName = "";
            bwriter.Write(UniqueName);
            bwriter.Write((byte)ObjectType);
            Utilities.SerialUtilities.Write(bwriter, Translation);
            Utilities.SerialUtilities.Write(bwriter, Rotation);
        }
        static GameObjectContainer Load(ConatinerTypes ContainerType, GameInstance GameInstance, BinaryReader breader)
        {
            GameObjectContainer OC;
            switch (ContainerType)
            {
                case ConatinerTypes.Value:
                    // Pools are used last in, first out; when a pool is empty, a fresh instance is
                    // made with the parameterless constructor.
                    lock (RecycledContainer_Value)
                    {
                        if (RecycledContainer_Value.Count == 0)
                            OC = new GameObjectContainer_Value();
                        else
                            OC = RecycledContainer_Value.RemoveFromTail();
                    }
                    break;
                case ConatinerTypes.Reference:
                    lock (RecycledContainer_Reference)
                    {
                        if (RecycledContainer_Reference.Count == 0)
                            OC = new GameObjectContainer_Reference();
                        else
                            OC = RecycledContainer_Reference.RemoveFromTail();
                    }
                    break;
                case ConatinerTypes.CollectionReference:
                    lock (RecycledContainer_CollectionReference)
                    {
                        if (RecycledContainer_CollectionReference.Count == 0)
                            OC = new GameObjectContainer_CollectionReference();
                        else
                            OC = RecycledContainer_CollectionReference.RemoveFromTail();
                    }
                    break;
                case ConatinerTypes.CollectionValue:
                    lock (RecycledContainer_CollectionValue)
                    {
                        if (RecycledContainer_CollectionValue.Count == 0)
                            OC = new GameObjectContainer_CollectionValue();
                        else
                            OC = RecycledContainer_CollectionValue.RemoveFromTail();
                    }
                    break;
                // An unknown kind byte, such as one from a stream out of step with Write, throws
                // before any container is taken.
                default:
                    throw new Exception("Container Logic 9s8eyd9");
            }

            // Load runs outside the lock, after the instance has left the pool.
            OC.Load(GameInstance, breader);
            return OC;
        }
        public static void Recycle(GameObjectContainer Container)
        {
            // The cast throws InvalidCastException if an instance reports a kind that differs from
            // its class; an unknown kind is ignored and the container is not pooled.
            switch (Container.ConatinerType)
            {
                case ConatinerTypes.Value:
                    lock (RecycledContainer_Value)
                    {
                        RecycledContainer_Value.Add((GameObjectContainer_Value)Container);
                    }
                    break;
                case ConatinerTypes.Reference:
                    lock (RecycledContainer_Reference)
                    {
                        RecycledContainer_Reference.Add((GameObjectContainer_Reference)Container);
                    }
                    break;
                case ConatinerTypes.CollectionReference:
                    lock (RecycledContainer_CollectionReference)
                    {
                        RecycledContainer_CollectionReference.Add((GameObjectContainer_CollectionReference)Container);
                    }
                    break;
                case ConatinerTypes.CollectionValue:
                    lock (RecycledContainer_CollectionValue)
                    {
                        RecycledContainer_CollectionValue.Add((GameObjectContainer_CollectionValue)Container);
                    }
                    break;
                default:
                    return;
            }
        }
        #endregion
    }

}
