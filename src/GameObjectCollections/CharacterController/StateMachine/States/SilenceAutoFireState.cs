/*
 * Extends the single-fire state so a Silence character's gun fires continuously. Fire starts the
 * looping fire animation and begins auto fire on the current gun. Animate switches the background
 * animation between loop-fire and overheat whenever the gun's overheated flag changes, and
 * OnStateExit ends auto fire. The overheatani flag records which of the two animations was last
 * loaded, so a switch happens only when the gun's state differs from it; OnStateEnter clears the
 * flag. Each gun call is skipped when the character is not a SilenceController.
 */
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
    public class SilenceAutoFireState : SilenceSingleFireState
    {
        /// <summary>
        /// True while the overheat animation is the one last loaded as background; it is compared
        /// with the gun's IsOverheated each frame so an animation is reloaded only on a change.
        /// </summary>
        bool overheatani;
        public SilenceAutoFireState(GameInstance GameInstance, GameCharacter Character)
            : base(GameInstance, Character)
        {
        }

        protected override void SetInitialValues()
        {
            base.SetInitialValues();

            // Both animations live in the base StateAnimations dictionary under fixed keys, so
            // they are seeded here before the properties are read.
            this.LoopFireAnimation = AnimationInfo.Empty;
            this.OverHeatAnimation = AnimationInfo.Empty;
        }

        public AnimationInfo LoopFireAnimation
        {
            get { return this.StateAnimations["LoopFireAnimation"]; }
            set { this.StateAnimations["LoopFireAnimation"] = value; }
        }

        public AnimationInfo OverHeatAnimation
        {
            get { return this.StateAnimations["OverHeatAnimation"]; }
            set { this.StateAnimations["OverHeatAnimation"] = value; }
        }

        public override StateTypes StateType
        {
            get { return StateTypes.SilenceAutoFire; }
        }

        public SilenceAutoFireState(GameInstance GameInstance, GameCharacter Character, BinaryReader breader)
            : base(GameInstance, Character, breader) 
        {
        }

        public override void OnStateEnter(Vector2Class AnalogStick)
        {
            base.OnStateEnter(AnalogStick);
            overheatani = false;
        }

        public override void OnStateExit()
        {
            base.OnStateExit();

            // A character that is not a SilenceController has no gun to stop, so exit runs only
            // the base logic.
            if (!(this.Character is GameObjectCollections.CharacterController.Silence.SilenceController))
                return;

            SilenceController SilenceController = (SilenceController)this.Character;
            SilenceController.CurrentGun.EndAutoFire();

        }

        public override void Animate(float SecondsElapsed, Vector2Class AnalogStick)
        {
            base.Animate(SecondsElapsed, AnalogStick);

            if (!(this.Character is GameObjectCollections.CharacterController.Silence.SilenceController))
                return;

            SilenceController SilenceController = (SilenceController)this.Character;

            // Switches happen only while the gun reports auto firing; once it stops, whichever
            // background animation was loaded last stays.
            if (!SilenceController.CurrentGun.AutoFiring)
                return;

            // Example: with the loop animation playing (flag false), the gun overheats, so the
            // second branch loads the overheat animation and sets the flag; when the gun cools,
            // the first branch reloads the loop and clears it.
            if (this.overheatani && !SilenceController.CurrentGun.IsOverheated)
            {
                this.overheatani = false;
                this.LoopFireAnimation.LoadAsBackground(this.Character.CharacterNode, this.MergeOutTime, true);
            }
            else if (!overheatani && SilenceController.CurrentGun.IsOverheated)
            {
                this.overheatani = true;
                this.OverHeatAnimation.LoadAsBackground(this.Character.CharacterNode, this.MergeOutTime, true);
            }


        }

        protected override void Fire()
        {
            // The loop animation is loaded before the type check, so it plays even for characters
            // that are not SilenceController.
            this.LoopFireAnimation.LoadAsBackground(this.Character.CharacterNode, this.MergeOutTime, true);

            if (!(this.Character is GameObjectCollections.CharacterController.Silence.SilenceController))
                return;

            SilenceController SilenceController = (SilenceController)this.Character;
            SilenceController.CurrentGun.BeginAutoFire(this.FireDirection, this.Character.CharacterNode.PhysicsBody.XZConstraintTangent, this.Character.CharacterNode.Position);
        }
    }
}
