using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Base3DWrappers;
using EvteLor.Definitions.MadLights;
using GameObjectCollections.Level;
using GameObjectCollections.Level.LoadingScreens;
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure;

namespace ContentBuilder
{
    /// <summary>
    /// A level (.mcl, a collection) as 004 GameLevel.LoadLevel reads it, written by GameLevel.WriteLevel: no loading screens, nothing
    /// to preload, no nodes, the default light, the character's start. Its count of loaded items is 1, not 0: 003 Loading_Component
    /// divides by it for the progress it shows.
    /// </summary>
    class Levels : GameLevel
    {
        // GameObject's constructors need a running GameInstance; the writer needs only the fields that WriteLevel reads
        private Levels() : base((GameInstance)null)
        {
        }

        public static byte[] Level()
        {
            Levels Level = (Levels)RuntimeHelpers.GetUninitializedObject(typeof(Levels));
            Level.inheritedItemName = new EntityNameStruct();
            Level.CollectionNodes = new GameObjects.Entity.GameObject[0];
            Level.PrimaryLighting = LightClass.DefaultLight;
            Level.CharacterStartPosition = Vector3Class.Create(0, 1, 0);
            Level.InitialAnimations = new Dictionary<string, AnimationInfo>();
            Level.SpawnPointMappings = new Dictionary<string, string>();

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
            GameLevel.WriteLevel(Level, Stats, new LoadingScreenManager(null), new BinaryWriter(Stream));
            return Stream.ToArray();
        }
    }
}
