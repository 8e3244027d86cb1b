using System.IO;
using Base3DWrappers;
using EvteLor.Definitions.MadLights;
using GameObjectCollections.Level;
using GameObjectCollections.Level.LoadingScreens;
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure;
using GameObjects.EntityStorage;
using MadPhysicsDefinitions.Bodies;
using MadPhysicsDefinitions.Primitives;
using Utilities;

namespace ContentBuilder
{
    /// <summary>
    /// A level (.mcl, a collection) as 004 GameLevel.LoadLevel reads it, in the order of GameLevel.WriteLevel, whose collection
    /// writer has no container for a rigid body (GameObjectContainer.GetDefaultContainer): no loading screens, nothing to preload,
    /// its nodes, the default light, the character's start. Its count of loaded items is 1, not 0: 003 Loading_Component
    /// divides by it for the progress it shows.
    /// </summary>
    static class Levels
    {
        /// <summary>
        /// The floor the character stands on: a static box whose top is the plane y = 0.
        /// </summary>
        public static readonly EntityNameStruct Floor = new EntityNameStruct("Floor", "Level");

        public static byte[] FloorBody()
        {
            Box Box = new Box(100f, 1f, 100f);
            Box.Transform.SetAs_Translation(0f, -0.5f, 0f);
            return Attacks.RigidBody(new Compound_CreationInfo(Box), 0f);
        }

        /// <summary>
        /// The level: the floor, the zombies' wrapper 10 ahead of the start, a power-up 6 behind it on the floor.
        /// </summary>
        public static byte[] Level(EntityNameStruct Zombie, EntityNameStruct PowerUp)
        {
            GameLevelStats Stats = new GameLevelStats();
            Stats.MeshNames = new string[0];
            Stats.TextureNames = new string[0];
            Stats.FurTextureNames = new string[0];
            Stats.CubeTextureNames = new string[0];
            Stats.Effects = new int[0];
            Stats.PhysicsMeshNames = new string[0];
            Stats.SoundNames = new string[0];
            Stats.VisibleWorldAABBMin = Vector3Class.Create(-50, -50, -50);
            Stats.VisibleWorldAABBMax = Vector3Class.Create(50, 50, 50);
            Stats.PhysicsWorldCenter = Vector3Class.Create(0, 0, 0);
            Stats.PhysicsWorldDimensions = Vector3Class.Create(100, 100, 100);
            Stats.LoadedItemCount = 1;
            Stats.LoadedCollectionsInfo = new LoadedCollectionsInfo();

            MemoryStream Stream = new MemoryStream();
            BinaryWriter W = new BinaryWriter(Stream);
            new LoadingScreenManager(null).Write(W);
            Stats.Write(W);

            // GameObject (no inherited item), GameObjectCollection (the nodes)
            W.Write(false);
            W.Write(3);
            Attacks.Container(W, ConatinerTypes.Reference, Floor, GameItemTypes.RigidBody);
            Zombies.Wrapper(W, Zombie, Vector3Class.Create(0, 1, 10));
            Zombies.PowerUpNode(W, PowerUp, Vector3Class.Create(0, 0.4f, -6));

            // GameLevel: the light, the character's start, no initial animations, no spawn point mappings
            LightClass.DefaultLight.Write(W);
            SerialUtilities.Write(W, Vector3Class.Create(0, 1, 0));
            W.Write(0);
            W.Write(0);
            return Stream.ToArray();
        }
    }
}
