/*
 * Moves a kinematic rigid body along a chain of path nodes. At the ends it either turns back or
 * loops, it can wait to be touched before starting, and it can stop at a node chosen by where the
 * nearest player stands. The platform is CollectionNodes[0] and the remaining collection objects
 * form Nodes, so Nodes index i is CollectionNodes index i+1. Each frame, Animate runs
 * CharacterCheck, which may turn the platform around, and then PathAnimate, which drives the body
 * toward PathEnd at PlatformSpeed. On arrival, PathUpdate picks the next segment and FollowPath
 * sets its direction; PathNode and Reverse together name the current segment.
 */
using System;
using System.Collections.Generic;
using Base3DWrappers;
using System.IO;
using EvteLor;
using GameObjects;
using EvteLor.Definitions;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody;
using MadPhysicsDefinitions;
using MadPhysicsDefinitions.Bodies;
using GameObjectCollections.CharacterController;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;
using EvteLor.Definitions.MadLights;
using GameObjects.EntityStorage;

namespace GameObjectCollections.MovingPlatform
{
    public class GameMovingPlatform : BaseCollection
    {
        /// <summary>
        /// GetNodes refreshes this list from CollectionNodes, and every path index in this class
        /// refers to it.
        /// </summary>
        public List<GameEmptyPhysicsVolume> Nodes = new List<GameEmptyPhysicsVolume>();
        public float PlatformSpeed = 2;

        /// <summary>
        /// These are indexes into Nodes that CharacterCheck uses as wait targets; -1 leaves that
        /// direction without a target.
        /// </summary>
        public int WaitNode_ZPos = -1;
        public int WaitNode_ZNeg = -1;
        public int WaitNode_YPos = -1;
        public int WaitNode_YNeg = -1;

        /// <summary>
        /// Thresholds on the player's Z and Y offset from the platform, used to select which wait
        /// node applies.
        /// </summary>
        public float WaitDistHorizontal = 2.0f;
        public float WaitDistMaxVertical = 10.0f;
        public float WaitDistMinVertical = -1.0f;

        UserCharacter[] Characters = null;

        public int GoalNode = -1;

        /// <summary>
        /// Returns the enabled character closest to the platform by squared distance. It is null
        /// before Activate, and it falls back to index 0 when no character is enabled.
        /// </summary>
        public UserCharacter Character
        {
            get
            {
                if (Characters == null)
                    return null;

                int CurrentPlayer = 0;
                float CurrentDistance = float.MaxValue;
                for (int p1 = 0; p1 < Characters.Length; p1++)
                {
                    if (Characters[p1].Enabled)
                    {
                        Vector3Class.DistanceSq(Characters[p1].CharacterNode.Position, Platform.Position, out temp);
                        if (temp < CurrentDistance)
                        {
                            CurrentPlayer = p1;
                            CurrentDistance = temp;
                        }
                    }
                }

                return Characters[CurrentPlayer];
            }
        }

        public bool WaitForCharacter = false;
        public bool TouchActivate = false;

        public bool Active = true;

        public SoundWrapper MovingSound = null;

        /// <summary>
        /// Supplies the characters used for touch activation, waiting and sound, and clears Pause.
        /// </summary>
        public void Activate(UserCharacter[] Characters)
        {
            this.Characters = Characters;
            Pause = false;
        }
        public void Reset()
        {
            Characters = null;

            // PathNode is set one step before the start segment because PathUpdate increments it
            // first. Example: StartNode 0 gives -1, and the update selects segment 0 to 1 with the
            // platform placed on node 0. With three nodes and StartNode 2, the non-looping update
            // reaches the end and turns around onto segment 2 to 1.
            PathNode = Math.Min(StartNode, Nodes.Count  - 1) - 1;

            if (PathNode == Nodes.Count  - 2)
            {
                Reverse = true;
            }
            else
            {
                Reverse = false;
            }

            tempV.SetValue(0, 0, 0);
            Platform.PhysicsBody.Velocity = tempV;
            Platform.PhysicsBody.Force = tempV;

            Reverse = false;
            
            // Passing true snaps the body to the start of the chosen segment.
            PathUpdate(true);

            // A touch-activated platform stays still until OnCollisionBegin sees the nearest
            // character touch it.
            Active = !TouchActivate;
        }

        /// <summary>
        /// Builds a plane through the given node whose normal is the horizontal direction toward
        /// the next node. The node index must be below Nodes.Count - 1.
        /// </summary>
        public void GetPathSection(int node, PlaneClass Result)
        {
            tempV.SetAs_Subtract(Nodes[node + 1].Position,
                Nodes[node].Position);
            tempV.Y = 0;
            tempV.Normalize();

            Result.SetFromPointNormal(Nodes[node].Position, tempV);
        }

        public GameRigidBody Platform
        {
            get
            {
                return CollectionNodes[0].AsRigidBody;
            }
        }
        
        public Vector3Class FinalPosition
        {
            get
            {
                return Nodes[Nodes.Count - 1].Position;
            }
        }
        public Vector3Class InitialPosition
        {
            get
            {
                return Nodes[0].Position;
            }
        }

        public override CollectionTypes CollectionType
        {
            get { return CollectionTypes.MovingPlatform; }
        }

        public void GetNodes(List<GameEmptyPhysicsVolume> Result)
        {
            Result.Clear();

            // Starts at 1 to skip the platform body at index 0.
            for (int p1 = 1; p1 < CollectionNodes.Length; p1++)
            {
                Result.Add(CollectionNodes[p1].AsEmptyPhysicsVolume);
            }
        }

        /// <summary>
        /// Compares by reference; an object that is not in Nodes causes an exception.
        /// </summary>
        public int NodeIndex(GameObject GO)
        {
            for (int p1 = 0; p1 < Nodes.Count; p1++)
            {
                if (Nodes[p1] == GO)
                {
                    return p1;
                }
            }
            throw new Exception("logic error skudai988");
        }
        public void RemoveNode(GameEmptyPhysicsVolume CurrentNode)
        {
            // Adds 1 to map the Nodes index onto CollectionNodes, which holds the platform first.
            int Index = NodeIndex(CurrentNode) + 1;

            List<GameObject> GOs = new List<GameObject>(CollectionNodes);

            GOs[Index].Dispose();
            GOs.RemoveAt(Index);

            // Rebuilds the array and refreshes Nodes so both lists stay aligned after the removal.
            CollectionNodes = GOs.ToArray();

            GetNodes(Nodes);
        }

        public GameEmptyPhysicsVolume AddPathNode()
        {
            // New nodes are small empty effector volumes added after the existing objects, so each
            // becomes the last path node.
            GameEmptyPhysicsVolume Node = new GameEmptyPhysicsVolume(
                GameInstance, PhysicsTypes.Effector,
                    GameInstance.PhysicsWorld.PhysicsBodyStorage.LoadEmptyPhysicsBody(
                     new Empty_CreationInfo(Vector3Class.Create(0.3f, 0.3f, 0.3f))));
            AddObject_Instant(Node);

            GetNodes(Nodes);

            return Node;
        }

        public GameMovingPlatform(GameInstance GameInstance, EntityNameStruct PlatformName)
            : base(GameInstance)
        {
            // The platform must be added before any node so it lands at CollectionNodes[0], which
            // Platform reads.
            AddObject_Instant(GameObject.Create(GameInstance, GameItemTypes.RigidBody, PlatformName));
            AddPathNode();

            Init();
        }
        public GameMovingPlatform(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            // The read order here must match Write. The seven wait fields are present only when
            // WaitForCharacter was written as true.
            PlatformSpeed = breader.ReadSingle();
            TouchActivate = breader.ReadBoolean();
            WaitForCharacter = breader.ReadBoolean();
            if (WaitForCharacter)
            {
                WaitNode_ZPos = breader.ReadInt32();
                WaitNode_ZNeg = breader.ReadInt32();
                WaitNode_YPos = breader.ReadInt32();
                WaitNode_YNeg = breader.ReadInt32();

                WaitDistHorizontal = breader.ReadSingle();
                WaitDistMaxVertical = breader.ReadSingle();
                WaitDistMinVertical = breader.ReadSingle();
            }
            StartNode = breader.ReadInt32();
            GoalNode = breader.ReadInt32();

            MovingSound = new SoundWrapper(breader, GameInstance);
            MovingSound.DebugLoopTest();
            Loop = breader.ReadBoolean();
            FinalFreeze = breader.ReadBoolean();

            Init();
        }
        public override void Write(System.IO.BinaryWriter bwriter)
        {
 	        base.Write(bwriter);
            bwriter.Write(PlatformSpeed);
            bwriter.Write(TouchActivate);
            bwriter.Write(WaitForCharacter);
            if (WaitForCharacter)
            {
                bwriter.Write(WaitNode_ZPos);
                bwriter.Write(WaitNode_ZNeg);
                bwriter.Write(WaitNode_YPos);
                bwriter.Write(WaitNode_YNeg);

                bwriter.Write(WaitDistHorizontal);
                bwriter.Write(WaitDistMaxVertical);
                bwriter.Write(WaitDistMinVertical);
            }
            bwriter.Write(StartNode);
            bwriter.Write(GoalNode);

            MovingSound.Write(bwriter);
            bwriter.Write(Loop);
            bwriter.Write(FinalFreeze);
        }


        public int StartNode = 0;
        
        public bool Loop = false;
        public bool FinalFreeze = false;

        /// <summary>
        /// Holds the Nodes index chosen by the last CharacterCheck; Animate keeps the platform
        /// still while it sits on this node.
        /// </summary>
        private int CurrentWaitNode = 0;

        public bool Pause = false;
        /// <summary>
        /// Names the current segment: forward runs from Nodes[PathNode] to Nodes[PathNode + 1],
        /// reverse from Nodes[PathNode + 1] to Nodes[PathNode].
        /// </summary>
        private int PathNode = 1;
        private bool Reverse = false;

        public override void  Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);

            // An inactive platform is held in place by zeroing its velocity every frame.
            if (!Active)
            {
                tempV.SetValue(0, 0, 0);
                Platform.PhysicsBody.Velocity = tempV;
                return;
            }
            
            // While paused, velocity and force are zeroed only on a frame when the body is moving.
            // Once it is still, nothing further runs.
            if (Active && Pause)
            {
                if (!Platform.PhysicsBody.Velocity.IsEmpty())
                {
                    tempV.SetValue(0, 0, 0);
                    Platform.PhysicsBody.Velocity = tempV;
                    Platform.PhysicsBody.Force = tempV;
                    return;
                }
            }
            else
            {
                bool CheckWait = CharacterCheck();
                bool Fall = true;

                // Velocity is zero only on the frame a segment ends, because PathAnimate and
                // PathUpdate clear it then. If the platform is within 0.001 squared distance of
                // the wait node at that moment, PathAnimate is skipped and the platform stays
                // until CharacterCheck picks another node.
                if (CheckWait && Platform.PhysicsBody.Velocity.IsEmpty())
                {
                    Vector3Class.DistanceSq(Nodes[CurrentWaitNode].Position, Platform.Position, out temp);
                    if (temp < 0.001f)
                        Fall = false;
                }

                if (Fall)
                    PathAnimate(SecondsElapsed);
            }
        }

        public override void VisibleCheck()
        {
            base.VisibleCheck();
            // The moving sound plays only while a character exists and the platform is visible,
            // active and moving. If any of these fails, the sound stops.
            if (Character != null && VisibleCheckResult && Active && !Platform.PhysicsBody.Velocity.IsEmpty() && !MovingSound.IsPlaying)
            {
                MovingSound.Play(true, true);
            }
            else if (Character == null || !VisibleCheckResult || !Active || Platform.PhysicsBody.Velocity.IsEmpty())
            {
                if (MovingSound.IsPlaying)
                    MovingSound.Stop();
            }
        }

        /// <summary>
        /// The direction includes Y and is also set as the body's XZConstraint. PathEnd is the
        /// arrival point that PathAnimate tests against.
        /// </summary>
        public void FollowPath(Vector3Class Start, Vector3Class End, bool SetPosition)
        {
            tempV.SetValue(Start.X, Start.Y, Start.Z);
            if (SetPosition)
                Platform.SetPosition(tempV);

            PathEnd.SetValue(End);

            PathDirection.SetAs_Subtract(End, Start);
            PathDirection.Normalize();

            Platform.PhysicsBody.XZConstraint = PathDirection;

        }

        private bool CharacterCheck()
        {
            if (!WaitForCharacter || Character == null)
                return false;

            // These are the player's offsets from the platform. The checks below run in order, the
            // first match wins, and GoalNode is the fallback. Example: with WaitDistHorizontal 2,
            // a player 3 units ahead in Z selects WaitNode_ZPos even if they are also far above.
            float CharZ = Character.Position.Z - Platform.Position.Z;
            float CharY = Character.Position.Y - Platform.Position.Y;
            CurrentWaitNode = -1;
            if (CurrentWaitNode < 0 && CharZ > WaitDistHorizontal)
                CurrentWaitNode = WaitNode_ZPos;
            if (CurrentWaitNode < 0 && CharZ < -WaitDistHorizontal)
                CurrentWaitNode = WaitNode_ZNeg;
            if (CurrentWaitNode < 0 && CharY > WaitDistMaxVertical)
                CurrentWaitNode = WaitNode_YPos;
            if (CurrentWaitNode < 0 && CharY < WaitDistMinVertical)
                CurrentWaitNode = WaitNode_YNeg;
            if (CurrentWaitNode < 0)
                CurrentWaitNode = GoalNode;

            // Out-of-range wait nodes, including an unset -1, report no wait.
            if (CurrentWaitNode >= Nodes.Count || CurrentWaitNode < 0)
                return false;

            // Turns around when the wait node lies behind the current heading. Example: moving
            // forward on segment 3 to 4 with wait node 2, PathNode becomes 4 and Reverse flips.
            // PathUpdate then steps back to 3, giving segment 4 to 3 toward node 3 without
            // repositioning the body.
            if (Reverse && PathNode < CurrentWaitNode || !Reverse && PathNode >= CurrentWaitNode)
            {
                if (!Reverse)
                    PathNode++;
                else
                    PathNode--;
                Reverse = !Reverse;
                PathUpdate(false);
            }
            return true;
        }

        private void PathAnimate(float SecondsElapsed)
        {
            // A negative dot product of the remaining offset with the travel direction means the
            // platform has moved past PathEnd this frame.
            toCurrent.SetAs_Subtract(PathEnd, Platform.Position);
            Vector3Class.Dot(toCurrent, PathDirection, out temp);

            if (temp < 0)
            {
                tempV.SetValue(PathEnd.X, PathEnd.Y, PathEnd.Z);
                // Snaps to the exact end so the overshoot does not build up, then starts the next
                // segment from there.
                Platform.SetPosition(tempV);
                tempV.SetValue(0, 0, 0);
                Platform.PhysicsBody.Velocity = tempV;
 
                PathUpdate(true);
                return;
            }

            temp = PlatformSpeed;
            tempV.SetAs_Multiply(PathDirection, ref temp);
            Platform.PhysicsBody.Velocity = tempV;

            if (Platform.PhysicsBody.Frozen)
                Platform.PhysicsBody.Frozen = false;
        }

        private void PathUpdate(bool SetPosition)
        {
            // With fewer than two nodes there is no segment, so the platform's state is left as it
            // is.
            if (Nodes.Count < 2)
                return;
            tempV.SetValue(0, 0, 0);
            Platform.PhysicsBody.Velocity = tempV;

            if (Reverse)
            {
                PathNode--;
                // Reaching -1 means the reverse run has passed node 0. With Loop, the platform
                // takes the closing segment backwards from node 0 to the last node. Without it,
                // the direction flips and the update runs again.
                if (PathNode == -1)
                {
                    if (Loop)
                    {
                        PathNode = Nodes.Count - 1;

                        start.SetValue(Nodes[0].Position);
                        end.SetValue(Nodes[PathNode].Position);
                    }
                    else
                    {
                        Reverse = !Reverse;
                        PathUpdate(SetPosition);
                        return;
                    }
                }
                else
                {
                    start.SetValue(Nodes[PathNode + 1].Position);
                    end.SetValue(Nodes[PathNode].Position);
                }
            }
            else
            {
                PathNode++;
                // Example with four looping nodes: the segments run 0-1, 1-2 and 2-3, then the
                // closing segment 3-0 when PathNode equals 3, and at 4 it wraps to segment 0-1.
                // Without Loop, the direction flips and the recursive call picks the segment going
                // back.
                if (PathNode >= Nodes.Count - 1)
                {
                    if (Loop)
                    {
                        if (PathNode > Nodes.Count - 1)
                        {
                            PathNode = 0;
                            start.SetValue(Nodes[PathNode].Position);
                            end.SetValue(Nodes[PathNode + 1].Position);
                        }
                        else
                        {
                            start.SetValue(Nodes[PathNode].Position);
                            end.SetValue(Nodes[0].Position);
                        }
                    }
                    else
                    {
                        Reverse = !Reverse;
                        PathUpdate(SetPosition);
                        return;
                    }
                }
                else
                {
                    start.SetValue(Nodes[PathNode].Position);
                    end.SetValue(Nodes[PathNode + 1].Position);
                }
            }

            FollowPath(start, end, SetPosition);
        }

        private Vector3Class PathEnd = Vector3Class.Create();

        Vector3Class PathDirection = Vector3Class.Create();
        Vector3Class toCurrent = Vector3Class.Create();

        Vector3Class start = Vector3Class.Create();
        Vector3Class end = Vector3Class.Create();

        public void Init()
        {
            GetNodes(Nodes);
            // The body collides only with characters, moves kinematically and has zero gravity.
            Platform.PhysicsBody.ClearAllowedCollision();
            Platform.PhysicsBody.AddAllowedCollision((int)PhysicsTypes.Character);
            Platform.PhysicsBody.CollisionMode = CollisionModes.Kinematic;
            tempV.SetValue(0, 0, 0);
            Platform.PhysicsBody.GravityDirection = tempV;

            if (MovingSound == null)
                MovingSound = new SoundWrapper(GameInstance, new EntityNameStruct());

            // Runs after GetNodes because Reset reads Nodes to pick the starting segment.
            Reset();

            MovingSound.DebugLoopTest();
        }

        public override void Dispose()
        {
            base.Dispose();

            MovingSound.Dispose();
        }

        public override void OnCollisionBegin(PhysicsBody HitBody, GameObject GameObject, List<CollisionInfoClass> Info)
        {
            base.OnCollisionBegin(HitBody, GameObject, Info);
            
            // Starts a touch-activated platform when an object whose top-level parent is the
            // nearest character hits it.
            if (TouchActivate && Character != null && GameObject.TopLevelParent == Character)
                Active = true;
        }
    }
}
