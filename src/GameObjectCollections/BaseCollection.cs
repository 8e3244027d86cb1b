/*
 * Builds concrete game collections from saved data. The file-based Create finds an item's
 * collection file from its name and opens a BinaryReader through the game's content loader. It
 * passes that reader to the reader-based Create and closes it afterwards. The reader-based Create
 * picks a subclass by CollectionType and lets that subclass's constructor consume the stream, so
 * the caller must pass the type the data was saved as. Subclasses report their own CollectionType
 * and carry an optional controller index.
 */
using System;
using GameObjects;
using GameObjects.Entity;
using System.IO;
using Base3DWrappers;
using Utilities;
using MadPhysicsDefinitions.Bodies;
using EvteLor.Definitions.MadShaders;
using MadPhysicsDefinitions;
using GameObjectCollections.Attacks.Melee;
using GameObjectCollections.Attacks.Projectile;
using GameObjectCollections.InteractiveObjects;
using GameObjectCollections.LevPath;
using GameObjectCollections.CutScene;
using GameObjectCollections.Level;
using GameObjectCollections.Turret;
using GameObjectCollections.Menu;
using GameObjectCollections.Gun;
using GameObjects.Collection;
using GameObjectCollections.DeathVolume;
using GameObjectCollections.MovingPlatform;
using GameObjectCollections.Attacks.Bomb;
using GameObjectCollections.CharacterController.Zombie;
using GameObjectCollections.CharacterController.MasterMind;
using GameObjectCollections.CharacterController.BossZombie;
using GameObjectCollections.CharacterController.BotBoss;


namespace GameObjectCollections
{
    public abstract class BaseCollection : GameObjectCollection
    {
        public abstract CollectionTypes CollectionType { get; }
        /// <summary>
        /// Defaults to -1; none of the constructors here assign it, so it stays -1 unless something
        /// outside sets it.
        /// </summary>
        public int ControllerIndex = -1;//may have one in the future, can set externally, but not by default

        /// <summary>
        /// Creates a collection with no nodes; nothing is read.
        /// </summary>
        public BaseCollection(GameInstance GameInstance)
            : base(GameInstance)
        {
        }
        /// <summary>
        /// Takes over the source's node array and reparents those nodes to the new collection, as
        /// done in the GameObjectCollection copy constructor.
        /// </summary>
        public BaseCollection(BaseCollection BaseEntity)
            : base(BaseEntity)
        {
        }
        /// <summary>
        /// The base reads the collection's nodes before any subclass constructor body runs, so
        /// subclass data must follow the nodes in the stream.
        /// </summary>
        public BaseCollection(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
        }
        public BaseCollection(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName, bool MultiThreaded, bool LoadIntoScene)
            : base(GameInstance, breader, ItemName, MultiThreaded, LoadIntoScene)
        {
        }

        /// <summary>
        /// Returns the enum member's name, e.g. CollectionTypes.LevelMusic gives "LevelMusic".
        /// </summary>
        public static string GetCollectionSubPath(CollectionTypes CollectionType)
        {
            return CollectionType.ToString();
        }
        /// <summary>
        /// Loads the collection from filename
        /// </summary>
        /// <param name="CollectionType">Must be correct or errors will occur</param>
        public static BaseCollection Create(GameInstance GameInstance, EntityNameStruct ItemName, CollectionTypes CollectionType)
        {
            // The file name comes from the item name with the Collection item type, so every
            // collection type shares one naming scheme.
            string FileName = GameFileUtilities.GetItemFileName(ItemName, GameItemTypes.Collection, GameInstance);
            BinaryReader breader = GameInstance.BinaryContentLoader.LoadContent(FileName);

            // Close runs only after the chosen constructor has finished reading, since
            // construction reads from this reader synchronously.
            BaseCollection Collection = BaseCollection.Create(GameInstance, breader, CollectionType,ItemName);
            breader.Close();
            return Collection;
        }

        /// <summary>
        /// Warning, no closure check
        /// </summary>
        public static BaseCollection Create(GameInstance GameInstance, BinaryReader breader, CollectionTypes CollectionType,EntityNameStruct ItemName)
        {
            // The type in the stream is never checked against CollectionType: each case's
            // constructor reads from the current position with its own layout. This method leaves
            // the reader open for the caller.
            switch (CollectionType)
            {
                case CollectionTypes.Accessory:
                    return new Accessory.GameAccessory(GameInstance, breader,ItemName);
                case CollectionTypes.Character:
                    return new CharacterController.GameCharacter(GameInstance, breader,ItemName);
                case CollectionTypes.ProjectileAttack:
                    return new ProjectileAttack(GameInstance, breader,ItemName);
                case CollectionTypes.MeleeAttack:
                    return new MeleeAttack(GameInstance, breader,ItemName);
                case CollectionTypes.Gun:
                    return new Gun.GunAttack(GameInstance,breader,ItemName);
                case CollectionTypes.BombAttack:
                    return new Attacks.Bomb.BombAttack(GameInstance,breader,ItemName);
                case CollectionTypes.DestroyableObject:
                    return new DestructableObject(GameInstance, breader,ItemName);
                case CollectionTypes.LevelPath:
                    return new LevelPath(GameInstance, breader,ItemName);
                case CollectionTypes.CutScene:
                    return new GameCutScene(GameInstance, breader,ItemName);
                case CollectionTypes.Turret:
                    return new GunTurret(GameInstance, breader,ItemName);
                case CollectionTypes.Menu:
                    return new GameMenu(GameInstance, breader,ItemName);
                case CollectionTypes.EnemyWrapper:
                    return new EnemyWrapper(GameInstance, breader,ItemName);
                case CollectionTypes.DeathVolume:
                    return new DeathVolume.GameDeathVolume(GameInstance, breader, ItemName);
                case CollectionTypes.Zombie:
                    return new ZombieCharacter(GameInstance, breader, ItemName);
                case CollectionTypes.LevelCamera:
                    return new LevelCamera(GameInstance, breader, ItemName);
                case CollectionTypes.LevelMusic:
                    return new LevelMusic(GameInstance, breader, ItemName);
                case CollectionTypes.MovingPlatform:
                    return new GameMovingPlatform(GameInstance, breader, ItemName);
                case CollectionTypes.MasterMind:
                    return new MasterMindController(GameInstance,breader,ItemName);
                case CollectionTypes.BossZombie:
                    return new CharacterController.BossZombie.BossZombieController(GameInstance, breader, ItemName);
                case CollectionTypes.BotBoss:
                    return new BotBossController(GameInstance, breader, ItemName);
                case CollectionTypes.PowerUp:
                    return new PowerUp.GamePowerUp(GameInstance, breader, ItemName);
                // Any CollectionTypes value without a case above throws with the value's name
                // instead of returning null.
                default:
                    throw new Exception("Can't directly create item of type " + CollectionType.ToString());

                

            }
        }
    }
}
