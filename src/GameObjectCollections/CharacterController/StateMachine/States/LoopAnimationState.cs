/*
 * A character state that loops one background animation, gives an additive velocity impulse along
 * the facing direction when entered, and lets the analog stick steer and turn the character.
 * Settings are kept in the base class's keyed tables through properties, with defaults in
 * SetInitialValues. It does not override StateFinished, and it registers no animation events.
 */
using System;
using System.IO;
using Base3DWrappers;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
using Utilities;

namespace GameObjectCollections.CharacterController.StateMachine.States
{
   public class LoopAnimationState:CharacterState
    {
        public LoopAnimationState(GameInstance GameInstance, GameCharacter Character):
            base(GameInstance, Character)
        {
        }

        /// <summary>
        /// A cached instance refreshed and returned by every InitialVelocityIncrease get.
        /// </summary>
        Vector2Class initialVelocityIncrease = new Vector2Class();
        Vector3Class vel = Vector3Class.Create();
        protected override void SetInitialValues()
        {
            base.SetInitialValues();
            LoopAnimation = AnimationInfo.Empty;
            MergeTime = 0;
            // The pooled vector only routes zero through the setter, which copies its components,
            // so it is released straight away.
            Vector2Class initialIncrease = ThreadSafeResourceQueue.Instance.GetVector2();
                initialIncrease.SetValue(0,0);
                InitialVelocityIncrease = initialIncrease;
                ThreadSafeResourceQueue.Instance.Release(initialIncrease);
            AnalogueResponseSpeed = 0;
        }

        public float AnalogueResponseSpeed
        {
            get { return StateFloats["AnalogueResponseSpeed"]; }
            set { StateFloats["AnalogueResponseSpeed"] = value; }
        }




        public AnimationInfo LoopAnimation
        {
            get { return StateAnimations["LoopAnimation"]; }
            set { StateAnimations["LoopAnimation"] = value; }
        }

        public float MergeTime
        {
            get { return StateFloats["MergeTime"]; }
            set { StateFloats["MergeTime"] = value; }
        }

        /// <summary>
        /// Stored as two floats. X is applied along the horizontal facing direction and Y
        /// vertically.
        /// </summary>
        public Vector2Class InitialVelocityIncrease
        {
            get
            {
                initialVelocityIncrease.SetValue(StateFloats["InitialVelocityIncreaseX"],
                                                 StateFloats["InitialVelocityIncreaseY"]);
                return initialVelocityIncrease;
            }
            set
            {
                StateFloats["InitialVelocityIncreaseX"] = value.X;
                StateFloats["InitialVelocityIncreaseY"] = value.Y;
            }
        }






        public override StateTypes StateType
        {
            get { return StateTypes.LoopAnimaion; }
        }

        public override void OnStateEnter(Vector2Class AnalogStick)
        {
            base.OnStateEnter(AnalogStick);
            // Passes true as the last argument, where DualAnimationState passes false for its
            // background loop.
            LoopAnimation.LoadAsBackground(Character.CharacterNode, MergeTime,true);
            vel.SetValue(Character.CharacterNode.PhysicsBody.Velocity);
            // The entry impulse is always additive. Example: velocity (1,0,0), facing (0,0,1),
            // increase (3,2) gives (1,2,3).
            vel.X += InitialVelocityIncrease.X * Character.CharacterNode.FacingDirection.X;
            vel.Z += InitialVelocityIncrease.X * Character.CharacterNode.FacingDirection.Z;
            vel.Y += InitialVelocityIncrease.Y;
            Character.SetVelocityImpulse(vel);

        }

        public override void Animate(float SecondsElapsed, Vector2Class AnalogStick)
        {
            base.Animate(SecondsElapsed, AnalogStick);
            // A zero response speed turns off stick steering entirely.
            if (AnalogueResponseSpeed == 0) return;
            // Stick X drives movement along the body's XZ constraint axis. Y is carried over but
            // cleared before normalizing.
            vel.SetValue(AnalogStick.X * AnalogueResponseSpeed*Character.CharacterNode.PhysicsBody.XZConstraint.X,
                         Character.CharacterNode.PhysicsBody.Velocity.Y,
                         AnalogStick.X * AnalogueResponseSpeed * Character.CharacterNode.PhysicsBody.XZConstraint.Z);
            Character.SetGoalVelocityXZ(AnalogStick.X * AnalogueResponseSpeed);


            // A dead zone stops a centred stick from resetting the facing through a zero-length
            // normalize.
            if (Math.Abs(AnalogStick.X) > 0.0001f)
            {
                vel.Y = 0;
                vel.Normalize();
                Character.CharacterNode.SetFacingDirection_AniThread(vel);
            }
        }




        /// <summary>
        /// Constructor for loading from a stream. Write adds nothing beyond the base, so all
        /// settings persist through the base tables.
        /// </summary>
        public LoopAnimationState(GameInstance GameInstance, GameCharacter Character, BinaryReader breader):
            base(GameInstance, Character,breader)
        {
        }
        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
        }
    }
}
