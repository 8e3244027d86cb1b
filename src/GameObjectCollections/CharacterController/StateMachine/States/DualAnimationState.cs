/*
 * A character state that plays a one-shot foreground animation over a looping background animation
 * and counts as finished once the foreground animation reports its end. At a configurable time
 * into that animation it gives the character a velocity impulse along its facing direction. All
 * settings are kept in the base class's keyed StateFloats, StateBools and StateAnimations tables
 * through thin properties, and SetInitialValues fills their defaults. OnStateEnter loads both
 * animations and hands over two parallel lists, so the foreground animation can call back
 * OnSingleAnimationFinished and OnVelocityTime. Both constructors call InitEvents, so slot 1 of
 * DATimes exists before OnStateEnter overwrites it.
 */
using System;
using System.Collections.Generic;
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
 public  class DualAnimationState:CharacterState
    {
        public DualAnimationState(GameInstance GameInstance, GameCharacter Character):
            base(GameInstance, Character)
        {
            InitEvents();
        }


        /// <summary>
        /// Builds the parallel callback tables: DAEvents[i] is paired with DATimes[i]. The finish
        /// handler sits at index 0 with float.MaxValue. The velocity handler sits at index 1, and
        /// OnStateEnter refreshes its time because VelocityTime can change after construction.
        /// </summary>
        private void InitEvents()
        {
            DAEvents.Add(OnSingleAnimationFinished);
            DATimes.Add(float.MaxValue);

            DAEvents.Add(OnVelocityTime);
            DATimes.Add(VelocityTime);
        }

        /// <summary>
        /// The order of entries matters: OnStateEnter writes to index 1 by position.
        /// </summary>
        List<ForegroundAnimationTimeDelegateF> DAEvents=new List<ForegroundAnimationTimeDelegateF>();
        List<float> DATimes = new List<float>();

        

        /// <summary>
        /// A single cached instance is returned by the VelocityIncrease getter and overwritten on
        /// every get, so a caller holding it sees later reads change it.
        /// </summary>
        Vector2Class velocityIncrease = new Vector2Class();
        protected override void SetInitialValues()
        {
            base.SetInitialValues();
            SingleAnimation = AnimationInfo.Empty;
            LoopAnimation = AnimationInfo.Empty;
            VelocityTime = 0;
            // The pooled vector only carries zero through the setter, which copies X and Y into
            // floats, so releasing it straight away leaves nothing pointing at it.
            Vector2Class initialIncrease = ThreadSafeResourceQueue.Instance.GetVector2();
                initialIncrease.SetValue(0,0);
                VelocityIncrease = initialIncrease;
                ThreadSafeResourceQueue.Instance.Release(initialIncrease);
            MergeInTime = 0;
            MergeOutTime = 0;
            AnalogueResponseSpeed = 0;
            VelocityIsAdditive = true;
            ExtraYForce = 0;
        }




        public AnimationInfo SingleAnimation
        {
            get { return StateAnimations["SingleAnimation"]; }
            set { StateAnimations["SingleAnimation"] = value; }
        }

        public AnimationInfo LoopAnimation
        {
            get { return StateAnimations["LoopAnimation"]; }
            set { StateAnimations["LoopAnimation"] = value; }
        }



        public bool VelocityIsAdditive
        {
            get { return StateBools["VelocityIsAdditive"]; }
            set { StateBools["VelocityIsAdditive"] = value; }
        }

        public float VelocityTime
        {
            get { return StateFloats["VelocityTime"]; }
            set { StateFloats["VelocityTime"] = value; }
        }

        public float MergeInTime
        {
            get { return StateFloats["MergeInTime"]; }
            set { StateFloats["MergeInTime"] = value; }
        }

        public float MergeOutTime
        {
            get { return StateFloats["MergeOutTime"]; }
            set { StateFloats["MergeOutTime"] = value; }
        }

        public float ExtraYForce
        {
            get { return StateFloats["ExtraYForce"]; }
            set { StateFloats["ExtraYForce"] = value; }
        }

        /// <summary>
        /// Stored as two floats, VelocityIncreaseX and VelocityIncreaseY. X is a horizontal
        /// magnitude applied along the facing direction, and Y is added vertically.
        /// </summary>
        public Vector2Class VelocityIncrease
        {
            get
            {
                velocityIncrease.SetValue(StateFloats["VelocityIncreaseX"],
                                          StateFloats["VelocityIncreaseY"]);
                return velocityIncrease;
            }
            set
            {
                StateFloats["VelocityIncreaseX"] = value.X;
                StateFloats["VelocityIncreaseY"] = value.Y;
            }
        }

        public float AnalogueResponseSpeed
        {
            get { return StateFloats["AnalogueResponseSpeed"]; }
            set { StateFloats["AnalogueResponseSpeed"] = value; }
        }




        public override StateTypes StateType
        {
            get { return StateTypes.DualAnimaion; }
        }


        public override void OnStateEnter(Vector2Class AnalogStick)
        {
            base.OnStateEnter(AnalogStick);
            finished = false;
            // Re-reads VelocityTime on every entry so edits made after construction reach the
            // velocity event.
            DATimes[1] = VelocityTime;
            SingleAnimation.LoadAsForeground(Character.CharacterNode, MergeInTime, MergeOutTime, DAEvents, DATimes);
            LoopAnimation.LoadAsBackground(Character.CharacterNode, MergeInTime, false);
        }

        public override void Animate(float SecondsElapsed, Vector2Class AnalogStick)
        {
            base.Animate(SecondsElapsed, AnalogStick);
            // A zero response speed turns off stick steering, and because this return comes first
            // it also skips the ExtraYForce step below.
            if (AnalogueResponseSpeed == 0) return;
            // Maps stick X onto the body's XZ constraint axis. Example: stick X -0.5, speed 4,
            // constraint (1,0,0) gives vel (-2, vy, 0), goal velocity -2 and facing (-1,0,0).
            vel.SetValue(AnalogStick.X * AnalogueResponseSpeed*Character.CharacterNode.PhysicsBody.XZConstraint.X,
                         Character.CharacterNode.PhysicsBody.Velocity.Y,
                         AnalogStick.X * AnalogueResponseSpeed*Character.CharacterNode.PhysicsBody.XZConstraint.Z);
            Character.SetGoalVelocityXZ(AnalogStick.X * AnalogueResponseSpeed);


            // A dead zone keeps the current facing when the stick is centred and avoids
            // normalizing a zero vector.
            if (Math.Abs(AnalogStick.X) > 0.0001f)
            {
                vel.Y = 0;
                vel.Normalize();
                Character.CharacterNode.SetFacingDirection_AniThread(vel);
            }

            if (ExtraYForce != 0)
            {
                // The force is multiplied by mass, so the resulting acceleration equals
                // ExtraYForce whatever the body's mass.
                tempV.SetValue(0, ExtraYForce*Character.CharacterNode.PhysicsBody.Mass, 0);
                Character.CharacterNode.PhysicsBody.AddForce(tempV);
            }

        }



        /// <summary>
        /// Constructor for loading from a stream. Write only delegates to the base, so everything
        /// persisted lives in the base tables.
        /// </summary>
        public DualAnimationState(GameInstance GameInstance, GameCharacter Character, BinaryReader breader):
            base(GameInstance, Character,breader)
        {
            InitEvents();
        }
        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
        }


        Vector3Class vel = Vector3Class.Create();
        Vector3Class tempV = Vector3Class.Create();
        /// <summary>
        /// Adds to or replaces the body velocity using the facing direction. Example: velocity
        /// (3,1,0), facing (1,0,0), increase (2,5) gives (5,6,0) when additive and (2,5,0) when
        /// not. Shares vel and tempV with Animate.
        /// </summary>
        protected virtual void OnVelocityTime()
        {
            vel.SetValue(Character.CharacterNode.PhysicsBody.Velocity);
            Character.CharacterNode.GetFacingDirection(tempV);
            if (VelocityIsAdditive)
            {
                vel.X += VelocityIncrease.X * tempV.X;
                vel.Z += VelocityIncrease.X * tempV.Z;
                vel.Y += VelocityIncrease.Y;
            }
            else
            {
                vel.X = VelocityIncrease.X * tempV.X;
                vel.Z = VelocityIncrease.X * tempV.Z;
                vel.Y = VelocityIncrease.Y;
            }
            Character.SetVelocityImpulse(vel);
        }

        bool finished;
        /// <summary>
        /// Registered as the index-0 foreground event. Its flag is cleared again in OnStateEnter.
        /// </summary>
        private void OnSingleAnimationFinished()
        {
            finished = true;
        }



        /// <summary>
        /// True only after the foreground animation has raised its finish event during the current
        /// entry.
        /// </summary>
        public override bool StateFinished
        {
            get { return finished; }
        }

    }
}
