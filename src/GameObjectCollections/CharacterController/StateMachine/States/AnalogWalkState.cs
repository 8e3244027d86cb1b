/*
 * Character state that moves a character along the analog stick's X axis, turns it to face the
 * direction of travel and plays alternating footstep sounds. Its tuning values are kept in the
 * base state's named dictionaries (StateAnimations, StateSounds, StateFloats) and exposed through
 * the properties here. On entry, the walk animation is loaded as a background animation with two
 * timed callbacks, both bound to OnWalkSound, which picks a sound from the surface under the
 * character. Animate sets the goal velocity, facing and animation speed on each call, and
 * OnStateExit zeroes the velocity.
 */
using System;
using Base3DWrappers;
using GameObjectCollections.CharacterController.Silence;
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using MadPhysicsDefinitions.Bodies;
using Utilities;
using System.Collections.Generic;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;

namespace GameObjectCollections.CharacterController.StateMachine.States
{
    public class AnalogWalkState : CharacterState
    {
        /// <summary>
        /// Lists handed to the walk animation: each callback fires at the time held at the same
        /// index in WalkSoundTimes.
        /// </summary>
        List<ForegroundAnimationTimeDelegateF> WalkSoundDelegates;
        List<float> WalkSoundTimes;
        /// <summary>
        /// A second wrapper for each surface, built from the same sound name. OnWalkSound
        /// alternates between these and the wrappers held by the properties.
        /// </summary>
        GameObjects.SoundWrapper WalkSound_Dirt_2;
        GameObjects.SoundWrapper WalkSound_Metal_2;
        GameObjects.SoundWrapper WalkSound_Pavement_2;
        GameObjects.SoundWrapper WalkSound_Undefined_2;
        GameObjects.SoundWrapper WalkSound_Wet_2;
        GameObjects.SoundWrapper WalkSound_Wood_2;
        /// <summary>
        /// Flipped on every footstep callback, including on Undefined surfaces where nothing plays.
        /// </summary>
        bool SoundAlternate;

        /// <summary>
        /// Reused on each Animate call for the facing direction instead of allocating a new vector.
        /// </summary>
        Vector3Class facing = Vector3Class.Create();

        public AnalogWalkState(GameInstance GameInstance, GameCharacter Character)
            : base(GameInstance, Character)
        {
            PrepWalkSounds();
        }

        protected override void SetInitialValues()
        {
            base.SetInitialValues();

            WalkAnimation = AnimationInfo.Empty;

            MaxAnimationSpeed = 1.0f;
            MaxMoveSpeed = 1.0f;

            // Wrappers built from a default EntityNameStruct, so every sound entry exists in
            // StateSounds before real values replace them.
            WalkSound_Dirt = new GameObjects.SoundWrapper(GameInstance, new GameObjects.EntityNameStruct());
            WalkSound_Metal = new GameObjects.SoundWrapper(GameInstance, new GameObjects.EntityNameStruct());
            WalkSound_Pavement = new GameObjects.SoundWrapper(GameInstance, new GameObjects.EntityNameStruct());
            WalkSound_Undefined = new GameObjects.SoundWrapper(GameInstance, new GameObjects.EntityNameStruct());
            WalkSound_Wet = new GameObjects.SoundWrapper(GameInstance, new GameObjects.EntityNameStruct());
            WalkSound_Wood = new GameObjects.SoundWrapper(GameInstance, new GameObjects.EntityNameStruct());

            // defualt values, 
            // assumes the perfect first and third steps foreach foot
            WalkSoundTime1 = .35f;
            WalkSoundTime2 = .65f;
        }

        public override StateTypes StateType
        {
            get { return StateTypes.AnalogWalk; }
        }

        public AnimationInfo WalkAnimation
        {
            get { return StateAnimations["WalkAnimation"]; }
            set { StateAnimations["WalkAnimation"] = value; }
        }

        public GameObjects.SoundWrapper WalkSound_Undefined
        {
            get { return StateSounds["WalkSound_Undefined"]; }
            set { StateSounds["WalkSound_Undefined"] = value; }
        }
        public GameObjects.SoundWrapper WalkSound_Pavement
        {
            get { return StateSounds["WalkSound_Pavement"]; }
            set { StateSounds["WalkSound_Pavement"] = value; }
        }
        public GameObjects.SoundWrapper WalkSound_Dirt
        {
            get { return StateSounds["WalkSound_Dirt"]; }
            set { StateSounds["WalkSound_Dirt"] = value; }
        }
        public GameObjects.SoundWrapper WalkSound_Wet
        {
            get { return StateSounds["WalkSound_Wet"]; }
            set { StateSounds["WalkSound_Wet"] = value; }
        }
        public GameObjects.SoundWrapper WalkSound_Wood
        {
            get { return StateSounds["WalkSound_Wood"]; }
            set { StateSounds["WalkSound_Wood"] = value; }
        }
        public GameObjects.SoundWrapper WalkSound_Metal
        {
            get { return StateSounds["WalkSound_Metal"]; }
            set { StateSounds["WalkSound_Metal"] = value; }
        }
        public float WalkSoundTime1
        {
            get { return StateFloats["WalkSoundTime1"]; }
            set { StateFloats["WalkSoundTime1"] = value; }
        }
        public float WalkSoundTime2
        {
            get { return StateFloats["WalkSoundTime2"]; }
            set { StateFloats["WalkSoundTime2"] = value; }
        }

        public float MaxMoveSpeed
        {
            get { return StateFloats["MaxMoveSpeed"]; }
            set { StateFloats["MaxMoveSpeed"] = value; }
        }
        public float MaxAnimationSpeed
        {
            get { return StateFloats["MaxAnimationSpeed"]; }
            set { StateFloats["MaxAnimationSpeed"] = value; }
        }

        public override void OnStateEnter(Vector2Class AnalogStick)
        {
            base.OnStateEnter(AnalogStick);
            // The two lists are built only on the first entry. Later entries reuse them and
            // refresh only the times.
            if (WalkSoundDelegates == null)
            {
                WalkSoundDelegates = new List<ForegroundAnimationTimeDelegateF>();
                WalkSoundTimes = new List<float>();
                WalkSoundDelegates.Add(OnWalkSound);
                WalkSoundTimes.Add(0.0f);
                WalkSoundDelegates.Add(OnWalkSound);
                WalkSoundTimes.Add(0.0f);
            }
            // Copied on every entry, so a change to WalkSoundTime1 or WalkSoundTime2 takes effect
            // the next time the state is entered.
            WalkSoundTimes[0] = WalkSoundTime1;
            WalkSoundTimes[1] = WalkSoundTime2;

            WalkAnimation.LoadAsBackground(Character.CharacterNode, 0, true, WalkSoundDelegates, WalkSoundTimes);
        }

        private void PrepWalkSounds()
        {
            // Reads each surface's Name through the properties, so StateSounds must already hold
            // these entries when a constructor calls this.
            WalkSound_Dirt_2 = new GameObjects.SoundWrapper(GameInstance, WalkSound_Dirt.Name);
            WalkSound_Metal_2 = new GameObjects.SoundWrapper(GameInstance, WalkSound_Metal.Name);
            WalkSound_Pavement_2 = new GameObjects.SoundWrapper(GameInstance, WalkSound_Pavement.Name);
            WalkSound_Undefined_2 = new GameObjects.SoundWrapper(GameInstance, WalkSound_Undefined.Name);
            WalkSound_Wet_2 = new GameObjects.SoundWrapper(GameInstance, WalkSound_Wet.Name);
            WalkSound_Wood_2 = new GameObjects.SoundWrapper(GameInstance, WalkSound_Wood.Name);

        }
        private void OnWalkSound()
        {
            // Toggles first. Starting from false, the first footstep sets the flag to true and
            // plays the property's wrapper, the second plays the _2 wrapper, and so on.
            SoundAlternate = !SoundAlternate;
            GameObjects.SoundWrapper SoundToPlay = null;
            switch (Character.GroundSoundSurface)
            {
                // Undefined returns without playing anything, even though a WalkSound_Undefined
                // wrapper exists.
                case SoundSurfaces.Undefined:
                    return;
                case SoundSurfaces.Pavement:
                    if (SoundAlternate)
                        SoundToPlay = WalkSound_Pavement;
                    else
                        SoundToPlay = WalkSound_Pavement_2;
                    break;
                case SoundSurfaces.Dirt:
                    if (SoundAlternate)
                        SoundToPlay = WalkSound_Dirt;
                    else
                        SoundToPlay = WalkSound_Dirt_2;
                    break;
                case SoundSurfaces.Wet:
                    if (SoundAlternate)
                        SoundToPlay = WalkSound_Wet;
                    else
                        SoundToPlay = WalkSound_Wet_2;
                    break;
                case SoundSurfaces.Wood:
                    if (SoundAlternate)
                        SoundToPlay = WalkSound_Wood;
                    else
                        SoundToPlay = WalkSound_Wood_2;
                    break;
                case SoundSurfaces.Metal:
                    if (SoundAlternate)
                        SoundToPlay = WalkSound_Metal;
                    else
                        SoundToPlay = WalkSound_Metal_2;
                    break;
                // Any surface not listed above throws.
                default:
                    throw new Exception("Analog walk, Unknown Sound Surface : " + ((SilenceController)Character).GroundSoundSurface.ToString());
            }
            SoundToPlay.Reset();
            SoundToPlay.Play(false);

        }
        public override void OnStateExit()
        {
            base.OnStateExit();
            // Zeroes the character's velocity when another state takes over.
            Character.SetVelocityZero();
        }
        public override void Animate(float SecondsElapsed, Vector2Class AnalogStick)
        {
            base.Animate(SecondsElapsed,AnalogStick);

            // Dead zone: with stick X within ±0.0001, velocity and facing are left as they were.
            if (Math.Abs(AnalogStick.X) > 0.0001f)
            {
                // Goal speed scales linearly with the stick. With MaxMoveSpeed at its default of
                // 1.0, X = -0.5 gives -0.5.
                Character.SetGoalVelocityXZ(AnalogStick.X * MaxMoveSpeed);

                // Reduces X to its sign, +1 or -1. The dead-zone check above keeps the divisor
                // from being zero.
                float FacingSign = AnalogStick.X / Math.Abs(AnalogStick.X);

                // The facing is the body's XZConstraint vector, negated when X is negative.
                facing.SetAs_Multiply(Character.CharacterNode.PhysicsBody.XZConstraint, ref FacingSign);
                Character.CharacterNode.SetFacingDirection_AniThread(facing);
            }

            // Runs outside the dead-zone check, so a centred stick sets the tweak to 0. X = 0.5
            // with MaxAnimationSpeed 1.0 gives 0.5.
            Character.CharacterNode.UpdateBackGroundSpeedTweak(Math.Abs(AnalogStick.X * MaxAnimationSpeed));
        }

        /// <summary>
        /// Loads through base, then builds the second set of wrappers from the current sound names.
        /// </summary>
        public AnalogWalkState(GameInstance GameInstance, GameCharacter Character, System.IO.BinaryReader breader)
            : base(GameInstance, Character, breader)
        {
            PrepWalkSounds();
        }
        /// <summary>
        /// Adds nothing beyond what base writes, which matches the read constructor reading nothing
        /// of its own.
        /// </summary>
        public override void Write(System.IO.BinaryWriter bwriter)
        {
            base.Write(bwriter);
        }
    }
}
