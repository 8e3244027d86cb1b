/*
 * Handles firing backward while walking. It extends analog walking, plays a turn-in animation on
 * entry, and on a reverse attack press starts a foreground fire animation and shoots once. A
 * Firing flag ties these steps together: it is set when a shot starts and cleared by the fire
 * animation's finish callback or on state entry. While it is set, repeat presses are ignored and
 * state transitions are blocked until the animation ends. Both animations live in the inherited
 * StateAnimations table under fixed keys.
 */
using System;
using System.IO;
using Base3DWrappers;
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;

namespace GameObjectCollections.CharacterController.StateMachine.States
{
    public class
        SilenceReverseFireWalkState : AnalogWalkState
    {
        public SilenceReverseFireWalkState(GameInstance GameInstance, GameCharacter Character)
            : base(GameInstance, Character)
        {
        }

        /// <summary>
        /// Scratch vectors reused for each shot rather than allocated per call.
        /// </summary>
        Vector3Class Direction = Vector3Class.Create();
        Vector3Class tempV = Vector3Class.Create();

        protected override void SetInitialValues()
        {
            base.SetInitialValues();
            FireAnimation = AnimationInfo.Empty;
            TurnInAnimation = AnimationInfo.Empty;

            // Created once so the same delegate instance is handed to every fire animation.
            OnFiringFinishedDel = new ForegroundAnimationTimeDelegateF(OnFiringFinished);
        }

        public AnimationInfo FireAnimation
        {
            get
            {
                return StateAnimations["FireAnimation"];
            }
            set
            {
                StateAnimations["FireAnimation"] = value;
            }
        }

        public AnimationInfo TurnInAnimation
        {
            get
            {
                return StateAnimations["TurnInAnimation"];
            }
            set
            {
                StateAnimations["TurnInAnimation"] = value;
            }
        }

        public override void Animate(float SecondsElapsed, Vector2Class AnalogStick)
        {
            base.Animate(SecondsElapsed, AnalogStick);
        }

        public override void OnStateEnter(Vector2Class AnalogStick)
        {
            base.OnStateEnter(AnalogStick);
            TurnInAnimation.LoadAsForeground(Character.CharacterNode, 0, 0);
            // Resets Firing on entry so a fresh visit starts able to shoot and to transition.
            Firing = false;
        }

        public override void OnStateExit()
        {
            base.OnStateExit();
        }

        public override StateTypes StateType
        { get { return StateTypes.SilenceReverseFireWalk; } }

        public SilenceReverseFireWalkState(GameInstance GameInstance, GameCharacter Character, BinaryReader breader)
            : base(GameInstance, Character, breader)
        {
        }

        public override void Write(System.IO.BinaryWriter bwriter)
        {
            base.Write(bwriter);
        }

        internal override void HandleEvent(TransitionEventTypes TET)
        {
            base.HandleEvent(TET);
            switch (TET)
            {
                case TransitionEventTypes.ReverseAttackButtonPress:
                    // Presses during an active shot are ignored until OnFiringFinished clears the
                    // flag.
                    if (!Firing)
                    {
                        Firing = true;
                        FireAnimation.LoadAsForeground(Character.CharacterNode, 0, 0, OnFiringFinishedDel, float.MaxValue);
                        Fire();
                    }
                    break;
                default:
                    break;
            }
        }

        bool Firing;
        ForegroundAnimationTimeDelegateF OnFiringFinishedDel;


        private void OnFiringFinished()
        {
            Firing = false;
        }

        private void Fire()
        {
            // Only a SilenceController has a gun to fire; for other characters this returns
            // without shooting.
            if (!(Character is GameObjectCollections.CharacterController.Silence.SilenceController))
            { return; }
            (Character.CharacterNode as GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.GameBody).GetFacingDirection(tempV);
            Single DotProduct; Vector3Class.Dot(tempV, Character.CharacterNode.PhysicsBody.XZConstraint, out DotProduct);
            Direction.SetValue(Character.CharacterNode.PhysicsBody.XZConstraint);
            // Shoots along the constraint axis but away from the facing direction. Facing with a
            // dot of 0.8 against XZConstraint gives Direction = -XZConstraint, while a dot of 0 or
            // less keeps XZConstraint as it is.
            if (DotProduct > 0) { Direction.Negate(); }
            (Character as GameObjectCollections.CharacterController.Silence.SilenceController).CurrentGun.Fire(Direction, Character.CharacterNode.PhysicsBody.XZConstraintTangent, Character.Position);
        }

        public override bool TransitionEnabled
        {
            get
            {
                // Holds the character in this state while the fire animation plays.
                return base.TransitionEnabled && !Firing;
            }
        }
    }
}
