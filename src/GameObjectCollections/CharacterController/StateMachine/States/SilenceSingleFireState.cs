/*
 * A single-animation state that also fires the character's current gun at a set moment of the
 * animation. On entry it loads the animation with its own event list, which adds a fire callback
 * at FireTime to the finish and velocity callbacks. It also picks the fire direction from the
 * StraightFire, UpFire and ReverseFire flags, the facing direction and the analog stick. Firing
 * happens only when the character is a SilenceController.
 */
using System.Collections.Generic;
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
using Base3DWrappers;
using Utilities;
using System.IO;
using GameObjectCollections.CharacterController.Silence;

namespace GameObjectCollections.CharacterController.StateMachine.States
{
    public class SilenceSingleFireState : SingleAnimationState
    {
        /// <summary>
        /// Parallel lists: callback i runs at time SSFTimes[i]. Index 0 is the finish, index 1 the
        /// velocity impulse, and index 2 the shot.
        /// </summary>
        List<ForegroundAnimationTimeDelegateF> SSFEvents = new List<ForegroundAnimationTimeDelegateF>();
        List<float> SSFTimes = new List<float>();

        public bool StraightFire { get { return StateBools["StraightFire"]; } set { StateBools["StraightFire"] = value; } }
        public bool UpFire { get { return StateBools["UpFire"]; } set { StateBools["UpFire"] = value; } }
        public bool ReverseFire { get { return StateBools["ReverseFire"]; } set { StateBools["ReverseFire"] = value; } }
        public float FireTime { get { return StateFloats["FireTime"]; } set { StateFloats["FireTime"] = value; } }

        protected Vector3Class FireDirection = Vector3Class.Create();
        public SilenceSingleFireState(GameInstance GameInstance, GameCharacter Character) : base(GameInstance, Character) { InitEvents(); }
        void InitEvents()
        {
            SSFEvents.Add(OnSingleAnimationFinished);
            SSFTimes.Add(float.MaxValue);
            SSFEvents.Add(OnVelocityTime);
            SSFTimes.Add(VelocityTime);
            SSFEvents.Add(Fire);
            // FireTime is copied here at construction, after any loading has set it; unlike the
            // velocity slot, it is not refreshed on entry.
            SSFTimes.Add(FireTime);
        }
        protected override void SetInitialValues()
        {
            base.SetInitialValues();
            FireTime = 0;
            StraightFire = false;
            ReverseFire = false;
            UpFire = false;
        }
        public override void OnStateEnter(Vector2Class AnalogStick)
        {
            // The base entry already loads the animation with its own event list, before this
            // method loads it again with the fire event.
            base.OnStateEnter(AnalogStick);
            finished = false;
            SSFTimes[1] = VelocityTime;
            SingleAnimation.LoadAsForeground(Character.CharacterNode, MergeInTime, MergeOutTime, SSFEvents, SSFTimes);

            // StraightFire takes precedence over UpFire, and the stick angle is used only when
            // neither is set.
            if (StraightFire)
            {
                ((GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.GameBody)Character.CharacterNode).GetFacingDirection(FireDirection);
            }
            else if (UpFire)
            {
                FireDirection.SetValue(0, 1, 0);
            }
            else
            {
                // Builds the direction by rotating the unit X axis about Z by the stick angle and
                // about Y by the facing's horizontal angle, each offset by PI, using the animate
                // thread's shared temporaries.
                float xzAngle = FloatMath.PI + Rotation.Angle(AnalogStick);
                float horAngle = FloatMath.PI + Rotation.Horizantal_Rotation(((GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.GameBody)Character.CharacterNode).FacingDirection);
                GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_RotationZ(xzAngle);
                GlobalTempValues.AnimateThread.TempMatrix_2.SetAs_RotationY(horAngle);
                GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_Multiply(GlobalTempValues.AnimateThread.TempMatrix_1, GlobalTempValues.AnimateThread.TempMatrix_2);
                GlobalTempValues.AnimateThread.TempVector3_1.SetValue(1, 0, 0);
                FireDirection.SetAs_TransformNormal(GlobalTempValues.AnimateThread.TempVector3_1, GlobalTempValues.AnimateThread.TempMatrix_1);
            }
            // Applies after any of the three cases; for example, UpFire with ReverseFire gives (0,
            // -1, 0).
            if (ReverseFire)
                FireDirection.Negate();
        }

        public override StateTypes StateType { get { return StateTypes.SilenceSingleFire; } }
        #region Save/Load
        public SilenceSingleFireState(GameInstance GameInstance, GameCharacter Character, BinaryReader breader) : base(GameInstance, Character, breader) { InitEvents(); }
        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
        }
        #endregion
        protected virtual void Fire()
        {
            // Passes the aimed direction, the physics body's XZ constraint tangent and the
            // character position; other character types never fire.
            if (Character is SilenceController)
                ((SilenceController)Character).CurrentGun.Fire(FireDirection, ((GameObjects.Entity.PhysicsEntity.GamePhysicsEntity)Character.CharacterNode).PhysicsBody.XZConstraintTangent, ((GameObjects.Entity.GameObject)Character.CharacterNode).Position);
            else return;
        }
    }
}
