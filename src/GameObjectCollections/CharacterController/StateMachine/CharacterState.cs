/*
 * Holds one state of a character's state machine as named value tables: transitions keyed by event
 * number, animations, floats, sounds and bools. Typed properties read and write fixed keys in
 * those tables. SetInitialValues fills the defaults, and the loading constructor runs it before
 * reading, so any key missing from the stream keeps its default. OnStateEnter holds transitions
 * back behind a timer and starts the initial and looping sounds; OnStateExit stops them and plays
 * the final sound. Subclasses override Animate, HandleEvent and StateFinished to give each state
 * its behaviour.
 */
using System;
using System.Collections.Generic;
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjectCollections.CharacterController.Silence;
using Utilities;
using System.IO;
using Base3DWrappers;

namespace GameObjectCollections.CharacterController.StateMachine
{
    public class CharacterState
    {
        /// <summary>
        /// Maps an event number, which is a TransitionEventTypes value cast to int, to the name of
        /// the state to move to.
        /// </summary>
        public Dictionary<int, string> StateTransitions = new Dictionary<int, string>();
        public Dictionary<string, AnimationInfo> StateAnimations = new Dictionary<string, AnimationInfo>();
        public Dictionary<string, float> StateFloats = new Dictionary<string, float>();
        public Dictionary<string, SoundWrapper> StateSounds = new Dictionary<string, SoundWrapper>();
        public Dictionary<string, bool> StateBools = new Dictionary<string, bool>();
        /// <summary>
        /// These wrappers index the tables directly, so reading a key that neither SetInitialValues
        /// nor a load has set throws KeyNotFoundException.
        /// </summary>
        public bool KillVelocity { get { return this.StateBools["KillVelocity"]; } set { this.StateBools["KillVelocity"] = value; } }
        public float TransitionEnableTime { get { return this.StateFloats["TransitionEnableTime"]; } set { this.StateFloats["TransitionEnableTime"] = value; } }
        public SoundWrapper InitialSound { get { return this.StateSounds["InitialSound"]; } set { this.StateSounds["InitialSound"] = value; } }
        public SoundWrapper FinalSound { get { return this.StateSounds["FinalSound"]; } set { this.StateSounds["FinalSound"] = value; } }
        public SoundWrapper LoopingSound { get { return this.StateSounds["LoopingSound"]; } set { this.StateSounds["LoopingSound"] = value; } }

        protected GameCharacter Character;
        protected GameInstance GameInstance;

        public string StateName;

        bool transitionEnabled = false;
        /// <summary>
        /// A single delegate instance, made in SetInitialValues, that the event timer calls to open
        /// transitions once TransitionEnableTime has passed.
        /// </summary>
        EventTimer.EventTimerElapsedDelegateF OnTransitionEnableDel;

        public CharacterState(GameInstance GameInstance, GameCharacter Character)
        {
            this.GameInstance = GameInstance;
            this.Character = Character;
            SetInitialValues();
        }

        /// <summary>
        /// Swaps only the owning character; timers, sounds and tables stay as they are.
        /// </summary>
        public void Reset(GameCharacter Character)
        {
            this.Character = Character;
        }

        public virtual StateTypes StateType { get { return StateTypes.Base; } }
        public virtual bool TransitionEnabled { get { return transitionEnabled; } }
        
        /// <summary>
        /// Runs from both constructors before anything is loaded, so overrides must call the base
        /// or the sound, velocity and timer keys will not exist.
        /// </summary>
        protected virtual void SetInitialValues()
        {
            InitialSound = new SoundWrapper(GameInstance, new GameObjects.EntityNameStruct());
            LoopingSound = new SoundWrapper(GameInstance, new GameObjects.EntityNameStruct());
            FinalSound = new SoundWrapper(GameInstance, new GameObjects.EntityNameStruct());
            KillVelocity = false;
            TransitionEnableTime = 0;
            OnTransitionEnableDel = OnTransitionEnable;
        }
        internal virtual void HandleEvent(TransitionEventTypes TET)
        {

        }
        public virtual void OnStateEnter(Vector2Class AnalogStick)
        {
            // With a delay, transitions are closed again even if an earlier entry had opened them;
            // for example, TransitionEnableTime 0.25 keeps TransitionEnabled false until the event
            // timer fires after 0.25.
            if (TransitionEnableTime > 0)
            {
                transitionEnabled = false;
                GameInstance.EventTimer.AddEvent(OnTransitionEnableDel, TransitionEnableTime);
            }
            else
            {
                OnTransitionEnable();
            }
            // Each sound is reset before it plays so it starts from the beginning on every entry;
            // the looping sound is played with true, the others with false.
            InitialSound.Reset();
            InitialSound.Play(false, true);
            LoopingSound.Reset();
            LoopingSound.Play(true);
            if (KillVelocity) Character.SetVelocityZero();
        }
        public void OnTransitionEnable()
        {
            transitionEnabled = true;
        }
        public virtual void OnStateExit()
        {
            // After exit, only the final sound is left playing.
            InitialSound.Stop();
            LoopingSound.Stop();
            FinalSound.Reset();
            FinalSound.Play(false);
        }
        public virtual void Dispose()
        {
            // Disposes every sound in the table, including any loaded under names other than the
            // three fixed ones.
            foreach (string SoundName in StateSounds.Keys)
            {
                StateSounds[SoundName].Dispose();
            }
        }
        public virtual void Animate(float SecondsElapsed, Vector2Class AnalogStick)
        {

        }
        public virtual bool StateFinished
        {
            get
            {
                return false;
            }
        }
        #region Save/Load
        /// <summary>
        /// Reads the layout that Write produces: the name, then transitions, animations, floats,
        /// sounds and bools, each as an Int32 count followed by key and value pairs. The values
        /// read overwrite the defaults from SetInitialValues.
        /// </summary>
        public CharacterState(GameInstance GameInstance, GameCharacter Character, BinaryReader breader)
        {
            this.GameInstance = GameInstance;
            this.Character = Character;
            SetInitialValues();
            StateName = breader.ReadString();

            int ItemCount = breader.ReadInt32();
            for (int i = 0; i < ItemCount; ++i)
                StateTransitions[breader.ReadInt32()] = breader.ReadString();

            ItemCount = breader.ReadInt32();
            for (int i = 0; i < ItemCount; ++i)
                StateAnimations[breader.ReadString()] = new AnimationInfo(breader);

            ItemCount = breader.ReadInt32();
            for (int i = 0; i < ItemCount; ++i)
                StateFloats[breader.ReadString()] = breader.ReadSingle();

            ItemCount = breader.ReadInt32();
            for (int i = 0; i < ItemCount; ++i)
                StateSounds[breader.ReadString()] = new SoundWrapper(breader, GameInstance);

            ItemCount = breader.ReadInt32();
            for (int i = 0; i < ItemCount; ++i)
                StateBools[breader.ReadString()] = breader.ReadBoolean();

            // A sound stored as "WalkSound" is dropped after loading, so it is neither disposed
            // nor written again.
            StateSounds.Remove("WalkSound");
            LoopingSound.DebugLoopTest();
        }

        /// <summary>
        /// The order of the tables must match the loading constructor exactly; entries inside each
        /// table go out in dictionary enumeration order, which the reader does not depend on.
        /// </summary>
        public virtual void Write(BinaryWriter bwriter)
        {
            bwriter.Write(StateName);

            bwriter.Write(StateTransitions.Count);
            foreach (int Transition in StateTransitions.Keys)
            {
                // Casting to the enum and back leaves the number unchanged.
                TransitionEventTypes TransitionEvent = (TransitionEventTypes)Transition;
                bwriter.Write((int)TransitionEvent);
                bwriter.Write(StateTransitions[(int)TransitionEvent]);
            }
            bwriter.Write(StateAnimations.Count);
            foreach (string AnimationStateName in StateAnimations.Keys)
            {
                bwriter.Write(AnimationStateName);
                StateAnimations[AnimationStateName].Write(bwriter);
            }
            bwriter.Write(StateFloats.Count);
            foreach (string FloatName in StateFloats.Keys)
            {
                bwriter.Write(FloatName);
                bwriter.Write(StateFloats[FloatName]);
            }
            bwriter.Write(StateSounds.Count);
            foreach (string SoundName in StateSounds.Keys)
            {
                bwriter.Write(SoundName);
                StateSounds[SoundName].Write(bwriter);
            }
            bwriter.Write(StateBools.Count);
            foreach (string BoolName in StateBools.Keys)
            {
                bwriter.Write(BoolName);
                bwriter.Write(StateBools[BoolName]);
            }
        }
        #endregion
        public virtual bool SmoothAnalgue { get { return false; } }
    }
}
