/*
 * Splits a level's camera behaviour into sectors and switches between them as players pass through
 * trigger volumes. Sector 0 has no volume. Sector i is entered through CollectionNodes[i - 1],
 * which the loading constructor turns into a solid body that collides only with characters.
 * InitializeCamera must run first: it sets the tracked players and enables sector 0. After that,
 * Animate lets the current sector drive the camera each frame. The collision callbacks record how
 * a player entered a volume and, when the player leaves, decide whether the player crossed through
 * it or turned back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameObjects;
using EvteLor.Definitions.MadFog;
using EvteLor.Definitions.MadDepthBlur;
using GameObjectCollections.CharacterController;
using GameObjects.Entity.PhysicsEntity;
using MadPhysicsDefinitions;
using MadPhysicsDefinitions.Bodies;
using Base3DWrappers;


namespace GameObjectCollections.Level
{
    public class LevelCamera : BaseCollection
    {
        public CameraSector[] CameraSectors;

        int CurrentSector = 0;

        UserCharacter[] Running_Players = null;
        /// <summary>
        /// Carried from frame to frame: each call to Animate passes this to the current sector and
        /// stores the value the sector returns.
        /// </summary>
        float CameraDistance = 0f;
        Guid CameraID = Guid.Empty;

        /// <summary>
        /// Builds a camera with one default sector and blank fog, colour and depth-blur settings,
        /// so sector 0 exists before any sector is loaded.
        /// </summary>
        public LevelCamera(GameInstance GameInstance) : base(GameInstance) 
        {
            CameraSectors = new CameraSector[] { new CameraSector() };
            CameraSectors[0].DepthBlur = new DepthBlur();
            CameraSectors[0].FogInfo = new FogInfo();
            CameraSectors[0].FogInfo.Color = new ColorClass();
        }
        public override GameObjectCollections.CollectionTypes CollectionType
        {
            get { return GameObjectCollections.CollectionTypes.LevelCamera; }
        }
        public LevelCamera(GameInstance GameInstance, BinaryReader breader, GameObjects.EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            CameraSectors = new CameraSector[breader.ReadInt32()];
            for (int ix = 0; ix < CameraSectors.Length; ix++)
            {
                CameraSectors[ix] = new CameraSector(breader);
                // Node ix-1 becomes the trigger volume for sector ix, so there is one fewer volume
                // than there are sectors.
                if (ix > 0)
                {
                    ((GamePhysicsEntity)CollectionNodes[ix - 1].AsEmptyPhysicsVolume).PhysicsBody.CollisionMode = MadPhysicsDefinitions.Bodies.CollisionModes.SolidBody;
                    ((GamePhysicsEntity)CollectionNodes[ix - 1].AsEmptyPhysicsVolume).PhysicsBody.ClearAllowedCollision();
                    ((GamePhysicsEntity)CollectionNodes[ix - 1].AsEmptyPhysicsVolume).PhysicsBody.AddAllowedCollision((int)PhysicsTypes.Character);
                }
            }
        }
        /// <summary>
        /// Must match the loading constructor's layout: the base data, then the sector count, then
        /// each sector in order.
        /// </summary>
        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write(CameraSectors.Length);
            for (int ix = 0; ix < CameraSectors.Length; ix++)
            {
                CameraSectors[ix].Write(bwriter);
            }
        }

        /// <summary>
        /// Moves to the next sector and enables it. At the last sector the index is clamped and the
        /// last sector is enabled again; for example, with 3 sectors, index 2 stays 2.
        /// </summary>
        public void IncrementSector()
        {
            CurrentSector = Math.Min(CurrentSector + 1, CameraSectors.Length - 1);
            CameraSectors[CurrentSector].EnableSector(GameInstance);
        }

        /// <summary>
        /// Stores the players the camera follows and restarts at sector 0. Until this is called,
        /// Animate returns early because Running_Players is still null.
        /// </summary>
        public void InitializeCamera(GameInstance GameInstance, UserCharacter[] Running_Players, float CameraDistance, Guid CameraID)
        {           
            this.Running_Players = Running_Players;
            this.CameraDistance = CameraDistance;
            this.CameraID = CameraID;

            CurrentSector = 0;
            CameraSectors[CurrentSector].EnableSector(GameInstance);
        }

        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);

            if (Running_Players == null)
                return;

            CameraDistance = CameraSectors[CurrentSector].AnimateCamera(GameInstance, Running_Players,  CameraDistance, SecondsElapsed, CameraID);
        }

        /// <summary>
        /// Scratch values that OnCollisionEnd reuses, so it creates no new vector on each
        /// collision.
        /// </summary>
        Vector3Class tempV = Vector3Class.Create();
        float temp;
        public override void OnCollisionBegin(PhysicsBody HitBody, GameObjects.Entity.GameObject GameObject, List<CollisionInfoClass> Info)
        {
            base.OnCollisionBegin(HitBody, GameObject, Info);

            // Only hits from the top-level object of a tracked player count; every other object is
            // ignored. The collision handlers expect InitializeCamera to have supplied the player
            // list.
            int Running_PlayerIndex = -1;
            for (int i = 0; i < Running_Players.Length; i++)
                if (GameObject.TopLevelParent == Running_Players[i])
                    Running_PlayerIndex = i;

            if (Running_PlayerIndex < 0)
                return;

            // Node i is the volume for sector i + 1, which is why one is added to the index.
            int CameraIndex = -1;
            for (int i = 0; i < CollectionNodes.Length; i++)
            {
                if(HitBody == ((GamePhysicsEntity)CollectionNodes[i].AsEmptyPhysicsVolume).PhysicsBody)
                {
                    CameraIndex = i+1;
                    break;
                }
            }


            // This runs only on the first contact with this volume. It records the horizontal
            // direction from the player to the node, and the sector that was active then. Later
            // entries reuse both values.
            if (CameraSectors[CameraIndex].InitialHitVector == null)
            {
                CameraSectors[CameraIndex].InitialHitVector = Vector3Class.Create();
                CameraSectors[CameraIndex].InitialHitVector.SetAs_Subtract(CollectionNodes[CameraIndex - 1].Position, Running_Players[Running_PlayerIndex].Position);
                CameraSectors[CameraIndex].InitialHitVector.Y = 0f;
                
                CameraSectors[CameraIndex].PreviousSector = CurrentSector;
            }
        }
        public override void OnCollisionEnd(PhysicsBody HitBody, GameObjects.Entity.GameObject GameObject)
        {
            base.OnCollisionEnd(HitBody, GameObject);

            int Running_PlayerIndex = -1;
            for (int i = 0; i < Running_Players.Length; i++)
                if (GameObject.TopLevelParent == Running_Players[i])
                    Running_PlayerIndex = i;

            if (Running_PlayerIndex < 0)
                return;


            int CameraIndex = -1;
            for (int i = 0; i < CollectionNodes.Length; i++)
            {
                if (HitBody == ((GamePhysicsEntity)CollectionNodes[i].AsEmptyPhysicsVolume).PhysicsBody)
                {
                    CameraIndex = i+1;
                    break;
                }
            }


            // The horizontal vector from the player to the node at the moment the player leaves
            // the volume.
            tempV.SetAs_Subtract(CollectionNodes[CameraIndex - 1].Position, Running_Players[Running_PlayerIndex].Position);
            tempV.Y = 0f;


            Vector3Class.Dot(tempV, CameraSectors[CameraIndex].InitialHitVector, out temp);

            // A positive dot product means the player left on the same side they first entered
            // from, so the camera returns to the sector recorded then. Otherwise the player
            // crossed through, and the volume's own sector takes over. For example, with the node
            // at x=10 and entry at x=8, the recorded vector is (2,0,0). Leaving at x=12 gives
            // (-2,0,0) and a dot product of -4, so the volume's sector stays. Leaving at x=8 gives
            // 4, so the camera uses PreviousSector.
            if (temp > 0)
            {
                CameraIndex = CameraSectors[CameraIndex].PreviousSector;
            }

            // Enables the sector only when the sector actually changes, so a result equal to the
            // current sector does nothing.
            if (CurrentSector != CameraIndex)
            {
                CurrentSector = CameraIndex;
                CameraSectors[CurrentSector].EnableSector(GameInstance);
            }
        }
        public override bool IsVisibleByCamera
        {
            get { return true; }
        }
        /// <summary>
        /// The position and transform setters do nothing, so these calls never move the camera
        /// collection.
        /// </summary>
        public override void SetNonScaledTransform(MatrixClass Value)
        {
            
        }
        public override void SetPosition(Vector3Class Value)
        {
            
        }
        public override void SetNonScaledTransform(MatrixClass Value, bool MoveCollection)
        {
            
        }
        /// <summary>
        /// Always reports itself visible, so visibility checks never skip it.
        /// </summary>
        public override void VisibleCheck()
        {
            VisibleCheckResult = true;
        }
        /// <summary>
        /// Always top level; any attempt to set this property throws.
        /// </summary>
        public override bool TopLevel { get { return true; } set { throw new Exception("Setting Top Level Exception kduh98"); } }


    }
}
