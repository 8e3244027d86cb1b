/*
 * Plays one animation as a foreground animation and reports the state finished when it ends. Two
 * timed callbacks ride on the animation: one marks the state finished, and the other gives the
 * character a velocity impulse built from VelocityIncrease and the facing direction. While the
 * animation plays, a nonzero AnalogueResponseSpeed lets the stick's X axis steer horizontal speed
 * and facing.
 */
using System;
using System.Collections.Generic;
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
using Base3DWrappers;
using Math = System.Math;
using Utilities;
using System.IO;

namespace GameObjectCollections.CharacterController.StateMachine.States
{
    public class SingleAnimationState : CharacterState
    {
        protected bool finished;
        public AnimationInfo SingleAnimation { get { return StateAnimations["SingleAnimation"]; } set { StateAnimations["SingleAnimation"] = value; } }
        public bool VelocityIsAdditive { get { return StateBools["VelocityIsAdditive"]; } set { StateBools["VelocityIsAdditive"] = value; } }

        public float VelocityTime { get { return StateFloats["VelocityTime"]; } set { StateFloats["VelocityTime"] = value; } }
        public float MergeInTime { get { return StateFloats["MergeInTime"]; } set { StateFloats["MergeInTime"] = value; } }
        public float MergeOutTime { get { return StateFloats["MergeOutTime"]; } set { StateFloats["MergeOutTime"] = value; } }
        /// <summary>
        /// The getter writes into one shared vector and returns it, so each read overwrites the
        /// last. The setter copies X and Y into the float table, so the caller keeps ownership of
        /// the vector it passes.
        /// </summary>
        public Vector2Class VelocityIncrease
        {
            get
            {
                velocityIncrease.SetValue(StateFloats["VelocityIncreaseX"], StateFloats["VelocityIncreaseY"]);
                return velocityIncrease;
            }
            set
            {
                StateFloats["VelocityIncreaseX"] = value.X;
                StateFloats["VelocityIncreaseY"] = value.Y;
            }
        }
        public float AnalogueResponseSpeed { get { return StateFloats["AnalogueResponseSpeed"]; } set { StateFloats["AnalogueResponseSpeed"] = value; } }
        public float EndOffset { get { return StateFloats["EndOffset"]; } set { StateFloats["EndOffset"] = value; } }

        List<ForegroundAnimationTimeDelegateF> SingleAnimationEvents = new List<ForegroundAnimationTimeDelegateF>();
        List<float> SingleAnimationTimes = new List<float>();

        Vector2Class velocityIncrease = new Vector2Class();
        Vector3Class vel = Vector3Class.Create();
        Vector3Class tempV = Vector3Class.Create();

        public SingleAnimationState(GameInstance GameInstance, GameCharacter Character) : base(GameInstance, Character) { InitEvents(); }

        /// <summary>
        /// Order matters: index 0 is the finish callback and index 1 the velocity callback, and
        /// OnStateEnter rewrites the velocity time by position.
        /// </summary>
        void InitEvents()
        {
            SingleAnimationEvents.Add(OnSingleAnimationFinished);
            // In the plain constructor EndOffset is still 0 from SetInitialValues, so only a
            // loaded state can use the negated offset; otherwise float.MaxValue is used.
            if (EndOffset > 0)
            {
                SingleAnimationTimes.Add(-EndOffset);
            }
            else
            {
                SingleAnimationTimes.Add(float.MaxValue);
            }
            SingleAnimationEvents.Add(OnVelocityTime);
            SingleAnimationTimes.Add(VelocityTime);
        }
        protected override void SetInitialValues()
        {
            base.SetInitialValues();
            SingleAnimation = AnimationInfo.Empty;
            VelocityTime = 0;
            Vector2Class v = ThreadSafeResourceQueue.Instance.GetVector2();
            v.SetValue(0, 0);
            // The setter copies the zeros, which is why the pooled vector can be released right
            // after.
            VelocityIncrease = v;
            ThreadSafeResourceQueue.Instance.Release(v);
            MergeInTime = 0;
            MergeOutTime = 0;
            AnalogueResponseSpeed = 0;
            EndOffset = 0;

            VelocityIsAdditive = true;
        }

        public override StateTypes StateType { get { return StateTypes.SingleAnimation; } }

        public override void OnStateEnter(Vector2Class AnalogStick)
        {
            base.OnStateEnter(AnalogStick);
            finished = false;
            // Refreshes the velocity time, which may have changed since construction.
            SingleAnimationTimes[1] = VelocityTime;
            SingleAnimation.LoadAsForeground(Character.CharacterNode, MergeInTime, MergeOutTime, SingleAnimationEvents, SingleAnimationTimes);
        }

        public override void Animate(float SecondsElapsed, Vector2Class AnalogStick)
        {
            base.Animate(SecondsElapsed, AnalogStick);
            // With a zero response speed the stick does not steer at all.
            if (AnalogueResponseSpeed == 0) return;

            // Horizontal speed follows the stick along the body's XZ constraint while the current
            // vertical speed is kept. For example, stick X -0.5, speed 4 and constraint (1, 0, 0)
            // give (-2, vy, 0), and the facing becomes (-1, 0, 0).
            vel.SetValue(
                AnalogStick.X * AnalogueResponseSpeed * ((GameObjects.Entity.PhysicsEntity.GamePhysicsEntity)Character.CharacterNode).PhysicsBody.XZConstraint.X,
                ((GameObjects.Entity.PhysicsEntity.GamePhysicsEntity)Character.CharacterNode).PhysicsBody.Velocity.Y,
                AnalogStick.X * AnalogueResponseSpeed * ((GameObjects.Entity.PhysicsEntity.GamePhysicsEntity)Character.CharacterNode).PhysicsBody.XZConstraint.Z);
            Character.SetGoalVelocityXZ(AnalogStick.X * AnalogueResponseSpeed);

            // The dead zone avoids normalizing a zero vector and keeps the facing while the stick
            // is centred.
            if (Math.Abs(AnalogStick.X) > 0.0001f)
            {
                vel.Y = 0;
                vel.Normalize();
                ((GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.GameBody)Character.CharacterNode).SetFacingDirection_AniThread(vel);
            }
        }
        #region Save/Load
        public SingleAnimationState(GameInstance GameInstance, GameCharacter Character, BinaryReader breader) : base(GameInstance, Character, breader) { InitEvents(); }
        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
        }
        #endregion
        #region Events

        protected void OnVelocityTime()
        {
            vel.SetValue(((GameObjects.Entity.PhysicsEntity.GamePhysicsEntity)Character.CharacterNode).PhysicsBody.Velocity);
            ((GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.GameBody)Character.CharacterNode).GetFacingDirection(tempV);
            // VelocityIncrease.X scales the horizontal facing and VelocityIncrease.Y is vertical.
            // For example, increase (3, 5), facing (0, 0, 1) and velocity (1, 2, 0) give (1, 7, 3)
            // when additive and (0, 5, 3) otherwise.
            if (VelocityIsAdditive)
            {
                vel.X += VelocityIncrease.X * tempV.X;
                vel.Z += VelocityIncrease.X * tempV.Z;
                vel.Y += VelocityIncrease.Y;
            }
            else
            {
                vel.X =VelocityIncrease.X * tempV.X;
                vel.Z =VelocityIncrease.X * tempV.Z;
                vel.Y =VelocityIncrease.Y;
            }
            Character.SetVelocityImpulse(vel);
        }

        protected void OnSingleAnimationFinished()
        {
            finished = true;
        }

        #endregion
        public override bool StateFinished
        {
            get
            {
                return finished;
            }
        }

    }
}
