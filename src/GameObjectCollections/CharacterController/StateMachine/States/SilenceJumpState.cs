/*
 * A jump state for SilenceController characters, built on the dual-animation behaviour. It adds
 * gun firing with an optional cooldown, a charged bomb throw, a velocity boost held while the jump
 * button stays down, and optional stick-driven gun aiming. Button input arrives through
 * HandleEvent, and timed effects come either from GameInstance.EventTimer callbacks or from
 * per-frame checks in Animate. The CanFire flag is shared by the fire cooldown and the bomb
 * charge, so pressing the grenade button blocks firing until the bomb is thrown. Fire and Bomb do
 * nothing unless the character is a SilenceController.
 */
using System;
using System.IO;
using GameObjectCollections.CharacterController.Silence;
using Base3DWrappers;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
using static GameObjects.EventTimer;
using Utilities;

namespace GameObjectCollections.CharacterController.StateMachine.States
{
   public class SilenceJumpState:DualAnimationState
    {
        
   


        public SilenceJumpState(GameInstance GameInstance, GameCharacter Character):
            base(GameInstance, Character)
        {
            // The delegates are created once so each timer registration reuses the same instance.
            // The stream constructor repeats this.
            OnFireAbleDel = OnFireAble;
            InputEndDel = OnInputEnd;
        }


        protected override void SetInitialValues()
        {
            base.SetInitialValues();
            FireDelay = 0;
            JumpInputFinishTime = 0;
            UseGunPosition = false;
        }

        public float JumpInputFinishTime
        {
            get { return StateFloats["JumpInputFinishTime"]; }
            set { StateFloats["JumpInputFinishTime"] = value; }
        }

        public float FireDelay
        {
            get { return StateFloats["FireDelay"]; }
            set { StateFloats["FireDelay"] = value; }
        }

        public bool UseGunPosition
        {
            get { return StateBools["UseGunPosition"]; }
            set { StateBools["UseGunPosition"] = value; }
        }

        EventTimerElapsedDelegateF OnFireAbleDel;
        EventTimerElapsedDelegateF InputEndDel;
        /// <summary>
        /// CanFire is a gate shared by the fire cooldown and the grenade charge.
        /// </summary>
        private bool CanFire;
        private float ThrowTimer;
        private bool ThrowButtonDown;
        private bool JumpButtonDown;

        /// <summary>
        /// Animate copies the latest stick here because HandleEvent receives no stick value while
        /// Fire needs one.
        /// </summary>
        private Vector2Class LastAnalogStick = new Vector2Class(0, 0);
        private Vector3Class direction = Vector3Class.Create();
        private Vector3Class pos = Vector3Class.Create();

        internal override void HandleEvent(TransitionEventTypes TET)
        {
            base.HandleEvent(TET);
            switch (TET)
            {
                case TransitionEventTypes.AttackButtonPress:
                    if (!CanFire) return;
                    Fire();
                    // A FireDelay of zero or less leaves CanFire set, so every press fires.
                    if (FireDelay>0)
                    {
                        CanFire = false;
                        GameInstance.EventTimer.AddEvent(OnFireAbleDel,FireDelay);
                    }
                    break;

                case TransitionEventTypes.GrenadeButtonPress:
                    // Charging cannot start during a fire cooldown or while another charge is
                    // running.
                    if (!CanFire) return;
                    CanFire = false;
                    ThrowButtonDown = true;
                    ThrowTimer = 0;
                    break;

                case TransitionEventTypes.GrenadeButtonRelease:
                    // Only a charge that was actually started throws on release, so a stray
                    // release does nothing.
                    if(ThrowButtonDown)
                    {
                        Bomb();
                        CanFire = true;
                        ThrowButtonDown = false;
                    }
                    break;

                case TransitionEventTypes.JumpButtonRelease:
                    // Releasing jump ends the held velocity boost early.
                    JumpButtonDown = false;
                    break;

            }
        }

        private void OnFireAble()
        {
            CanFire = true;
        }

        public override void OnStateEnter(Vector2Class AnalogStick)
        {
            base.OnStateEnter(AnalogStick);
            CanFire = true;
            JumpButtonDown = false;
        }

        public override void Animate(float SecondsElapsed, Vector2Class AnalogStick)
        {
            base.Animate(SecondsElapsed, AnalogStick);
            LastAnalogStick.SetValue(AnalogStick);

            // Once the velocity event sets JumpButtonDown, the impulse is re-applied every frame
            // until the button is released or a scheduled OnInputEnd clears the flag.
            if (JumpButtonDown)
            {
                OnVelocityTime();
            }
            
            if(UseGunPosition)
            {
                SetRotations(AnalogStick);
            }


            if(ThrowButtonDown)
            {
                ThrowTimer += SecondsElapsed;
                // Auto-throws at full force once the charge passes MaxThrowTime.
                if(ThrowTimer>MaxThrowTime)
                {
                    CanFire = true;
                    Bomb();
                    ThrowButtonDown = false;
                }
            }
        }


        /// <summary>
        /// Each call with a positive JumpInputFinishTime sets JumpButtonDown and schedules another
        /// OnInputEnd. If the time is zero, the boost applies only once.
        /// </summary>
        protected override void OnVelocityTime()
        {
            base.OnVelocityTime();
            if (JumpInputFinishTime>0)
            {
                JumpButtonDown = true;
                GameInstance.EventTimer.AddEvent(InputEndDel,JumpInputFinishTime);
            }
        }

        private void OnInputEnd()
        {
            JumpButtonDown = false;
        }

        private void Fire()
        {
            
            if (!(Character is SilenceController))
            {
                return;
            }
            
            // With a centred stick the shot follows the character's facing. Otherwise stick Y maps
            // to world Y and stick X maps to world Z.
            if (LastAnalogStick.IsEmpty())
            {
                direction.SetValue(Character.CharacterNode.FacingDirection);
            }
            else
            {
                direction.SetValue(0, LastAnalogStick.Y, LastAnalogStick.X);
            }
            direction.Normalize();

            if (UseGunPosition)
            {
                ((SilenceController) Character).CurrentGun.GetProjectilePosition(pos);
            }
            else
            {
                // The spawn offset is direction·0.5·radius plus (0, 0.5·radius, 0). Example:
                // radius 2 and direction (0,0,1) give an offset of (0,1,1) from the character
                // position.
                float f = 0.5f;
                GlobalTempValues.AnimateThread.TempVector3_1.SetAs_Multiply(direction, ref f);
                f = Character.CharacterNode.PhysicsBody.BoundingRadius;
                GlobalTempValues.AnimateThread.TempVector3_1.SetAs_Multiply(GlobalTempValues.AnimateThread.TempVector3_1, ref f);
                GlobalTempValues.AnimateThread.TempVector3_2.SetValue(0, 0.5f * Character.CharacterNode.PhysicsBody.BoundingRadius, 0);
                GlobalTempValues.AnimateThread.TempVector3_1.SetAs_Add(GlobalTempValues.AnimateThread.TempVector3_1, GlobalTempValues.AnimateThread.TempVector3_2);
                pos.SetAs_Add(Character.CharacterNode.Position, GlobalTempValues.AnimateThread.TempVector3_1);
            }

            ((SilenceController) Character).CurrentGun.Fire(pos, direction, Character.CharacterNode.PhysicsBody.XZConstraintTangent,
                                                            Character.CharacterNode.Position);




        }

        public override void OnStateExit()
        {
            // Resets boned aiming to zero before the base exit runs, so the aim pose does not
            // carry into the next state.
            SilenceSmoothStillFireState.UpdateBonedAiming(Character, 0);
            base.OnStateExit();
        }

        /// <summary>
        /// Measured in seconds, because ThrowTimer adds up SecondsElapsed.
        /// </summary>
        private static float MaxThrowTime=.2f;

        private void Bomb()
        {
            if (!(Character is SilenceController))
            {
                return;
            }
            // Charge fraction clamped to [0.01, 1]. Example: ThrowTimer 0.05 gives 0.25, an
            // instant release gives 0.01, and 0.3 gives 1.
            float ThrowForce =Math.Max(Math.Min(ThrowTimer/MaxThrowTime, 1), .01f) ;

            ((SilenceController) Character).LaunchBomb(ThrowForce);
        }


        public override StateTypes StateType
        {
            get { return StateTypes.SilenceJump; }
        }

        public SilenceJumpState(GameInstance GameInstance, GameCharacter Character, BinaryReader breader):
            base(GameInstance, Character,breader)
        {
            OnFireAbleDel = OnFireAble;
            InputEndDel = OnInputEnd;
        }
        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
        }

      

        /// <summary>
        /// Mirrors the stick to a positive X so the angle does not depend on left or right. The
        /// caller's vector is restored afterwards because it is changed in place. Angles above π
        /// are shifted down by 2π before being passed to the aiming update.
        /// </summary>
        private void SetRotations(Vector2Class AnalogStick)
        {
            float temp = AnalogStick.X;
            AnalogStick.X = Math.Abs(AnalogStick.X);
            float frontBack = Rotation.Angle(AnalogStick);
            AnalogStick.X = temp;
            if (frontBack > FloatMath.PI)
            {
                frontBack -= 2 * FloatMath.PI;
            }



             SilenceSmoothStillFireState.UpdateBonedAiming(Character, frontBack);
        }
    }
}
