/*
 * Analog walk state that lets a Silence character fire single shots while moving, aiming through
 * extra bone rotations. Each Animate copies the stick and, when StopOnFire is set, skips walking
 * while a shot's animation runs. It then mirrors the stick's X, updates bone aiming from the tilt
 * and rebuilds FireDirection from the stick and the facing direction. An attack press plays the
 * fire animation in the foreground and fires. CanFire stays false until that animation's finish
 * callback sets it again, which gates both the next shot and, with StopOnFire, walking. Leaving
 * the state resets bone aiming to zero.
 */
using System;
using System.IO;
using Base3DWrappers;
using GameObjects;

using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;

using GameObjectCollections.CharacterController;
using GameObjectCollections.CharacterController.Silence;
using Utilities;

namespace GameObjectCollections.CharacterController.StateMachine.States
{
    public class SilenceSmoothWalkState : AnalogWalkState
    {
        #region members

        /// <summary>
        /// Built once in each constructor and handed to the fire animation, so its finish calls
        /// OnFireAniFinish without a new delegate per shot.
        /// </summary>
        ForegroundAnimationTimeDelegateF OnFireAniFinishDel;


        /// <summary>
        /// Cleared when a shot starts and set again by OnFireAniFinish, giving one shot per fire
        /// animation.
        /// </summary>
        bool CanFire;
        /// <summary>
        /// Set and cleared by the lock-on press and release events.
        /// </summary>
        bool LockOnButtonDown;
        #endregion

        public SilenceSmoothWalkState(GameInstance GameInstance, GameCharacter Character)
            : base(GameInstance, Character)
        {
            this.OnFireAniFinishDel = new ForegroundAnimationTimeDelegateF(this.OnFireAniFinish);
        }

        protected override void SetInitialValues()
        {
            base.SetInitialValues();

            this.FireAnimation = AnimationInfo.Empty;

            this.StopOnFire = false;
            this.LockOnTargetting = false;

            // The extra bone rotations are initialized here so UpdateBonedAiming has them to write
            // into.
            this.Character.CharacterNode.InitExtraBoneRotations();
        }

        public bool LockOnTargetting
        {
            get { return this.StateBools["LockOnTargetting"]; }
            set { this.StateBools["LockOnTargetting"] = value; }
        }


        public bool StopOnFire
        {
            get { return this.StateBools["StopOnFire"]; }
            set { this.StateBools["StopOnFire"] = value; }
        }

        public AnimationInfo FireAnimation
        {
            get { return this.StateAnimations["FireAnimation"]; }
            set { this.StateAnimations["FireAnimation"] = value; }
        }



        /// <summary>
        /// Reused every frame; it holds a copy of the stick whose X is changed in place, so the
        /// caller's vector is left as it was.
        /// </summary>
        Vector2Class AnalogStick = new Vector2Class();

        /// <summary>
        /// Rebuilt in every Animate and read by Fire, so a shot uses the direction from the latest
        /// frame.
        /// </summary>
        Vector3Class FireDirection = Vector3Class.Create();
        public override void Animate(float SecondsElapsed, Vector2Class AnalogStickIn)
        {
            this.AnalogStick.SetValue(AnalogStickIn);
            // With StopOnFire set, walking is skipped while a shot's animation plays (CanFire
            // false); otherwise the character keeps walking while firing.
            if (!this.StopOnFire || this.CanFire)
                base.Animate(SecondsElapsed, AnalogStickIn);

            // Taking the absolute X makes left and right tilts give the same angle.
            this.AnalogStick.X = Math.Abs(this.AnalogStick.X);
            float TiltAngle = Rotation.Angle(this.AnalogStick);
            // Angles above π are shifted down by 2π before bone aiming; for example 3π/2 becomes
            // -π/2.
            if (TiltAngle > FloatMath.PI)
                TiltAngle -= 2.0f * FloatMath.PI;

            SilenceSmoothStillFireState.UpdateBonedAiming(this.Character, TiltAngle);

            // A Z rotation from the stick angle and a Y rotation from the facing angle, each
            // offset by π, are combined in the animate thread's scratch matrices and applied to
            // the unit X axis to give FireDirection.
            float AimAngle = FloatMath.PI + Rotation.Angle(this.AnalogStick);
            float FacingAngle = FloatMath.PI + Rotation.Horizantal_Rotation(this.Character.CharacterNode.FacingDirection);

            GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_RotationZ(AimAngle);
            GlobalTempValues.AnimateThread.TempMatrix_2.SetAs_RotationY(FacingAngle);
            GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_Multiply(GlobalTempValues.AnimateThread.TempMatrix_1, GlobalTempValues.AnimateThread.TempMatrix_2);

            GlobalTempValues.AnimateThread.TempVector3_1.SetValue(1, 0, 0);
            FireDirection.SetAs_TransformNormal(GlobalTempValues.AnimateThread.TempVector3_1, GlobalTempValues.AnimateThread.TempMatrix_1);
        }

        public override void OnStateEnter(Vector2Class AnalogStick)
        {
            base.OnStateEnter(AnalogStick);

            // Entering the state re-enables firing, so a shot cut short by leaving the state does
            // not block fire on return.
            this.CanFire = true;
            this.LockOnButtonDown = false;
        }

        public override void OnStateExit()
        {
            base.OnStateExit();

            // A tilt of zero returns the aiming bones to neutral so the next state does not
            // inherit the aim.
            SilenceSmoothStillFireState.UpdateBonedAiming(this.Character, 0);
        }

        public override StateTypes StateType
        {
            get { return StateTypes.SilenceSmoothWalk; }
        }

        public SilenceSmoothWalkState(GameInstance GameInstance, GameCharacter Character, BinaryReader breader)
            : base(GameInstance, Character, breader)
        {
            this.OnFireAniFinishDel = new ForegroundAnimationTimeDelegateF(this.OnFireAniFinish);
        }

        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
        }

        internal override void HandleEvent(TransitionEventTypes TET)
        {
            base.HandleEvent(TET);

            switch (TET)
            {
                case TransitionEventTypes.LockOnButtonPress:
                    this.LockOnButtonDown = true;
                    break;

                case TransitionEventTypes.LockOnButtonRelease:
                    this.LockOnButtonDown = false;
                    break;

                // Presses while a shot's animation is still running are ignored, not queued.
                case TransitionEventTypes.AttackButtonPress:
                    if (this.CanFire)
                    {
                        // OnFireAniFinishDel is the callback that sets CanFire again, using
                        // float.MaxValue as its event time, the same value the grenade state pairs
                        // with its finish handler.
                        this.FireAnimation.LoadAsForeground(this.Character.CharacterNode, 0, 0, this.OnFireAniFinishDel, float.MaxValue);
                        this.Fire();
                        this.CanFire = false;
                    }
                    break;
            }
        }

        public override bool TransitionEnabled
        {
            get
            {
                return base.TransitionEnabled;
            }
        }

        void OnFireAniFinish()
        {
            this.CanFire = true;
        }

        void Fire()
        {
            // With StopOnFire set, the character stops dead at the moment of the shot.
            if (this.StopOnFire)
                this.Character.SetVelocityZero();

            if (!(this.Character is GameObjectCollections.CharacterController.Silence.SilenceController))
                return;

            SilenceController SilenceController = (SilenceController)this.Character;
            SilenceController.CurrentGun.Fire(this.FireDirection, this.Character.CharacterNode.PhysicsBody.XZConstraintTangent, this.Character.CharacterNode.Position);
        }
    }
}
