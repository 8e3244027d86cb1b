/*
 * Drives a character's stand-still shooting state: each Animate call turns the analog stick into a
 * facing side, an aim angle and a world-space FireDirection, then refreshes bone aiming and the
 * idle or fire animation. HandleEvent starts a shot on an attack press. In single-shot mode, a
 * foreground animation whose finish callback (OnSingleFireDone) clears Firing ends the shot. In
 * AutoFire mode, the gun is started, updated every frame and stopped on attack release or state
 * exit. Animate and OnStateEnter must run before a shot so FacingAngle and FireDirection hold
 * current values.
 */
using System;
 
namespace GameObjectCollections
{
    namespace CharacterController.StateMachine.States
    {
        using Base3DWrappers;
        using CharacterController.Silence;
        using GameObjects;
        using GameObjects.Entity.PhysicsEntity;
        using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
        using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
        using Utilities;
 
 
        public class SilenceSmoothStillFireState : CharacterState
        {
            //bone indices
            internal const int belly = 6;
            internal const int chest = 32;
            internal const int shoulder = 38;
 
 
            //ratio = ratio of actual rotation damp
            internal const float bellydamp = 0.1f;
            internal const float chestdamp = 0.3f;
            internal const float shouldrdamp = 0.2f;
 
            /// <summary>
            /// Built once in SetInitialValues and kept, so every single shot hands the same
            /// delegate instance to LoadAsForeground.
            /// </summary>
            GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller.ForegroundAnimationTimeDelegateF OnSingleFireDoneDel;
 
 
            public SilenceSmoothStillFireState(GameInstance GameInstance, GameCharacter Character)
                : base(GameInstance, Character)
            {
                 
            }
 
            protected override void SetInitialValues()
            {
                base.SetInitialValues();
 
                // Empty placeholders; whatever later assigns real animations replaces them.
                StillAnimation = AnimationInfo.Empty;
                FireAnimation = AnimationInfo.Empty;
                OverHeatAnimation = AnimationInfo.Empty;
 
 
 
                // Must run before any UpdateBonedAiming call, which indexes ExtraBoneRotations at
                // bones 6, 32 and 38.
                Character.CharacterNode.InitExtraBoneRotations();
 
                AutoFire = false;
                LockOnTargetting = false;
 
                OnSingleFireDoneDel = new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller.ForegroundAnimationTimeDelegateF(OnSingleFireDone);
            }
 
            /// <summary>
            /// These flags and the animations below are stored by string key in the base state's
            /// StateBools and StateAnimations dictionaries rather than in fields of this class.
            /// </summary>
            public bool AutoFire
            {
                get { return StateBools["AutoFire"]; }
                set { StateBools["AutoFire"] = value; }
            }
            public bool LockOnTargetting
            {
                get { return StateBools["LockOnTargetting"]; }
                set { StateBools["LockOnTargetting"] = value; }
            }
 
            public AnimationInfo OverHeatAnimation
            {
                get { return StateAnimations["OverHeatAnimation"]; }
                set { StateAnimations["OverHeatAnimation"] = value; }
            }
            public AnimationInfo StillAnimation
            {
                get { return StateAnimations["StillAnimation"]; }
                set { StateAnimations["StillAnimation"] = value; }
            }
            public AnimationInfo FireAnimation
            {
                get { return StateAnimations["FireAnimation"]; }
                set { StateAnimations["FireAnimation"] = value; }
            }



            /// <summary>
            /// Scratch vectors reused on every Animate call rather than allocated per frame.
            /// </summary>
            Vector3Class facing = Vector3Class.Create();
            Vector2Class AnalogStick = new Vector2Class();
            Vector3Class tempV = Vector3Class.Create();
            protected Vector3Class FireDirection = Vector3Class.Create();
            protected float FacingAngle;
            protected bool Firing;
             
            public override void Animate(float SecondsElapsed, Vector2Class AnalogStickIn)
            {
                base.Animate(SecondsElapsed, AnalogStick);
                AnalogStick.SetValue(AnalogStickIn);
 

                // Only a clearly non-zero horizontal input changes the facing side; facingS is +1
                // or -1, so facing becomes XZConstraint or its negation.
                if (Math.Abs(AnalogStick.X) > 0.0001f)
                {
                    float facingS = AnalogStick.X / Math.Abs(AnalogStick.X);
                    facing.SetAs_Multiply(((GamePhysicsEntity)Character.CharacterNode).PhysicsBody.XZConstraint, ref facingS);
                    ((GameBody)Character.CharacterNode).SetFacingDirection_AniThread(facing);
                }
                // After facing is set, X is made positive so the aim angle is always measured as
                // if the character faces the positive side.
                AnalogStick.X = Math.Abs(AnalogStick.X);



                FacingAngle = Rotation.Angle(AnalogStick);
                // Wraps the angle into the range -PI to PI; for example 3PI/2 becomes -PI/2, so
                // the bone rotations bend either way around zero.
                if (FacingAngle > FloatMath.PI)
                {
                    FacingAngle -= 2f * FloatMath.PI;
                }


                // Both angles are shifted by PI before building the rotation, X from the stick and
                // RY from the current horizontal facing.
                float X = FloatMath.PI + Rotation.Angle(AnalogStick);
                ((GameBody)Character.CharacterNode).GetFacingDirection(tempV);
                float RY = FloatMath.PI + Rotation.Horizantal_Rotation(tempV);

                // These are shared animate-thread temporaries, so their contents are overwritten
                // elsewhere; only FireDirection keeps the result past this method.
                GlobalTempValues.AnimateThread.TempVector3_1.SetValue(1, 0, 0);
                GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_RotationZ(X);
                GlobalTempValues.AnimateThread.TempMatrix_2.SetAs_RotationY(RY);
                GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_Multiply(GlobalTempValues.AnimateThread.TempMatrix_1,GlobalTempValues.AnimateThread.TempMatrix_2);

                // FireDirection is the unit X axis rotated by Z(X) then Y(RY), so it follows both
                // the stick's aim angle and the character's facing.
                FireDirection.SetAs_TransformNormal(GlobalTempValues.AnimateThread.TempVector3_1, GlobalTempValues.AnimateThread.TempMatrix_1);



                // An active auto-fire gun gets the fresh direction, constraint tangent and
                // position every frame.
                if (AutoFire)
                {
                    if (Character is SilenceController)
                    {
                        ((SilenceController)Character).CurrentGun.UpdateAutoFire(FireDirection, ((GamePhysicsEntity)Character.CharacterNode).PhysicsBody.XZConstraintTangent, Character.Position);
                    }
                }


                // Called every frame so bone aiming tracks FacingAngle; the animation itself is
                // reloaded only when it changes.
                if (Firing) SetFireAnimation();
                else SetIdleAnimation();
 
            }

            AnimationInfo EmptyAnimation = AnimationInfo.Empty;
            AnimationInfo CurrentAnimation;
            public override void OnStateEnter(Vector2Class AnalogStick)
            {
                base.OnStateEnter(AnalogStick);

                // Resetting to Empty forces the next SetIdleAnimation or SetFireAnimation to load
                // its animation, even if it matches the one from a previous visit.
                CurrentAnimation = EmptyAnimation;


                // A zero-time Animate fills FacingAngle and FireDirection before any shot that the
                // button check below may start.
                Animate(0, AnalogStick);

                // A negative result means Attack is not held; if it is held on entry, idle is
                // loaded first and a press is simulated so firing starts at once.
                if (Character.DownButtonsContains((int)UserInputButtons.Attack) >= 0)
                {
                    SetIdleAnimation();
                    HandleEvent(TransitionEventTypes.AttackButtonPress);
                }
                LockOnButtonDown = false;
            }


            /// <summary>
            /// Each bone gets a Z rotation proportional to the aim angle; for FacingAngle 0.5,
            /// belly gets 0.2·0.5 = 0.1 (via shouldrdamp), chest 0.3 and shoulder -0.2.
            /// </summary>
            public static void UpdateBonedAiming(GameCharacter Character, float FacingAngle)
            {
                Character.CharacterNode.ExtraBoneRotations[belly].SetValue(0, 0, shouldrdamp * FacingAngle);
                Character.CharacterNode.ExtraBoneRotations[chest].SetValue(0, 0, 0.6f * FacingAngle);
                Character.CharacterNode.ExtraBoneRotations[shoulder].SetValue(0, 0, -0.4f * FacingAngle);
            }

            public override void OnStateExit()
            {
                base.OnStateExit();

                // Straightens the aimed bones so other states start from a neutral pose.
                UpdateBonedAiming(Character, 0);


                // Only auto fire needs explicit stopping here; a single shot's Firing is left as
                // is.
                if (AutoFire)
                {
                    if (Firing)
                    {
                        Firing = false;
                        if (Character is SilenceController) ((SilenceController)Character).CurrentGun.EndAutoFire();
                    }
                }
            }
            bool LockOnButtonDown;
            public override StateTypes StateType { get { return StateTypes.SilenceSmoothStillFire; } }
            public SilenceSmoothStillFireState(GameInstance GameInstance, GameCharacter Character, System.IO.BinaryReader breader)
                : base(GameInstance, Character, breader)
            {
 
            }

            /// <summary>
            /// Only the base state is written; Firing, FacingAngle, CurrentAnimation and
            /// LockOnButtonDown are not stored.
            /// </summary>
            public override void Write(System.IO.BinaryWriter bwriter)
            {
                base.Write(bwriter);
            }
            internal override void HandleEvent(TransitionEventTypes TET)
            {
                base.HandleEvent(TET);

                switch (TET)
                {
                    case TransitionEventTypes.LockOnButtonPress:

                        LockOnButtonDown = true;

                        break;
                    case TransitionEventTypes.LockOnButtonRelease:

                        LockOnButtonDown = false;

                        break;
                    case TransitionEventTypes.AttackButtonPress:
                        // Repeated presses while a shot is in progress are ignored; the animation
                        // is set before Fire so both use the FireDirection from the last Animate.
                        if (!Firing)
                        {
                            Firing = true;
                            SetFireAnimation();

                            Fire();
                        }
                        break;
                    case TransitionEventTypes.AttackButtonRelease:
                        // A release only matters in auto fire; a single shot ends through
                        // OnSingleFireDone instead.
                        if(AutoFire){
                            Firing = false;
                            SetIdleAnimation();

                            if (Character is SilenceController) ((SilenceController)Character).CurrentGun.EndAutoFire();
                        }
                        break;
                }





            }


            protected void SetIdleAnimation()
            {
                AnimationInfo NextAnimation = StillAnimation;

                UpdateBonedAiming(Character, FacingAngle);

                // Without this check, the per-frame call would restart the still animation every
                // frame.
                if (NextAnimation != CurrentAnimation)
                {
                    CurrentAnimation = NextAnimation;
                    NextAnimation.LoadAsBackground(Character.CharacterNode, 0, true);
                }
            }
            protected void SetFireAnimation()
            {
                AnimationInfo NextAnimation = FireAnimation;

                UpdateBonedAiming(Character, FacingAngle);
                if (AutoFire)
                {
                    // In auto fire, an overheated gun swaps the fire animation for
                    // OverHeatAnimation, and the swap back happens automatically once IsOverheated
                    // turns false.
                    if (((SilenceController)Character).CurrentGun.IsOverheated)
                        NextAnimation = OverHeatAnimation;
                }

                if (NextAnimation != CurrentAnimation)
                {
                    CurrentAnimation = NextAnimation;

                    // Auto fire loops as a background animation; a single shot plays as a
                    // foreground animation whose end calls OnSingleFireDone.
                    if (AutoFire)
                        NextAnimation.LoadAsBackground(Character.CharacterNode, 0, true);
                    else
                        NextAnimation.LoadAsForeground(Character.CharacterNode, 0, 0, OnSingleFireDoneDel, float.MaxValue);
                }
            }

            void OnSingleFireDone()
            {
                // Clearing Firing lets Animate switch to idle and re-enables transitions via
                // TransitionEnabled.
                Firing = false;

                // StillAnimation is recorded as current without being loaded, so the next
                // SetIdleAnimation sees no change and does not reload it.
                CurrentAnimation = StillAnimation;
            }
            void Fire()
            {
                if (Character is SilenceController)
                {
                    if (AutoFire)
                        ((SilenceController)Character).CurrentGun.BeginAutoFire(FireDirection, ((GamePhysicsEntity)Character.CharacterNode).PhysicsBody.XZConstraintTangent, Character.Position);
                    else
                        ((SilenceController)Character).CurrentGun.Fire(FireDirection, ((GamePhysicsEntity)Character.CharacterNode).PhysicsBody.XZConstraintTangent, Character.Position);
                }
            }
 
 

            /// <summary>
            /// During a single shot, transitions are blocked until the foreground animation
            /// finishes; in auto fire they stay open.
            /// </summary>
            public override bool TransitionEnabled { get { return base.TransitionEnabled && (AutoFire || !Firing); } }

            public override bool SmoothAnalgue { get { return true; } }
        }
    }
}
