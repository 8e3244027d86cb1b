/*
 * Scene-wide helpers that walk every top-level node in the scene and apply an action according to
 * each node's type. The walks start a run, partly reset enemies and turrets, fully reset a level,
 * and control music and sound pausing. Each walk checks ItemType before casting to BaseCollection,
 * and the && short-circuit stops non-collections from being cast. PrepSceneForRun, MiniReset and
 * ResetScene hold the scene's GatherAlphaMeshes lock for the whole walk and skip disposed nodes.
 * ResetScene ends by animating the scene with zero elapsed time.
 */
using Base3DWrappers;
using System;
using MadPhysicsDefinitions.Bodies;
using GameObjects;
using GameObjects.Entity;
using GameObjectCollections.CutScene;
using Utilities;
using GameObjectCollections.CharacterController.Silence;
using GameObjectCollections.LevPath;
using GameObjectCollections.CharacterController;
using GameObjectCollections.PowerUp;
using GameObjectCollections.InteractiveObjects;
using GameObjectCollections.Turret;
using GameObjectCollections.CharacterController.BossZombie;
using GameObjectCollections.CharacterController.MasterMind;
using GameObjectCollections.Level;
using GameObjectCollections.MovingPlatform;

namespace GameObjectCollections
{
    public static class GCUtilities
    {
        public enum GlobalRumbleStates
        {
            All,
            Some,
            Few,
            None,
        }

        /// <summary>
        /// Fixed at four entries, each starting as All because that is the enum's zero value.
        /// </summary>
        public static GlobalRumbleStates[] GlobalRumbleEnable = new GlobalRumbleStates[4];

        /// <summary>
        /// Gives the running players to every enemy wrapper, turret and moving platform and starts
        /// level music; unless FreeCamera is set, it also sets up each level camera.
        /// </summary>
        public static void PrepSceneForRun(GameInstance GameInstance, UserCharacter[] Running_Players, Guid CameraID, bool FreeCamera)
        {
            lock (GameInstance.Scene.GatherAlphaMeshes_LockObj)
            {
                // Stops any sounds still paused from an earlier pause before the run begins.
                GameInstance.SoundPlayer.StopPausedSounds();

                foreach (GameObject TopLevelObject in GameInstance.Scene.GetNodes())
                {
                    if (TopLevelObject.Disposed)
                        continue;
                    if (TopLevelObject.ItemType == GameItemTypes.Collection && ((BaseCollection)TopLevelObject).CollectionType == CollectionTypes.EnemyWrapper)
                        ((EnemyWrapper)TopLevelObject).SetOpponent(Running_Players);

                    if (TopLevelObject.ItemType == GameItemTypes.Collection && ((BaseCollection)TopLevelObject).CollectionType == CollectionTypes.Turret)
                        ((GunTurret)TopLevelObject).Activate(Running_Players);

                    if (TopLevelObject.ItemType == GameItemTypes.Collection && ((BaseCollection)TopLevelObject).CollectionType == CollectionTypes.MovingPlatform)
                        ((GameMovingPlatform)TopLevelObject).Activate(Running_Players);

                    // With FreeCamera the level cameras are left alone; otherwise each one is set
                    // up with index 0 and the given CameraID.
                    if (!FreeCamera && TopLevelObject.ItemType == GameItemTypes.Collection && ((BaseCollection)TopLevelObject).CollectionType == CollectionTypes.LevelCamera)
                        ((LevelCamera)TopLevelObject).InitializeCamera(GameInstance, Running_Players, 0, CameraID);

                    if (TopLevelObject.ItemType == GameItemTypes.Collection && ((BaseCollection)TopLevelObject).CollectionType == CollectionTypes.LevelMusic)
                        ((LevelMusic)TopLevelObject).InitializeMusic(GameInstance, Running_Players);
                }
            }
        }

        /// <summary>
        /// Lighter than ResetScene: only enemy wrappers, turrets and SilenceController nodes are
        /// touched, and enemies and turrets are given the current players again. Music,
        /// destroyables, paths, platforms and power-ups keep their state.
        /// </summary>
        public static void MiniReset(GameInstance GameInstance, UserCharacter[] Running_Players)
        {
            lock (GameInstance.Scene.GatherAlphaMeshes_LockObj)
            {
                foreach (GameObject TopLevelObject in GameInstance.Scene.GetNodes())
                {
                    if (TopLevelObject.Disposed)
                        continue;
                    // Reset runs before SetOpponent, so the players are assigned to the freshly
                    // reset enemy.
                    if (TopLevelObject.ItemType == GameItemTypes.Collection && ((BaseCollection)TopLevelObject).CollectionType == CollectionTypes.EnemyWrapper)
                    {
                        ((EnemyWrapper)TopLevelObject).Reset();
                        ((EnemyWrapper)TopLevelObject).SetOpponent(Running_Players);
                    }

                    // The turret is deactivated before repair and activated last, so it only
                    // becomes active again once it is repaired.
                    if (TopLevelObject.ItemType == GameItemTypes.Collection && ((BaseCollection)TopLevelObject).CollectionType == CollectionTypes.Turret)
                    {
                        ((GunTurret)TopLevelObject).Deactivate();
                        ((GunTurret)TopLevelObject).Repair();
                        ((GunTurret)TopLevelObject).Activate(Running_Players);
                    }

                    if (TopLevelObject is SilenceController)
                        ((SilenceController)TopLevelObject).MiniReset();

                }
            }
        }

        /// <summary>
        /// Puts the level back to its starting state without assigning players. Destroyables and
        /// turrets are repaired, with turrets left deactivated. Paths, enemies, bosses, platforms,
        /// silence controllers and power-ups are reset, and level music is stopped.
        /// </summary>
        public static void ResetScene(GameInstance GameInstance, bool ViewZombies)
        {
            lock (GameInstance.Scene.GatherAlphaMeshes_LockObj)
            {
                GameInstance.SoundPlayer.StopPausedSounds();

                foreach (GameObject TopLevelObject in GameInstance.Scene.GetNodes())
                {
                    if (TopLevelObject.Disposed)
                        continue;

                    // Repair Destroyables
                    if (TopLevelObject.ItemType == GameItemTypes.Collection && ((BaseCollection)TopLevelObject).CollectionType == CollectionTypes.DestroyableObject)
                        ((DestructableObject)TopLevelObject).Repair();


                    // Repair Turrets
                    if (TopLevelObject.ItemType == GameItemTypes.Collection && ((BaseCollection)TopLevelObject).CollectionType == CollectionTypes.Turret)
                    {
                        ((GunTurret)TopLevelObject).Deactivate();
                        ((GunTurret)TopLevelObject).Repair();
                    }


                    if (TopLevelObject.ItemType == GameItemTypes.Collection && ((BaseCollection)TopLevelObject).CollectionType == CollectionTypes.LevelPath)
                        ((GameObjectCollections.LevPath.LevelPath)TopLevelObject).Reset();


                    // Uses an is check rather than the CollectionType test, so any EnemyWrapper
                    // subclass is included.
                    if (TopLevelObject is EnemyWrapper)
                    {
                        ((EnemyWrapper)TopLevelObject).Reset();

                        // With ViewZombies, each enemy's first collection node is enabled, marked
                        // visible and animated with zero time, so the enemy is shown right after
                        // the reset.
                        if (ViewZombies)
                        {
                            ((EnemyCharacter)((EnemyWrapper)TopLevelObject).DebugGetCollectionNodes[0]).SetEnabled(true, false);
                            ((EnemyCharacter)((EnemyWrapper)TopLevelObject).DebugGetCollectionNodes[0]).CharacterNode.VisibleCheckResult = true;
                            ((EnemyCharacter)((EnemyWrapper)TopLevelObject).DebugGetCollectionNodes[0]).CharacterNode.Animate(0);
                        }
                    }

                    if (TopLevelObject is MasterMindController)
                        ((MasterMindController)TopLevelObject).ResetComplete();

                    if (TopLevelObject is BossZombieController)
                        ((BossZombieController)TopLevelObject).ResetComplete();

                    if (TopLevelObject.ItemType == GameItemTypes.Collection && ((BaseCollection)TopLevelObject).CollectionType == CollectionTypes.MovingPlatform)
                        ((GameMovingPlatform)TopLevelObject).Reset();

                    if (TopLevelObject is SilenceController)
                        ((SilenceController)TopLevelObject).Reset();


                    if (TopLevelObject.ItemType == GameItemTypes.Collection && ((BaseCollection)TopLevelObject).CollectionType == CollectionTypes.LevelMusic)
                        ((LevelMusic)TopLevelObject).StopMusic();

                    if (TopLevelObject.ItemType == GameItemTypes.Collection && ((BaseCollection)TopLevelObject).CollectionType == CollectionTypes.PowerUp)
                        ((GamePowerUp)TopLevelObject).Reset();
                }
                // A zero-second animate applies the reset states to the whole scene while the lock
                // is still held.
                GameInstance.Scene.Animate(0);
            }
        }

        /// <summary>
        /// Unlike the reset helpers, the two music walks take no lock and do not skip disposed
        /// nodes.
        /// </summary>
        public static void StopMusic(GameInstance GameInstance)
        {
            foreach (GameObject TopLevelObject in GameInstance.Scene.GetNodes())
            {
                if (TopLevelObject.ItemType == GameItemTypes.Collection && ((BaseCollection)TopLevelObject).CollectionType == CollectionTypes.LevelMusic)
                    ((LevelMusic)TopLevelObject).StopMusic();
            }
        }

        public static void ResumeMusic(GameInstance GameInstance)
        {
            foreach (GameObject TopLevelObject in GameInstance.Scene.GetNodes())
            {
                if (TopLevelObject.ItemType == GameItemTypes.Collection && ((BaseCollection)TopLevelObject).CollectionType == CollectionTypes.LevelMusic)
                    ((LevelMusic)TopLevelObject).ResumeMusic();
            }
        }

        /// <summary>
        /// Only sound is paused here; scene objects keep their state.
        /// </summary>
        public static void PauseScene(GameInstance GameInstance)
        {
            GameInstance.SoundPlayer.PauseActiveSounds();
        }

        /// <summary>
        /// Resumes the sounds that PauseScene paused.
        /// </summary>
        public static void UnPauseScene(GameInstance GameInstance)
        {
            GameInstance.SoundPlayer.ResumePausedSounds();
        }
    }
}
