/*
 * Plays a single throw animation with three timed callbacks and launches a bomb whose strength
 * grows with how long the grenade button was held. TGEvents and TGTimes are parallel lists built
 * once in InitEvents and handed to the foreground animation. They hold the finish handler at
 * float.MaxValue, the base's velocity handler at VelocityTime and Throw at ThrowTime. While the
 * button stays down, Animate adds elapsed time to ThrowTimer, and the release event stops the
 * count. Throw turns the held time into a fraction of ThrowTime and passes it to LaunchBomb.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Base3DWrappers;
using GameObjects;

using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;

namespace GameObjectCollections.CharacterController.StateMachine.States
{
    public class SilenceThrowGrenadeState : SingleAnimationState
    {
        /// <summary>
        /// Index-aligned with TGTimes; OnStateEnter rewrites entry 1, so the add order in
        /// InitEvents must stay as it is.
        /// </summary>
        private List<ForegroundAnimationTimeDelegateF> TGEvents = new List<ForegroundAnimationTimeDelegateF>();
        private List<float> TGTimes = new List<float>();

        private float ThrowTimer;
        private bool ThrowButtonDown;

        /// <summary>
        /// Cached vector returned by the LaunchSpeed getter and refilled on every get, so a caller
        /// that keeps it sees it change.
        /// </summary>
        private Vector2Class launchSpeed = new Vector2Class();

        public SilenceThrowGrenadeState(GameInstance GameInstance, GameCharacter Character)
            : base(GameInstance, Character)
        {
            this.InitEvents();
        }

        private void InitEvents()
        {
            this.TGEvents.Add(this.OnSingleAnimationFinished);
            this.TGTimes.Add(float.MaxValue);

            this.TGEvents.Add(this.OnVelocityTime);
            this.TGTimes.Add(this.VelocityTime);

            this.TGEvents.Add(this.Throw);
            // ThrowTime is read only here, at construction; unlike VelocityTime, it is not
            // refreshed on state enter.
            this.TGTimes.Add(this.ThrowTime);
        }

        protected override void SetInitialValues()
        {
            base.SetInitialValues();

            this.ThrowTime = 0;

            // A pooled vector is borrowed only to pass zeros through the setter, which copies its
            // two components into StateFloats, so it can be released right after.
            Vector2Class loadValues = Utilities.ThreadSafeResourceQueue.Instance.GetVector2();
            loadValues.SetValue(0, 0);

            this.LaunchSpeed = loadValues;

            Utilities.ThreadSafeResourceQueue.Instance.Release(loadValues);
        }

        public Vector2Class LaunchSpeed
        {
            get
            {
                this.launchSpeed.SetValue(this.StateFloats["LaunchSpeedX"], this.StateFloats["LaunchSpeedY"]);
                return this.launchSpeed;
            }
            set
            {
                this.StateFloats["LaunchSpeedX"] = value.X;
                this.StateFloats["LaunchSpeedY"] = value.Y;
            }
        }

        public float ThrowTime
        {
            get { return this.StateFloats["ThrowTime"]; }
            set { this.StateFloats["ThrowTime"] = value; }
        }

        public override void OnStateEnter(Vector2Class AnalogStick)
        {
            base.OnStateEnter(AnalogStick);

            this.finished = false;

            // VelocityTime is refreshed on each entry, so a changed value takes effect on the next
            // throw.
            this.TGTimes[1] = this.VelocityTime;
            this.SingleAnimation.LoadAsForeground(this.Character.CharacterNode, this.MergeInTime, this.MergeOutTime, this.TGEvents, this.TGTimes);

            this.ThrowTimer = 0;
            // The button is taken to be held on entry, so timing starts from zero at once.
            this.ThrowButtonDown = true;
        }

        public override StateTypes StateType
        {
            get { return StateTypes.SilenceThrowGrenade; }
        }

        public SilenceThrowGrenadeState(GameInstance GameInstance, GameCharacter Character, System.IO.BinaryReader breader)
            : base(GameInstance, Character, breader) 
        {
            this.InitEvents();
        }

        public override void Write(System.IO.BinaryWriter bwriter)
        {
            base.Write(bwriter);
        }

        public override void Animate(float SecondsElapsed, Vector2Class AnalogStick)
        {
            base.Animate(SecondsElapsed, AnalogStick);

            if (this.ThrowButtonDown)
            {
                this.ThrowTimer += SecondsElapsed;
            }
        }

        internal override void HandleEvent(TransitionEventTypes TET)
        {
            base.HandleEvent(TET);

            switch (TET)
            {
                case TransitionEventTypes.GrenadeButtonRelease:
                    this.ThrowButtonDown = false;
                    break;
            }
        }

        private void Throw()
        {
            if (!(this.Character is GameObjectCollections.CharacterController.Silence.SilenceController))
                return;

            GameObjectCollections.CharacterController.Silence.SilenceController SilenceController = (GameObjectCollections.CharacterController.Silence.SilenceController)this.Character;

            // Example: with ThrowTime 0.5, holding 0.25 s gives 0.5 and holding 1.0 s clamps to 1;
            // releasing at once gives the 0.01 floor. With ThrowTime 0 and any held time above
            // zero, the ratio is infinite and clamps to 1.
            float LaunchTime = System.Math.Max(System.Math.Min(this.ThrowTimer / this.ThrowTime, 1.0f), 0.01f);

            SilenceController.LaunchBomb(LaunchTime);
        }
    }
}
