/*
 * Holds the character's named data tables and its button input. The loading constructor reads the
 * base data, the state machine and then six keyed tables from a binary stream: animations, bools,
 * floats, sounds, camera shakes and vibrations. Write emits them in the same order, so the two
 * must change together. Button presses and releases are tracked in DownButtons and, unless Locked,
 * forwarded to the state machine as transition events. AnalogueStick sums stick input into
 * UserDirection, which PreEvents zeroes each frame.
 */
using System;
using System.Collections.Generic;
using GameObjectCollections.Attacks;
using GameObjects;
using GameObjects.Entity.PhysicsEntity;
using Utilities;
using System.IO;
using Base3DWrappers;

namespace GameObjectCollections.CharacterController
{
    public partial class GameCharacter
    {
        /// <summary>
        /// Which buttons are down
        /// </summary>
        public ExtendableArray<int> DownButtons = new ExtendableArray<int>(15);

        /// <summary>
        /// Keyed tables filled from the stream by the loading constructor, or by CopyValues for
        /// copies. Lookups by name use these strings.
        /// </summary>
        protected Dictionary<string, GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo> CharacterAnimations = new Dictionary<string, GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo>();
        protected Dictionary<string, float> CharacterFloats = new Dictionary<string, float>();
        protected Dictionary<string, bool> CharacterBools = new Dictionary<string, bool>();
        protected Dictionary<string, SoundWrapper> CharacterSounds = new Dictionary<string, SoundWrapper>();
        protected Dictionary<string, VibroClass> CharacterVibration = new Dictionary<string, VibroClass>();
        protected Dictionary<string, CameraShakeClass> CharacterCameraShake = new Dictionary<string, CameraShakeClass>();

        /// <summary>
        /// GroundCheck updates this only while the character stands on a static body.
        /// </summary>
        protected Vector3Class LastGroundedPosition = Vector3Class.Create();
        /// <summary>
        /// Running sum of this frame's stick input. It is filtered in FilterUserDirection and
        /// passed to StateMachine.Animate.
        /// </summary>
        protected Vector2Class UserDirection = new Vector2Class(0, 0);

        /// <summary>
        /// Load the character from file
        /// </summary>
        public GameCharacter(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            // The state machine is read straight after the base data, matching the order in Write.
            StateMachine = new CharacterController.StateMachine.CharacterStateMachine(GameInstance, this, breader);
            // Defaults are set before the tables are read, so any key also present in the stream
            // is overwritten by the file value.
            SetDefaultValues();

            // Each table is an Int32 count followed by that many string keys, each with its value.
            // A repeated key keeps its last value. A count of zero reads nothing.
            int Count = breader.ReadInt32();
            for (int i = 0; i < Count; i++)
                CharacterAnimations[breader.ReadString()] = new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo(breader);

            Count = breader.ReadInt32();
            for (int i = 0; i < Count; i++)
                CharacterBools[breader.ReadString()] = breader.ReadBoolean();

            Count = breader.ReadInt32();
            for (int i = 0; i < Count; i++)
                CharacterFloats[breader.ReadString()] = breader.ReadSingle();

            Count = breader.ReadInt32();
            for (int i = 0; i < Count; i++)
                CharacterSounds[breader.ReadString()] = new SoundWrapper(breader, GameInstance);

            Count = breader.ReadInt32();
            for (int i = 0; i < Count; i++)
                CharacterCameraShake[breader.ReadString()] = new CameraShakeClass(breader);

            Count = breader.ReadInt32();
            for (int i = 0; i < Count; i++)
                CharacterVibration[breader.ReadString()] = new VibroClass(breader);

            // Preloading needs both the state machine's states and the animation table, so it runs
            // last.
            PreLoadAnimations();
        }

        /// <summary>
        /// Keys are written in dictionary enumeration order. The constructor reads them back into
        /// dictionaries, so the order does not matter on reload.
        /// </summary>
        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);

            StateMachine.Write(bwriter);

            bwriter.Write(CharacterAnimations.Count);
            foreach (string s in CharacterAnimations.Keys)
            {
                bwriter.Write(s);
                CharacterAnimations[s].Write(bwriter);            
            }

            bwriter.Write(CharacterBools.Count);
            foreach (string s in CharacterBools.Keys)
            {
                bwriter.Write(s);
                bwriter.Write(CharacterBools[s]);
            }


            bwriter.Write(CharacterFloats.Count);
            foreach (string s in CharacterFloats.Keys)
            {
                bwriter.Write(s);
                bwriter.Write(CharacterFloats[s]);
            }

            bwriter.Write(CharacterSounds.Count);
            foreach (string s in CharacterSounds.Keys)
            {
                bwriter.Write(s);
                CharacterSounds[s].Write(bwriter);
            }

            bwriter.Write(CharacterCameraShake.Count);
            foreach (string s in CharacterCameraShake.Keys)
            {
                bwriter.Write(s);
                CharacterCameraShake[s].Write(bwriter);
            }

            bwriter.Write(CharacterVibration.Count);
            foreach (string s in CharacterVibration.Keys)
            {
                bwriter.Write(s);
                CharacterVibration[s].Write(bwriter);
            }
        }

      
        /// <summary>
        /// Return index if it exists
        /// </summary>
        internal int DownButtonsContains(int Button)
        {
            // Linear search that returns the first matching index, or -1 when absent. Callers test
            // the result against zero.
            for (int i = 0; i < DownButtons.Count; i++)
            {
                if (DownButtons[i] == Button)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Call when and individual button is hit
        /// </summary>
        public virtual void ButtonDown(UserInputButtons Button)
        {
            // A button is recorded once even if down events repeat. It is recorded even when
            // Locked, so a later ButtonUp can still remove it.
            if(DownButtonsContains((int)Button) < 0)
                DownButtons.Add((int)Button);

            // Locked suppresses the state machine events but not the tracking of the button.
            if (Locked)
                return;

            switch (Button)
            {
                case UserInputButtons.Jump:
                    StateMachine.HandleEvent(CharacterController.StateMachine.TransitionEventTypes.JumpButtonPress);
                    break;
                case UserInputButtons.Attack:
                    // When an enemy threatens, the urgent event is sent first and the ordinary
                    // attack press is still sent after it.
                    if(AttackIsUrgentCheck())
                        StateMachine.HandleEvent(CharacterController.StateMachine.TransitionEventTypes.AttackButtonPress_Urgent);

                    StateMachine.HandleEvent(CharacterController.StateMachine.TransitionEventTypes.AttackButtonPress);
                    break;
                case UserInputButtons.Hold:
                    StateMachine.HandleEvent(CharacterController.StateMachine.TransitionEventTypes.HoldButtonPress);
                    break;
                case UserInputButtons.ReverseAttack:
                    StateMachine.HandleEvent(CharacterController.StateMachine.TransitionEventTypes.ReverseAttackButtonPress);
                    break;
                case UserInputButtons.Grenade:
                    StateMachine.HandleEvent(CharacterController.StateMachine.TransitionEventTypes.GrenadeButtonPress);
                    break;

                case UserInputButtons.LockOn:
                    StateMachine.HandleEvent(CharacterController.StateMachine.TransitionEventTypes.LockOnButtonPress);
                    break;
            }
        }

        protected bool AttackIsUrgentCheck()
        {
            // Returns true at the first enemy that is not disposed, is enabled, is alive, is ready
            // to melee, is within range and is in front of this character. Otherwise it returns
            // false, including when the list is empty.
            for (int i = 0; i < GameInstance.Scene.EnemyList.Count; i++)
            {
                if (!GameInstance.Scene.EnemyList[i].Disposed && GameInstance.Scene.EnemyList[i].Enabled)
                {
                    // Each scene enemy is cast directly, so an entry of another type would throw
                    // InvalidCastException.
                    EnemyCharacter e = (EnemyCharacter)GameInstance.Scene.EnemyList[i];
                    if (!e.IsDead && e.MeleeAttackReady)
                    {
                        Vector3Class.DistanceSq(Position, e.Position, out temp);
                        // The range is twice this character's Z bounding depth plus the enemy's
                        // depth. For example, depths 1 and 1.5 give 3.5, squared to 12.25, and
                        // that is compared with the squared distance so no square root is needed.
                        float range = 2 * (((GamePhysicsEntity)CharacterNode).PhysicsBody.AxisAlignedBoundingBoxMax.Z -
                            ((GamePhysicsEntity)CharacterNode).PhysicsBody.AxisAlignedBoundingBoxMin.Z) +
                            (((GamePhysicsEntity)e.CharacterNode).PhysicsBody.AxisAlignedBoundingBoxMax.Z -
                            ((GamePhysicsEntity)e.CharacterNode).PhysicsBody.AxisAlignedBoundingBoxMin.Z);
                        range *= range;
                        if (temp < range)
                        {
                            tempV.SetAs_Subtract(e.Position, Position);
                            // A positive dot product between the direction to the enemy and the
                            // facing direction puts the enemy in the front half-space.
                            Vector3Class.Dot(tempV, CharacterNode.FacingDirection, out temp);
                            if (temp > 0)
                                return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Call this when an individual button is released
        /// </summary>
        public virtual void ButtonUp(UserInputButtons Button)
        {
            // A release is handled only for a button recorded as down. An unmatched release sends
            // no event at all.
            int index = DownButtonsContains((int)Button);
            if (index >= 0) //only proceed if this was the first time the button was down
                DownButtons.RemoveAt(index);
            else
                return;


            // The lock check comes after removal, so DownButtons stays accurate while Locked.
            if (Locked)
                return;

            switch (Button)
            {
                case UserInputButtons.Jump:
                    StateMachine.HandleEvent(CharacterController.StateMachine.TransitionEventTypes.JumpButtonRelease);
                    break;
                case UserInputButtons.Attack:
                    StateMachine.HandleEvent(CharacterController.StateMachine.TransitionEventTypes.AttackButtonRelease);
                    break;
                case UserInputButtons.Hold:
                    StateMachine.HandleEvent(CharacterController.StateMachine.TransitionEventTypes.HoldButtonRelease);
                    break;
                case UserInputButtons.ReverseAttack:
                    StateMachine.HandleEvent(CharacterController.StateMachine.TransitionEventTypes.ReverseAttackButtonRelease);
                    break;
                case UserInputButtons.Grenade:
                    StateMachine.HandleEvent(CharacterController.StateMachine.TransitionEventTypes.GrenadeButtonRelease);
                    break;

                case UserInputButtons.LockOn:
                    StateMachine.HandleEvent(CharacterController.StateMachine.TransitionEventTypes.LockOnButtonRelease);
                    break;
            }
        }

        /// <summary>
        /// Set the analogue stick direction
        /// </summary>
        public void AnalogueStick(Vector2Class WeightedDirection)
        {
            // Input is added rather than replaced, so several calls in one frame sum. For example,
            // (0.5, 0) then (0, 0.5) gives (0.5, 0.5).
            UserDirection.SetAs_Add(UserDirection, WeightedDirection);
        }

        /// <summary>
        /// Default team used by OnCollisionBegin to skip friendly attacks. Subclasses may override
        /// it.
        /// </summary>
        public virtual AttackTeams AttackTeam { get { return AttackTeams.BadGuys; } }
    }
}
