/*
 * Plays level music that changes as players move through the level. The collection's nodes are
 * physics volumes on sector borders: node i-1 guards the entry into music sector i, so sector 0
 * has no volume. When a player first touches a volume, the side they came from is recorded. When
 * that contact ends, the side they leave on decides whether the new sector or the previous one
 * becomes current. Animate advances only the current sector, and a static mute flag plus a static
 * pointer to the last initialized LevelMusic let the game silence it from anywhere.
 * InitializeMusic supplies the players that the collision handlers and Animate need.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameObjectCollections;
using EvteLor.Definitions.MadShaders;
using MadPhysicsDefinitions.Bodies;
using MadPhysicsDefinitions;
using System.IO;
using GameObjectCollections.InteractiveObjects;
using GameObjects;
using GameObjects.Entity.PhysicsEntity;
using Base3DWrappers;

namespace GameObjectCollections.Level
{
    public class LevelMusic:BaseCollection
    {
        /// <summary>
        /// Static, so one mute flag and one current instance are shared by all LevelMusic objects.
        /// </summary>
        static bool globalMusicMute = false;
        static LevelMusic CurrentLevelMusic;
        public static bool GlobalMusicMute
        {
            get { return LevelMusic.globalMusicMute; }
            set
            {
                
                // Setting the same value again does nothing. Only muting stops the current sector;
                // after unmuting, Animate starts driving it again on the next frame.
                if (globalMusicMute == value) { return; }
                globalMusicMute=value;
                if (LevelMusic.globalMusicMute && LevelMusic.CurrentLevelMusic != null)
                {
                    LevelMusic.CurrentLevelMusic.MusicSectors[LevelMusic.CurrentLevelMusic.CurrentSector].StopMusic();
                }
            }
        }

        public MusicSector[] MusicSectors;

        



        /// <summary>
        /// Index into MusicSectors of the sector now playing; IncrementSector keeps it within
        /// 0..Length-1, and OnCollisionEnd sets it from node hits.
        /// </summary>
        private int CurrentSector;

        public LevelMusic(GameInstance GameInstance)
            : base(GameInstance)
        {
            // A new collection gets one default sector so that index 0 is valid.
            this.MusicSectors = new MusicSector[] { new MusicSector() };
        }

        public override CollectionTypes CollectionType
        {
            get { return CollectionTypes.LevelMusic; }
        }

        public LevelMusic(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            // Sector data follows the node data the base constructor already read; Write emits
            // them in the same order.
            this.MusicSectors = new MusicSector[breader.ReadInt32()];
            for (int i = 0; i < MusicSectors.Length; i++)
            {
                MusicSectors[i] = new MusicSector(GameInstance, breader);
                
                // Sector i pairs with node i-1. That volume is set to DispatchOnly, its allowed
                // collisions are cleared, and only Character bodies are added back.
                if (i > 0)
                {
                    (this.CollectionNodes[i - 1].AsEmptyPhysicsVolume).PhysicsBody.CollisionMode = MadPhysicsDefinitions.Bodies.CollisionModes.DispatchOnly;
                    (this.CollectionNodes[i - 1].AsEmptyPhysicsVolume).PhysicsBody.ClearAllowedCollision();
                    (this.CollectionNodes[i - 1].AsEmptyPhysicsVolume).PhysicsBody.AddAllowedCollision((int)PhysicsTypes.Character);
                }

            }
        }
            public override void Write(System.IO.BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write(this.MusicSectors.Length);
            for (int i = 0; i < MusicSectors.Length; i++)
            {
                MusicSectors[i].Write(bwriter);
            }
        }
        public void IncrementSector()
        {
            // Clamped at the last sector: with 3 sectors, calling this at index 2 gives
            // Math.Min(3, 2) = 2, which enables sector 2 again.
            CurrentSector = Math.Min(CurrentSector + 1, MusicSectors.Length - 1);
            MusicSectors[CurrentSector].EnableSector();
        }
        GameObjectCollections.CharacterController.UserCharacter[] Running_Players;
        /// <summary>
        /// Resets to sector 0, clears the instance mute and makes this the instance that
        /// GlobalMusicMute stops. Until this runs Running_Players is null, so Animate plays
        /// nothing.
        /// </summary>
        public void InitializeMusic(GameInstance GameInstance, GameObjectCollections.CharacterController.UserCharacter[] Running_Players)
        {
            this.Running_Players = Running_Players;
            CurrentSector = 0;
            MusicSectors[CurrentSector].EnableSector();
            Mute = false;
            CurrentLevelMusic = this;
        }

        bool Mute = false;
        public void StopMusic()
        {
            // This mute applies to this instance only; ResumeMusic just clears the flag, and
            // playback continues through Animate.
            Mute = true;
            MusicSectors[CurrentSector].StopMusic();
        }
        public void ResumeMusic()
        {
            Mute = false;
        }

        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);

            // The nodes still animate through base.Animate even when the music is muted or not yet
            // initialized.
            if (Running_Players == null || Mute || LevelMusic.GlobalMusicMute) { return; }

            MusicSectors[CurrentSector].AnimateSector(SecondsElapsed);
            
        }


        public override void OnCollisionBegin(PhysicsBody HitBody, GameObjects.Entity.GameObject GameObject, List<CollisionInfoClass> Info)
        {
            base.OnCollisionBegin(HitBody, GameObject, Info);
            // A player is matched by the contacting object's top-level parent, so a hit on any
            // part of a player's hierarchy counts.
            int PlayerIndex = -1;
            //DETECT WHICH PLAYER, then find which body they hit
            for (int i = 0; i < Running_Players.Length; i++)
            {
                if (GameObject.TopLevelParent == Running_Players[i])
                {
                    PlayerIndex = i;
                }
            }
            if (PlayerIndex < 0) { return; }

            // Node i maps to sector i+1; the first matching node wins.
            int MusicSectorIndex = -1;
            for (int i = 0; i < CollectionNodes.Length; i++)
            {
                if (HitBody == CollectionNodes[i].AsEmptyPhysicsVolume.PhysicsBody)
                {
                    MusicSectorIndex = i + 1;
                    break;
                }
            }

            
              
            // Only the first contact into a sector records the entry side: the horizontal vector
            // from the player to that volume's position, and the sector that was current at entry.
            if (MusicSectors[MusicSectorIndex].InitialHitVector == null)
            {

                MusicSectors[MusicSectorIndex].InitialHitVector = Vector3Class.Create();

                //original sector is closer to nonplayer, so NonPlayerPosition - PlayerPosition gives the correct vector
                MusicSectors[MusicSectorIndex].InitialHitVector.SetAs_Subtract(CollectionNodes[MusicSectorIndex-1].Position, Running_Players[PlayerIndex].Position);
                MusicSectors[MusicSectorIndex].InitialHitVector.Y = 0;
                
                MusicSectors[MusicSectorIndex].PreviousSector = CurrentSector;
                
            }
        }
        public override void OnCollisionEnd(PhysicsBody HitBody, GameObjects.Entity.GameObject GameObject)
        {
            
            base.OnCollisionEnd(HitBody, GameObject);
            int PlayerIndex = -1;
            //DETECT WHICH PLAYER, then find which body they hit
            for (int i = 0; i < Running_Players.Length; i++)
            {
                if (GameObject.TopLevelParent == Running_Players[i])
                {
                    PlayerIndex = i;
                }
            }
            if (PlayerIndex < 0) { return; }

            int MusicSectorIndex = -1;
            for (int i = 0; i < CollectionNodes.Length; i++)
            {
                if (HitBody == CollectionNodes[i].AsEmptyPhysicsVolume.PhysicsBody)
                {
                    MusicSectorIndex = i + 1;
                    break;
                }
            }

            Vector3Class TempVector = Vector3Class.Create();
            
            //original sector is closer to nonplayer, so NonPlayerPosition - PlayerPosition gives the correct vector
            TempVector.SetAs_Subtract(CollectionNodes[MusicSectorIndex-1].Position, Running_Players[PlayerIndex].Position);
            //don't want to activate if player is hitting vert wall
            TempVector.Y = 0;
            float Dot = 0;
            // Compares the exit vector with the entry vector. Example: volume at (10,0,0), entry
            // from (5,0,0) gives (5,0,0). Leaving at (15,0,0) gives (-5,0,0) and Dot -25, so the
            // player crossed and the new sector is taken. Leaving at (6,0,0) gives (4,0,0) and Dot
            // 20, so the player turned back.
            Vector3Class.Dot(TempVector, MusicSectors[MusicSectorIndex].InitialHitVector, out Dot);


            if (Dot > 0)
            {
                //user cut past the music radius, and never hit MusicSectorsIndex-1
                //go to previous music radius
                MusicSectorIndex = MusicSectors[MusicSectorIndex].PreviousSector;
            }

            //if its not already enabled, enable it and advance to the next sector
            if (CurrentSector != MusicSectorIndex)
            {
                // EnableSector runs only on an actual change, so staying in the current sector
                // does not restart it.
                CurrentSector = MusicSectorIndex;
                MusicSectors[CurrentSector].EnableSector();
            }
            
        }


        /// <summary>
        /// Reports visible on every call, and the transform setters below ignore their input, so
        /// the volumes keep their loaded placement.
        /// </summary>
        public override bool IsVisibleByCamera
        {
            get
            {
                return true;
            }
        }
        public override void SetNonScaledTransform(MatrixClass Value)
        {
        }
        public override void SetPosition(Vector3Class Value)
        {
        }
        public override void SetNonScaledTransform(MatrixClass Value, bool MoveCollection)
        {
        }
        public override void VisibleCheck()
        {
            VisibleCheckResult = true;
        }

        public override bool TopLevel
        {
            get { return true; }
            // Always top level; any attempt to set it throws.
            set { throw new Exception("Setting Top Level Exception slzdkjvh9h8"); }
        }
        public override void Dispose()
        {
            // Base disposal handles the nodes; the sectors are disposed afterwards.
            base.Dispose();
            foreach (MusicSector MS in MusicSectors)
            {
                MS.Dispose();
            }
        }

        

    }
}
