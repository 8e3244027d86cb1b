/*
 * Builds characters in four ways: empty, wrapped around an existing animated body, around a body
 * created from a name, or as a copy of another character. The copy shares the original's state
 * machine object and takes over its table entries. GenericSetup configures the physics body and
 * initializes the state machine only the first time it runs on an instance. Dispose releases the
 * base collection, the state machine and every sound in the table. Every constructor here except
 * the copy constructor calls SetDefaultValues.
 */
using System.Collections.Generic;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using CharacterController = GameObjectCollections.CharacterController;
using Base3DWrappers;

namespace GameObjectCollections.CharacterController
{
    public partial class GameCharacter
    {
        /// <summary>
        /// Set by GroundCheck when landing on a moving-platform collection, and cleared on static
        /// ground.
        /// </summary>
        protected GameObjectCollections.MovingPlatform.GameMovingPlatform OnMovingPlatform;
        /// <summary>
        /// The surface under the character;
        /// </summary>
        public SoundSurfaces GroundSoundSurface = SoundSurfaces.None;

        /// <summary>
        /// The attack volume that last hit this character. Animate clears it when LastAttackTimer
        /// falls to zero or below.
        /// </summary>
        private GameObject LastAttack;
        private float LastAttackTimer = 0;

        /// <summary>
        /// When true, ButtonDown and ButtonUp send no events, and Animate stops after the base
        /// animation.
        /// </summary>
        internal bool Locked = false;

        public CharacterController.StateMachine.CharacterStateMachine StateMachine;
        /// <summary>
        /// Create an empty character, call Load
        /// </summary>
        internal GameCharacter(GameInstance GameInstance)
            : base(GameInstance)
        {
            SetDefaultValues();
            // The state machine starts with no states and an empty string, to be filled by a later
            // load.
            StateMachine = new GameObjectCollections.CharacterController.StateMachine.CharacterStateMachine(
                GameInstance, this, new List<CharacterController.StateMachine.CharacterState>(), "");
        }

        public GameCharacter(GameInstance GameInstance, GameAnimatedBody CharacterNode)
            : base(GameInstance)
        {
            SetDefaultValues();

            // The node becomes a collection node, which CharacterNode reads as CollectionNodes[0].
            // It is then animated once with zero elapsed time.
            this.AddObject(CharacterNode);
            base.Animate(0);

            StateMachine = new GameObjectCollections.CharacterController.StateMachine.CharacterStateMachine(
                GameInstance, this, new List<CharacterController.StateMachine.CharacterState>(), "");
        }

        public GameCharacter(GameInstance GameInstance, EntityNameStruct CharacterName)
            : base(GameInstance)
        {
            SetDefaultValues();

            this.AddObject(GameObject.Create(GameInstance, GameItemTypes.AnimatedBody, CharacterName));
            this.Animate(0);

            StateMachine = new GameObjectCollections.CharacterController.StateMachine.CharacterStateMachine(
                GameInstance, this, new List<CharacterController.StateMachine.CharacterState>(), "");
        }

        public GameCharacter(GameCharacter BaseCharacter)
            :base(BaseCharacter)
        {
            //this will share the same address
            StateMachine = BaseCharacter.StateMachine;

            CopyValues(BaseCharacter);
        }

        public override void Dispose()
        {
            base.Dispose();
            // Disposal covers the state machine and each sound in CharacterSounds. A copy made
            // with CopyValues holds the same sound entries.
            StateMachine.Dispose();

            foreach (string s in this.CharacterSounds.Keys)
            {
                CharacterSounds[s].Dispose();
            }
        }

        public virtual void GenericSetup()
        {
            ((GamePhysicsEntity)CharacterNode).PhysicsBody.AutoFreeze = false;

            // The initial facing is +Z, and the same vector is handed to the body as its XZ
            // constraint below.
            tempV.SetValue(0.0f, 0.0f, 1.0f);
            CharacterNode.SetFacingDirection_Loading(tempV);

            //set up physics;
            ((GamePhysicsEntity)CharacterNode).PhysicsBody.KillOmega = true;
            ((GamePhysicsEntity)CharacterNode).PhysicsBody.XZConstraint = tempV;
            ((GamePhysicsEntity)CharacterNode).PhysicsBody.Frozen = false;
            ((GamePhysicsEntity)CharacterNode).PhysicsBody.AutoFreeze = false;
            ((GamePhysicsEntity)CharacterNode).PhysicsBody.MaxVelocity = 30;

            //set up states
            if (!Setup)
            {
                // The Setup flag limits Initialize to the first GenericSetup call on this
                // instance.
                StateMachine.Initialize();
                this.Setup = true;
            }
        }

        /// <summary>
        /// Override for variable creation prior to loading
        /// </summary>
        protected virtual void SetDefaultValues()
        { 
        }

        /// <summary>
        /// Entries are assigned by key into this character's tables, and keys already present are
        /// overwritten. Nothing is removed.
        /// </summary>
        protected void CopyValues(GameCharacter BaseCharacter)
        {
            foreach (string s in BaseCharacter.CharacterAnimations.Keys)
                this.CharacterAnimations[s] = BaseCharacter.CharacterAnimations[s];

            foreach (string s in BaseCharacter.CharacterBools.Keys)
                this.CharacterBools[s] = BaseCharacter.CharacterBools[s];

            foreach (string s in BaseCharacter.CharacterFloats.Keys)
                this.CharacterFloats[s] = BaseCharacter.CharacterFloats[s];

            foreach (string s in BaseCharacter.CharacterSounds.Keys)
                this.CharacterSounds[s] = BaseCharacter.CharacterSounds[s];

            foreach (string s in BaseCharacter.CharacterCameraShake.Keys)
                this.CharacterCameraShake[s] = BaseCharacter.CharacterCameraShake[s];

            foreach (string s in BaseCharacter.CharacterVibration.Keys)
                this.CharacterVibration[s] = BaseCharacter.CharacterVibration[s];
            
        }

        protected virtual void PreLoadAnimations()
        {
            // Every valid animation named by any state, and every valid one in the character's own
            // table, is loaded into CharacterNode.
            foreach (CharacterController.StateMachine.CharacterState cs in StateMachine.States)
            {
                foreach (AnimationInfo ai in cs.StateAnimations.Values)
                {
                    if(ai.IsValid(GameInstance))
                        CharacterNode.LoadAnimation(ai.Animation);
                }
            }

            foreach (AnimationInfo ai in CharacterAnimations.Values)
            {
                if (ai.IsValid(GameInstance))
                    CharacterNode.LoadAnimation(ai.Animation);
            }
        }
    }
}
