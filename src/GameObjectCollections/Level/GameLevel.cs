/*
 * Loads, saves and tears down a game level stored as one binary file: a loading-screen section, a
 * GameLevelStats section, then the collection data written by the base class followed by lighting,
 * start position, initial animations and spawn-point mappings. LoadLevel reads these sections in
 * that order, can preload every resource listed in the stats while updating static progress
 * counters, builds the level, then puts each node into the scene and disposes the level object.
 * Handles from preloading live in static lists shared by all instances and are freed in Dispose.
 * Saving goes through WriteLevel, which mirrors the read order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;
using EvteLor.Definitions.MadLights;
using Base3DWrappers;
using GameObjectCollections.DeathVolume;
using Utilities;
using MadPhysicsDefinitions.Bodies;
using EvteLor.Definitions.MadParticles;
using GameObjectCollections.Level.LoadingScreens;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure;

namespace GameObjectCollections.Level
{
    public class GameLevel : BaseCollection
    {
        /// <summary>
        /// Progress counters for PreLoad. They are static, so any caller can read them for progress
        /// display without holding a level instance, for example 5 of 20 items loaded.
        /// </summary>
        public static int PreLoadCounter = 0;
        public static int PreLoadTotal = 0;

        // Dont remove members, make static
	
        private static List<int> PreLoadedMeshes = new List<int>();
        /// <summary>
        /// Handles returned by the render controller during PreLoad. They are appended on each
        /// preload and freed and emptied by Dispose.
        /// </summary>
        private static List<int> PreLoadedTexture = new List<int>();
        private static List<int> PreLoadedEffects = new List<int>();

        /// <summary>
        /// Maps a node's UniqueName to the animation started on it as a background animation when
        /// the level is put into the scene.
        /// </summary>
        public Dictionary<string, AnimationInfo> InitialAnimations = new Dictionary<string, AnimationInfo>();
        /// <summary>
        /// Maps a deadly volume's UniqueName to a spawn-point name. It is applied to death volumes
        /// in Read and handed to the scene in LoadIntoScene.
        /// </summary>
        public Dictionary<string, string> SpawnPointMappings = new Dictionary<string, string>();

        public EvteLor.Definitions.MadLights.LightClass PrimaryLighting = null;

        /// <summary>
        /// Set to false at the start of PreLoad and to true only after every preload step has
        /// returned.
        /// </summary>
        public static bool PreLoadDone = false;

        /// <summary>
        /// Default is (0,1,0). Read fills this same object in place from the file.
        /// </summary>
        public Vector3Class CharacterStartPosition = Vector3Class.Create(0,1,0);

        public GameObjectCollections.Level.LoadingScreens.LoadingScreenManager LoadingScreenManager = null;

        public GameLevel(GameInstance GameInstance) : base(GameInstance) 
        {
            // The public constructor builds an empty loading-screen manager. File-based loads
            // replace it with one read from the level file.
            LoadingScreenManager = new GameObjectCollections.Level.LoadingScreens.LoadingScreenManager(GameInstance);
        }

        /// <summary>
        /// Reads only as far as the stats. The loading-screen manager has to be constructed first
        /// because its data comes before the stats in the stream; it is then disposed at once.
        /// </summary>
        public static GameLevelStats DebugPreLoadLevel(GameInstance GameInstance, EntityNameStruct ItemName)
        {
            String fileName = GameFileUtilities.GetItemFileName(ItemName, GameItemTypes.Level, GameInstance);
            BinaryReader breader = GameInstance.BinaryContentLoader.LoadContent(fileName);
            GameObjectCollections.Level.LoadingScreens.LoadingScreenManager ls = new GameObjectCollections.Level.LoadingScreens.LoadingScreenManager(GameInstance, breader);
            ls.Dispose();
            GameLevelStats Stats = new GameLevelStats(breader, GameInstance);
            breader.Close();

            return Stats;
        }

        /// <summary>
        /// Reads only the loading-screen section. The caller owns the returned manager and has to
        /// dispose it.
        /// </summary>
        public static GameObjectCollections.Level.LoadingScreens.LoadingScreenManager DebugPreLoadLevelLS(GameInstance GameInstance, EntityNameStruct ItemName)
        {
            String fileName = GameFileUtilities.GetItemFileName(ItemName, GameItemTypes.Level, GameInstance);
            BinaryReader breader = GameInstance.BinaryContentLoader.LoadContent(fileName);
            GameObjectCollections.Level.LoadingScreens.LoadingScreenManager ls = new GameObjectCollections.Level.LoadingScreens.LoadingScreenManager(GameInstance, breader);
            breader.Close();

            return ls;
        }

#region Massive Unnecessarily Funtion Paramater1 holder 1

        public delegate void LoadingScreensReadyDel(GameObjectCollections.Level.LoadingScreens.LoadingScreenManager LoadingScreenManager, int LoadedItemsCount);

#endregion

        public static GameLevel LoadLevel(GameInstance GameInstance, EntityNameStruct ItemName, CollectionTypes CollectionType, bool MultiThreaded, bool Partition, bool DoPreLoad)
        {
            return LoadLevel(GameInstance, ItemName, CollectionType, MultiThreaded, Partition, DoPreLoad, null);
        }


        /// <summary>
        /// The callback gets the loading screens and the item count before physics setup or
        /// preloading begins, so a loading display can be shown during the slow steps.
        /// </summary>
        public static GameLevel LoadLevel(
            GameInstance GameInstance,
            EntityNameStruct ItemName,
            CollectionTypes CollectionType,
            bool MultiThreaded,
            bool Partition,
            bool DoPreLoad,
            LoadingScreensReadyDel loadingScreensReadyDel)
        {
            // Resets the static progress counters so a previous load's numbers are not shown.
            GameLevel.PreLoadCounter = 0;
            GameLevel.PreLoadTotal = 0;
            GameInstance.CurrentLoadingCount_Clear();
            // Always false here, so the level constructor does not load into the scene and
            // LoadIntoScene adds each node itself, one at a time.
            bool SimulLoadIntoScene = false;
            // Load the Defs
            String fileName = GameFileUtilities.GetItemFileName(ItemName, GameItemTypes.Level, GameInstance);
            BinaryReader breader = GameInstance.BinaryContentLoader.LoadContent(fileName);

            // Sections must be read in file order: loading screens, then stats, then the
            // collection.
            GameObjectCollections.Level.LoadingScreens.LoadingScreenManager LoadingScreenManager = new GameObjectCollections.Level.LoadingScreens.LoadingScreenManager(GameInstance, breader);

            GameLevelStats Stats = new GameLevelStats(breader, GameInstance);
            if (loadingScreensReadyDel != null)
                loadingScreensReadyDel(LoadingScreenManager, Stats.LoadedItemCount);

            // BeginLoading is paired with EndLoading(false) at the end of LoadIntoScene, so every
            // node is added while the physics world is in loading mode.
            GameInstance.PhysicsWorld.BeginLoading(false);
            GameInstance.PhysicsWorld.WorldCenter = Stats.PhysicsWorldCenter;
            GameInstance.PhysicsWorld.WorldDimensions = Stats.PhysicsWorldDimensions;

            // Without preloading, resources are not loaded up front here and the progress counters
            // stay at zero.
            if (DoPreLoad)
            {
                TimeProbe.start("LoadTime_PreLoad", TimeProbe.GetTimeInSeconds());
                PreLoad(GameInstance, Stats, Partition, SimulLoadIntoScene);
                TimeProbe.end("LoadTime_PreLoad", false, TimeProbe.GetTimeInSeconds());
            }
            // Load the Collection Data itself
            TimeProbe.start("LoadTime_LevelLoad", TimeProbe.GetTimeInSeconds());
            GameLevel Level = new GameLevel(GameInstance, breader, ItemName, MultiThreaded, SimulLoadIntoScene);
            TimeProbe.end("LoadTime_LevelLoad", false, TimeProbe.GetTimeInSeconds());
            // Replaces the manager created by the public-style constructor with the one read from
            // the file.
            Level.LoadingScreenManager = LoadingScreenManager;

            // The reader is closed only after the collection is read. LoadIntoScene works from
            // memory.
            breader.Close();
            

            // Load all the stuff into the world
            TimeProbe.start("LoadTime_SceneLoad", TimeProbe.GetTimeInSeconds());
            // After this call the returned level has an empty CollectionNodes array and has
            // already been disposed; its nodes are owned by the scene.
            Level.LoadIntoScene(SimulLoadIntoScene);
            TimeProbe.end("LoadTime_SceneLoad", false, TimeProbe.GetTimeInSeconds());

            return Level;
        }

		/// <summary>
		/// Reads and builds the level without preloading, physics setup or adding anything to the
		/// scene. The loading screens and stats are read only to move past them in the stream.
		/// </summary>
		public static GameLevel DebugGetLevel(GameInstance GameInstance, EntityNameStruct ItemName)
		{
			// Load the Defs
			String fileName = GameFileUtilities.GetItemFileName(ItemName, GameItemTypes.Level, GameInstance);
			BinaryReader breader = GameInstance.BinaryContentLoader.LoadContent(fileName);

            GameObjectCollections.Level.LoadingScreens.LoadingScreenManager LoadingScreenManager = new GameObjectCollections.Level.LoadingScreens.LoadingScreenManager(GameInstance, breader);

            GameLevelStats Stats = new GameLevelStats(breader, GameInstance);

			// Load the Collection Data itself
			GameLevel Level = new GameLevel(GameInstance, breader, ItemName, false, false);
			breader.Close();
			return Level;
		}

        /// <summary>
        /// The base constructor reads the shared collection data first; Read then takes the
        /// level-only fields that follow it.
        /// </summary>
        private GameLevel(GameInstance GameInstance, BinaryReader breader, EntityNameStruct Name, bool MultiThreaded, bool LoadIntoScene) : base(GameInstance, breader, Name, MultiThreaded, LoadIntoScene)
        {
            Read(breader);
            
        }

        /// <summary>
        /// Field order here must match TrueWrite exactly: lighting, start position, animation count
        /// and pairs, mapping count and pairs.
        /// </summary>
        private void Read(BinaryReader breader)
        {
            PrimaryLighting = new LightClass(breader);
            Utilities.SerialUtilities.ReadVector3(breader, CharacterStartPosition);
             
            int Count = breader.ReadInt32();
            for (int i = 0; i < Count; i++)
            {
                String str = breader.ReadString();
                // A repeated key in the file overwrites the earlier entry instead of throwing.
                InitialAnimations[str] = new AnimationInfo(breader);
            }

            Count = breader.ReadInt32();
            for (int i = 0; i < Count; i++)
            {
                String str = breader.ReadString();
                String s = breader.ReadString();
                SpawnPointMappings[str] = s;
            }

            // Turn death volumes into the newClass
            for (int i = 0; i < CollectionNodes.Length; i++)
            {
                // Only physics volumes whose body type is Deadly qualify. All other nodes are left
                // as they are.
                if (CollectionNodes[i].ItemType == GameItemTypes.PhysicsVolume && ((GameObjects.PhysicsTypes)((GameObjects.Entity.PhysicsEntity.GamePhysicsEntity)CollectionNodes[i].AsEmptyPhysicsVolume).PhysicsBody.PhysicsType) == GameObjects.PhysicsTypes.Deadly)
                {
                    String n = CollectionNodes[i].UniqueName;
                    // The death volume wraps the original volume object and takes its slot in the
                    // array, so later code sees the new type.
                    CollectionNodes[i] = new GameDeathVolume(GameInstance, CollectionNodes[i].AsEmptyPhysicsVolume);
                    // The UniqueName is copied over by hand so that lookups by name, including the
                    // spawn-point mapping just below, still find the node.
                    CollectionNodes[i].UniqueName = n;

                    // A deadly volume with no mapping keeps whatever SpawnPoint the death volume
                    // sets by default.
                    if (SpawnPointMappings.ContainsKey(n))
                    {
                        ((GameDeathVolume)CollectionNodes[i]).SpawnPoint = SpawnPointMappings[n];
                    }
                }
            }
        }

        public static void WriteLevel(GameLevel Level, GameLevelStats Stats, GameObjectCollections.Level.LoadingScreens.LoadingScreenManager LoadingScreenManager, EntityNameStruct ItemName)
        {
            String fileName = GameFileUtilities.GetItemFileName(ItemName, GameItemTypes.Level, Level.GameInstance);

            // FileMode.Create replaces any existing file with the same name.
            FileStream fs = new FileStream(fileName, FileMode.Create);
            BinaryWriter bwriter = new BinaryWriter(fs);

            WriteLevel(Level, Stats, LoadingScreenManager, bwriter);

            bwriter.Close();
        }

        /// <summary>
        /// The write order (loading screens, stats, collection) is the same order LoadLevel and the
        /// debug loaders read in.
        /// </summary>
        public static void WriteLevel(GameLevel Level, GameLevelStats Stats, GameObjectCollections.Level.LoadingScreens.LoadingScreenManager LoadingScreenManager, BinaryWriter bwriter)
        {
            LoadingScreenManager.Write(bwriter);
            Stats.Write(bwriter);
            Level.TrueWrite(bwriter);
        }

        /// <summary>
        /// Levels can be saved only through WriteLevel, because the level file needs the
        /// loading-screen and stats sections first.
        /// </summary>
        public override void Write(BinaryWriter bwriter)
        {
            throw new Exception("uinvalid write for level");
        }

        private void TrueWrite(BinaryWriter bwriter)
        {
            // Sorting first makes the saved node order follow item names, whatever order the nodes
            // were in memory.
            SortCollection();
            base.Write(bwriter);
            PrimaryLighting.Write(bwriter);
            SerialUtilities.Write(bwriter, CharacterStartPosition);

            // Each block is a count followed by that many entries, matching the counted loops in
            // Read.
            bwriter.Write(InitialAnimations.Count);
            foreach (String str in InitialAnimations.Keys)
            {
                bwriter.Write(str);
                InitialAnimations[str].Write(bwriter);
            }
            bwriter.Write(SpawnPointMappings.Count);
            foreach (String str in SpawnPointMappings.Keys)
            {
                bwriter.Write(str);
                bwriter.Write(SpawnPointMappings[str]);
            }
        }

        private void SortCollection()
        {
            List<GameObject> l = new List<GameObject>(CollectionNodes);

            l.Sort(new Comparison<GameObject>(Compare));
            CollectionNodes = l.ToArray();
        }
        /// <summary>
        /// Orders by the item name string using String.CompareTo, so for example "Crate" is placed
        /// before "Door".
        /// </summary>
        private int Compare(GameObject GO1, GameObject GO2)
        {
            return GO1.ItemName.GetString().CompareTo(GO2.ItemName.GetString());
        }

        /// <summary>
        /// Round-trips a level file: reads it without touching the scene, writes it back through
        /// WriteLevel, then frees the loading screens, the level and the render controller's
        /// resources.
        /// </summary>
        public static void ResaveLevel(GameInstance GameInstance, EntityNameStruct ItemName)
        {
            String fileName = GameFileUtilities.GetItemFileName(ItemName, GameItemTypes.Level, GameInstance);
            BinaryReader breader = GameInstance.BinaryContentLoader.LoadContent(fileName);
            GameObjectCollections.Level.LoadingScreens.LoadingScreenManager LoadingScreenManager = new GameObjectCollections.Level.LoadingScreens.LoadingScreenManager(GameInstance, breader);
            GameLevelStats Stats = new GameLevelStats(breader, GameInstance);

            GameLevel Level = new GameLevel(GameInstance, breader, ItemName, false, false);
            breader.Close();
            WriteLevel(Level, Stats, LoadingScreenManager, ItemName);
            // Level.LoadingScreenManager is the empty one built by the constructor, not the one
            // read from the file and written out. That read manager is not disposed here.
            if (Level.LoadingScreenManager != null)
                Level.LoadingScreenManager.Dispose();
            Level.Dispose();
            GameInstance.RenderController.Flush();
        }

        public override CollectionTypes CollectionType
        {
            get { return CollectionTypes.Level; }
        }

        /// <summary>
        /// Runs once per level load. It ends by emptying the node array and disposing this object,
        /// so the level cannot be loaded into the scene a second time.
        /// </summary>
        private void LoadIntoScene(bool SimulLoadIntoScene)
        {
            foreach (GameObject GameObject in CollectionNodes)
            {
                // Detaches each node from the collection so it sits at the top level once it is in
                // the scene.
                GameObject.ParentObject = null;

                if (!SimulLoadIntoScene)
                    GameInstance.Scene.AddNode_Instant(GameObject);
                // Initial animations apply only to animated bodies whose UniqueName has an entry.
                // They are loaded as background animations with true as the third argument, the
                // same call AnimateCharacter makes for BackgroundImmediate.
                if (GameObject.ItemType == GameItemTypes.AnimatedBody && InitialAnimations.ContainsKey(GameObject.UniqueName))
                {
                    InitialAnimations[GameObject.UniqueName].LoadAsBackground(GameObject.AsAnimatedBody, 0, true);
                }
                // Every physics volume has its allowed-collision list cleared and is switched to
                // AllowedCollision mode. Other volume types keep that empty list.
                if (GameObject.ItemType == GameItemTypes.PhysicsVolume)
                {
                    // Get rid of mask.
                    GameObject.AsPhysicsEntity.PhysicsBody.ClearAllowedCollision();
                    GameObject.AsPhysicsEntity.PhysicsBody.CollisionMode = CollisionModes.AllowedCollision;
                    // Trigger and deadly volumes are given the Character type as their only
                    // allowed collision.
                    if (((PhysicsTypes)GameObject.AsPhysicsEntity.PhysicsBody.PhysicsType) == PhysicsTypes.Trigger ||
                        ((PhysicsTypes)GameObject.AsPhysicsEntity.PhysicsBody.PhysicsType) == PhysicsTypes.Deadly)
                    {
                        GameObject.AsPhysicsEntity.PhysicsBody.AddAllowedCollision((int)PhysicsTypes.Character);
                        GameObject.AsPhysicsEntity.PhysicsBody.CollisionMode = CollisionModes.AllowedCollision;
                    }
                }
            }
            // Closes the BeginLoading call made in LoadLevel, after every node has been added.
            GameInstance.PhysicsWorld.EndLoading(false);
            // The scene now holds the nodes. Emptying the array stops the following Dispose from
            // working on them through this collection.
            CollectionNodes = new GameObject[0];
            GameInstance.RenderController.SetGlobalLight(PrimaryLighting);
            // The scene is given the same dictionary object, not a copy.
            GameInstance.Scene.SpawnPointMappings = SpawnPointMappings;
            // Dispose also frees and clears every handle in the static preload lists.
            Dispose();
        }

        /// <summary>
        /// Resource loading phase driven by the level's stats. Each item adds one to PreLoadCounter
        /// before it is loaded, counting up toward PreLoadTotal.
        /// </summary>
        private static void PreLoad(GameInstance GameInstance, GameLevelStats Stats, bool Partition, bool SimulLoadIntoScene)
        {
            // Flush, AnimationCollection.Flush and ClearUnusedMeshes each receive the name lists
            // this level needs, before anything new is loaded.
            GameInstance.RenderController.Flush(Stats.MeshNames, Stats.TextureNames, Stats.FurTextureNames, Stats.CubeTextureNames);
            AnimationCollection.Flush(Stats.LoadedCollectionsInfo);
            GameInstance.PhysicsWorld.ClearUnusedMeshes(Stats.PhysicsMeshNames);

            PreLoadCounter = 0;
            PreLoadDone = false;
            // Sum of every list length plus the animation-collection preload count. For example, 2
            // cube textures, 0 fur textures, 10 meshes, 4 physics meshes, 20 textures, 3 effects
            // and 5 animation items give 44.
            PreLoadTotal = Stats.CubeTextureNames.Length + Stats.FurTextureNames.Length + Stats.MeshNames.Length + Stats.PhysicsMeshNames.Length + Stats.TextureNames.Length + Stats.Effects.Length + Stats.LoadedCollectionsInfo.GetPreLoadCount();

            
            TimeProbe.start("LoadTime_TexturesPreLoad", TimeProbe.GetTimeInSeconds());
            foreach (string str in Stats.CubeTextureNames)
            {
                GameInstance.CurrentLoadingObject = "CubeTexture " + str;
                PreLoadCounter++;
                // The loop variable cannot be passed by ref, so each name is copied to a local
                // first.
                string s = str;
                PreLoadedTexture.Add(GameInstance.RenderController.LoadCubeMapTexture(ref s));
            }
            foreach (string str in Stats.FurTextureNames)
            {
                GameInstance.CurrentLoadingObject = "FurTexture " + str;
                PreLoadCounter++;
                string s = str;
                    PreLoadedTexture.Add(GameInstance.RenderController.LoadFurTexture(ref s, -1));
            }
            foreach (string str in Stats.TextureNames)
            {
                GameInstance.CurrentLoadingObject = "Texture " + str;
                PreLoadCounter++;
                string s = str;
                PreLoadedTexture.Add(GameInstance.RenderController.LoadStandardTexture(ref s));          
            }
            TimeProbe.end("LoadTime_TexturesPreLoad", false, TimeProbe.GetTimeInSeconds());
            foreach (int efx in Stats.Effects)
            {
                // Effects are stored as integers, cast to StandardShaders and mapped through
                // DeprShaderMap before loading.
                GameInstance.CurrentLoadingObject = "Effect " + efx;
                PreLoadCounter++;
                // If an effect fails to load, the exception is discarded, nothing is added to
                // PreLoadedEffects, and the loop goes on. The counter has already been increased.
                try
                {
                    PreLoadedEffects.Add(GameInstance.RenderController.LoadEffect(EvteLor.Definitions.MadShaders.ShaderInfo.DeprShaderMap((EvteLor.Definitions.MadShaders.StandardShaders)efx)));
                }
                catch (Exception)
                {
                }
            }
            TimeProbe.start("LoadTime_MeshPreLoad", TimeProbe.GetTimeInSeconds());
            foreach (string str in Stats.MeshNames)
            {
                GameInstance.CurrentLoadingObject = "Mesh " + str;
                PreLoadCounter++;
                string s = str;
                PreLoadedMeshes.Add(GameInstance.RenderController.LoadMesh(ref s));

            }
            TimeProbe.end("LoadTime_MeshPreLoad", false, TimeProbe.GetTimeInSeconds());
            TimeProbe.start("LoadTime_PhysMeshPreLoad", TimeProbe.GetTimeInSeconds());
            foreach (string str in Stats.PhysicsMeshNames)
            {
                GameInstance.CurrentLoadingObject = "PhysMesh " + str;
                PreLoadCounter++;
                // Physics meshes are handed to the physics world, so no handle is kept for Dispose
                // to free.
                GameInstance.PhysicsWorld.PreLoadMesh(str, GameInstance.RenderController);
            }
            TimeProbe.end("LoadTime_PhysMeshPreLoad", false, TimeProbe.GetTimeInSeconds());
            // Sizes the physics world, the scene partition, the animation controllers and the
            // particle systems from counts stored in the stats, after the old controllers have
            // been cleared.
            GameInstance.PhysicsWorld.BodyCount = Stats.PhysBodyCount;
            GameInstance.Scene.UpdateWorldDimensions(Partition, Stats.VisibleWorldAABBMax, Stats.VisibleWorldAABBMin, Stats.SceneNodeCount);
            LayeredController.ClearDisposed();
            LayeredController.ControllerCount = Stats.AnimatedBodyControllerCount;
            GameParticleMachine.ParticleMachineCount = Stats.ParticleMachineCount;
            ParticleMachine.WorldCount = Stats.ParticleMachineWorldCount;
            ParticleMachine.MaxParticleCount = Stats.ReusableParticleCount;

            GameInstance.CurrentLoadingObject = "PreLoad Animations";
            // Passed by ref so the animation collections can advance PreLoadCounter themselves as
            // they load.
            Stats.LoadedCollectionsInfo.PreLoadCollections(GameInstance, false, ref PreLoadCounter);

            PreLoadDone = true;
        }

        /// <summary>
        /// Because the handle lists are static, disposing any level frees the handles preloaded by
        /// any load, and leaves the lists empty for the next PreLoad.
        /// </summary>
        public override void Dispose()
        {
            foreach (int i in PreLoadedMeshes)
            {
                GameInstance.RenderController.FreeMesh(i);
            }
            PreLoadedMeshes.Clear();

            foreach (int i in PreLoadedTexture)
            {
                GameInstance.RenderController.FreeTexture(i);
            }
            PreLoadedTexture.Clear();

            foreach (int i in PreLoadedEffects)
            {
                GameInstance.RenderController.FreeEffect(i);
            }
            PreLoadedEffects.Clear();
            // The base dispose runs after the render resources are freed.
            base.Dispose();
        }
    }
}
